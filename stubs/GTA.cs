// A plain stand-in for the game's .NET script host API, with only the members the mod calls and the
// few the host's part needs (the start in example/ and the tests). The game is not rebuilt: the world
// is one player ped held in memory, and the natives the mod calls read and write that ped.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The game's controls. Declared outside GTA: the mod imports System.Windows.Forms, whose Control class
/// would otherwise make the name ambiguous in its code.
/// </summary>
public enum Control
{
	FrontendUp, FrontendDown, FrontendLeft, FrontendRight, FrontendAccept, FrontendCancel, ScriptPadLeft, ScriptLB
}

namespace GTA
{
	/// <summary>
	/// The base class of a script. The host creates it, then runs RaiseTick every frame and
	/// RaiseKeyDown on each key press.
	/// </summary>
	public abstract class Script
	{
		public event EventHandler Tick;
		public event KeyEventHandler KeyDown;

		public static void Wait(int ms)
		{
			Thread.Sleep(ms);
		}

		/// <summary>
		/// Host side: one frame, with the given controls pressed and just pressed during it only.
		/// </summary>
		public void RaiseTick(params Control[] pressed)
		{
			Game.pressedControls = new HashSet<Control>(pressed);
			Game.disabledControls.Clear();
			if (Tick != null)
			{
				Tick(this, EventArgs.Empty);
			}
			Game.pressedControls.Clear();
		}

		/// <summary>
		/// Host side: one key press.
		/// </summary>
		public void RaiseKeyDown(Keys key)
		{
			if (KeyDown != null)
			{
				KeyDown(this, new KeyEventArgs(key));
			}
		}
	}

	public static class Game
	{
		internal static HashSet<Control> pressedControls = new HashSet<Control>();
		internal static HashSet<Control> disabledControls = new HashSet<Control>();

		/// <summary>
		/// The host may set a new player, so each test starts from a fresh one.
		/// </summary>
		public static Player Player { get; set; } = new Player();

		public static bool IsLoading
		{
			get { return false; }
		}

		public static bool IsControlPressed(int index, Control control)
		{
			return pressedControls.Contains(control) && !disabledControls.Contains(control);
		}

		public static bool IsControlJustPressed(int index, Control control)
		{
			return IsControlPressed(index, control);
		}

		public static void DisableControlThisFrame(int index, Control control)
		{
			disabledControls.Add(control);
		}

		public static bool IsDisabledControlJustPressed(int index, Control control)
		{
			return pressedControls.Contains(control);
		}
	}

	public class Player
	{
		public Ped Character { get; } = new Ped();
	}

	/// <summary>
	/// The player's ped: drawable and texture of component slots 0-11 and prop slots 0-2 (-1 is no
	/// prop), the weapons it holds by hash, and its model, which the host may change.
	/// </summary>
	public class Ped
	{
		internal int[] drawables = new int[12], textures = new int[12];
		internal int[] propDrawables = { -1, -1, -1 }, propTextures = { -1, -1, -1 };
		internal HashSet<int> weapons = new HashSet<int>();

		public int Handle
		{
			get { return 1; }
		}

		public Model Model { get; set; } = PedHash.Michael;

		public void GiveWeapon(WeaponHash weapon)
		{
			weapons.Add((int)weapon);
		}

		public void RemoveWeapon(WeaponHash weapon)
		{
			weapons.Remove((int)weapon);
		}
	}

	public class Model
	{
		public int Hash { get; }

		public Model(int hash)
		{
			Hash = hash;
		}

		public static implicit operator Model(PedHash hash)
		{
			return new Model((int)hash);
		}

		public static bool operator ==(Model left, Model right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(Model left, Model right)
		{
			return !Equals(left, right);
		}

		public override bool Equals(object obj)
		{
			return obj is Model && ((Model)obj).Hash == Hash;
		}

		public override int GetHashCode()
		{
			return Hash;
		}

		public override string ToString()
		{
			return Enum.IsDefined(typeof(PedHash), (uint)Hash) ? ((PedHash)(uint)Hash).ToString() : Hash.ToString();
		}
	}

	public enum PedHash : uint
	{
		Michael = 0x0D7114C9, Franklin = 0x9B22DBAF, Trevor = 0x9B810FA2
	}

	public enum WeaponHash : uint
	{
		Unarmed = 0xA2719263, Knife = 0x99B507EA, Pistol = 0x1B06D571, CombatPistol = 0x5EF9FEC4, APPistol = 0x22D8FE39,
		Pistol50 = 0x99AEEB3B, SNSPistol = 0xBFD21232, HeavyPistol = 0xD205520E, MicroSMG = 0x13532244, SMG = 0x2BE6766B,
		AssaultRifle = 0xBFEFFF6D, CarbineRifle = 0x83BF0278, PumpShotgun = 0x1D073A89, SniperRifle = 0x05FC3C11
	}

	public static class UI
	{
		public static void Notify(string message)
		{
			Console.WriteLine(message);
		}
	}
}

namespace GTA.Native
{
	public enum Hash : ulong
	{
		GET_PED_DRAWABLE_VARIATION = 0x67F3780DD425D4FC,
		GET_PED_TEXTURE_VARIATION = 0x04A355E041E004E6,
		SET_PED_COMPONENT_VARIATION = 0x262B14F48D29DE80,
		GET_PED_PROP_INDEX = 0x898CC20EA75BACD8,
		GET_PED_PROP_TEXTURE_INDEX = 0xE131A28626F81AB2,
		SET_PED_PROP_INDEX = 0x93376B65A266EB5F,
		HAS_PED_GOT_WEAPON = 0x8DECB02F88F428BC,
		IS_PLAYER_SWITCH_IN_PROGRESS = 0xD9D2CFFF49FAB35F
	}

	/// <summary>
	/// Runs the natives the mod calls on the player ped. The first argument of each ped native is
	/// the ped's handle, then the slot or the weapon hash.
	/// </summary>
	public static class Function
	{
		public static T Call<T>(Hash hash, params object[] args)
		{
			return (T)Run(hash, args);
		}

		public static void Call(Hash hash, params object[] args)
		{
			Run(hash, args);
		}

		private static object Run(Hash hash, object[] args)
		{
			Ped ped = Game.Player.Character;

			switch (hash)
			{
				case Hash.GET_PED_DRAWABLE_VARIATION:
					return ped.drawables[(int)args[1]];
				case Hash.GET_PED_TEXTURE_VARIATION:
					return ped.textures[(int)args[1]];
				case Hash.SET_PED_COMPONENT_VARIATION:
					ped.drawables[(int)args[1]] = (int)args[2];
					ped.textures[(int)args[1]] = (int)args[3];
					return null;
				case Hash.GET_PED_PROP_INDEX:
					return ped.propDrawables[(int)args[1]];
				case Hash.GET_PED_PROP_TEXTURE_INDEX:
					return ped.propTextures[(int)args[1]];
				case Hash.SET_PED_PROP_INDEX:
					ped.propDrawables[(int)args[1]] = (int)args[2];
					ped.propTextures[(int)args[1]] = (int)args[3];
					return null;
				case Hash.HAS_PED_GOT_WEAPON:
					return ped.weapons.Contains((int)args[1]);
				case Hash.IS_PLAYER_SWITCH_IN_PROGRESS:
					return false;
				default:
					throw new NotSupportedException("Native " + hash + " is not part of this stand-in.");
			}
		}
	}
}
