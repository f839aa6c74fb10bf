// A small working replacement of the NativeUI menu library, written from the mod's calls: the menus
// take the game's frontend controls of each tick. Drawing is the renderer's part and is not rebuilt:
// a visible menu is written as text to standard output whenever that text changes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using GTA;

namespace NativeUI
{
	public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);
	public delegate void CheckboxChangeEvent(UIMenu sender, UIMenuCheckboxItem checkboxItem, bool Checked);
	public delegate void ItemListEvent(UIMenuListItem sender, int newIndex);

	public class MenuPool
	{
		private List<UIMenu> menus = new List<UIMenu>();

		public void Add(UIMenu menu)
		{
			menus.Add(menu);
		}

		public void ProcessMenus()
		{
			foreach (UIMenu menu in menus)
			{
				menu.Process();
			}
		}
	}

	public class UIMenu
	{
		private string title;
		private Sprite banner;
		private List<UIMenuItem> items = new List<UIMenuItem>();
		private int selected;
		private string drawn;

		public bool Visible { get; set; }
		public UIResText Subtitle { get; private set; }

		public event ItemSelectEvent OnItemSelect;
		public event CheckboxChangeEvent OnCheckboxChange;

		public UIMenu(string title, string subtitle)
		{
			this.title = title;
			Subtitle = new UIResText { Caption = subtitle };
		}

		public void AddItem(UIMenuItem item)
		{
			items.Add(item);
		}

		public void SetBannerType(Sprite spriteBanner)
		{
			banner = spriteBanner;
		}

		/// <summary>
		/// Acts on this tick's controls, then draws. A hidden menu forgets what it drew, so it is
		/// drawn again when it opens.
		/// </summary>
		internal void Process()
		{
			if (!Visible || items.Count == 0)
			{
				drawn = null;
				return;
			}

			UIMenuItem item = items[selected];
			UIMenuListItem listItem = item as UIMenuListItem;
			UIMenuCheckboxItem checkboxItem = item as UIMenuCheckboxItem;

			if (Game.IsControlJustPressed(2, Control.FrontendUp))
			{
				selected = (selected + items.Count - 1) % items.Count;
			}
			else if (Game.IsControlJustPressed(2, Control.FrontendDown))
			{
				selected = (selected + 1) % items.Count;
			}
			else if (Game.IsControlJustPressed(2, Control.FrontendCancel))
			{
				Visible = false;
				drawn = null;
				return;
			}
			else if (item.Enabled && listItem != null && Game.IsControlJustPressed(2, Control.FrontendLeft))
			{
				listItem.Move(-1);
			}
			else if (item.Enabled && listItem != null && Game.IsControlJustPressed(2, Control.FrontendRight))
			{
				listItem.Move(1);
			}
			else if (item.Enabled && Game.IsControlJustPressed(2, Control.FrontendAccept))
			{
				if (checkboxItem != null)
				{
					checkboxItem.Checked = !checkboxItem.Checked;
					if (OnCheckboxChange != null)
					{
						OnCheckboxChange(this, checkboxItem, checkboxItem.Checked);
					}
				}
				else if (OnItemSelect != null)
				{
					OnItemSelect(this, item, selected);
				}
			}

			Draw();
		}

		private void Draw()
		{
			StringBuilder text = new StringBuilder();
			text.AppendLine("== " + (banner != null ? banner.TextureName : title) + " | " + Subtitle.Caption);
			for (int i = 0; i < items.Count; i++)
			{
				text.AppendLine((i == selected ? "> " : "  ") + items[i].Row() + (items[i].Enabled ? "" : " (disabled)"));
			}

			if (text.ToString() != drawn)
			{
				drawn = text.ToString();
				Console.Write(drawn);
			}
		}
	}

	public class UIResText
	{
		public string Caption { get; set; }
	}

	public class UIMenuItem
	{
		public string Text { get; set; }
		public bool Enabled { get; set; }

		public UIMenuItem(string text, string description)
		{
			Text = text;
			Enabled = true;
		}

		internal virtual string Row()
		{
			return Text;
		}
	}

	public class UIMenuCheckboxItem : UIMenuItem
	{
		public bool Checked { get; set; }

		public UIMenuCheckboxItem(string text, bool check, string description) : base(text, description)
		{
			Checked = check;
		}

		internal override string Row()
		{
			return (Checked ? "[x] " : "[ ] ") + Text;
		}
	}

	public class UIMenuListItem : UIMenuItem
	{
		private List<object> items;

		public int Index { get; set; }

		public event ItemListEvent OnListChanged;

		public UIMenuListItem(string text, List<dynamic> items, int index, string description) : base(text, description)
		{
			this.items = items;
			Index = index;
		}

		/// <summary>
		/// Steps through the list, wrapping at either end.
		/// </summary>
		internal void Move(int step)
		{
			Index = (Index + step + items.Count) % items.Count;
			if (OnListChanged != null)
			{
				OnListChanged(this, Index);
			}
		}

		internal override string Row()
		{
			return Text + " < " + items[Index] + " >";
		}
	}

	public class Sprite
	{
		public string TextureName { get; private set; }

		/// <summary>
		/// Only the texture name is kept, for the banner line of the drawn menu.
		/// </summary>
		public Sprite(string textureDict, string textureName, Point position, Size size)
		{
			TextureName = textureName;
		}
	}
}
