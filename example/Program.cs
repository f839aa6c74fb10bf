/*
 * Feeds the script host's events from standard input, one line per command, each acting on the
 * script or on the player ped. Every line that parses, known or not, is followed by exactly one
 * tick. The ped is fetched once before the loop and all commands act on it. Controls named by
 * "press" hold for that line's tick only, since pressed starts empty on each line.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using GTA;
using GTA.Native;

using TheCharacterClothesMod;

namespace Example
{
	/// <summary>
	/// Does the script host's part, as the game would: creates the script in a working folder that
	/// has a scripts folder, then reads one command a line and runs one tick after each.
	/// </summary>
	class Program
	{
		static void Main()
		{
			// The log is appended under scripts, and File.AppendAllText fails when that folder is
			// missing, so it is made before the script is created.
			Directory.CreateDirectory("scripts");
			MainClass script = new MainClass();
			Ped player = Game.Player.Character;

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				Control[] pressed = new Control[0];

				switch (words.Length > 0 ? words[0] : "")
				{
					case "key":
						// The key event comes before this line's tick, so the script can act on it
						// in that same tick.
						script.RaiseKeyDown((Keys)Enum.Parse(typeof(Keys), words[1]));
						break;
					case "press":
						pressed = words.Skip(1).Select(name => (Control)Enum.Parse(typeof(Control), name)).ToArray();
						break;
					case "model":
						int hash;
						// A number becomes a raw model, as "model 1234"; anything else must be a
						// PedHash name, as "model Franklin", which converts implicitly.
						player.Model = int.TryParse(words[1], out hash) ? new Model(hash) : (PedHash)Enum.Parse(typeof(PedHash), words[1]);
						break;
					case "wear":
						Function.Call(Hash.SET_PED_COMPONENT_VARIATION, player.Handle, int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), 0);
						break;
					case "prop":
						Function.Call(Hash.SET_PED_PROP_INDEX, player.Handle, int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), true);
						break;
					case "give":
						player.GiveWeapon((WeaponHash)Enum.Parse(typeof(WeaponHash), words[1]));
						break;
					case "take":
						player.RemoveWeapon((WeaponHash)Enum.Parse(typeof(WeaponHash), words[1]));
						break;
					case "show":
						Show(player);
						break;
					case "tick":
						break;
					default:
						Console.WriteLine("Unknown command: " + line);
						break;
				}

				script.RaiseTick(pressed);
			}
		}

		static void Show(Ped player)
		{
			Console.WriteLine("model " + player.Model);
			for (int slot = 0; slot < 12; slot++)
			{
				Console.WriteLine("component " + slot + ": " + Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, player.Handle, slot) + " " + Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, player.Handle, slot));
			}
			for (int slot = 0; slot < 3; slot++)
			{
				Console.WriteLine("prop " + slot + ": " + Function.Call<int>(Hash.GET_PED_PROP_INDEX, player.Handle, slot) + " " + Function.Call<int>(Hash.GET_PED_PROP_TEXTURE_INDEX, player.Handle, slot));
			}
			Console.WriteLine("weapons: " + string.Join(", ", Enum.GetValues(typeof(WeaponHash)).Cast<WeaponHash>().Where(weapon => Function.Call<bool>(Hash.HAS_PED_GOT_WEAPON, player.Handle, (int)weapon, false))));
		}
	}
}
