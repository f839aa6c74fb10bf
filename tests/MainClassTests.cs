/*
 * Drives MainClass through the script host's events and checks the settings file, the log, console
 * output and the player ped. The constructor resets the shared static state before each test: the
 * files, Game.Player and Console.Out. Parallel runs are off because tests share that state and the
 * working folder. Wear and Worn encode outfits with distinct numbers, and Press moves the menu
 * while tracking its row in selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using GTA;
using GTA.Native;
using IniParser;
using Xunit;

using TheCharacterClothesMod;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Runs the mod as the script host does, each test from the start: a fresh player, no settings
	/// file and no log, then MainClass created in a working folder that has a scripts folder.
	/// </summary>
	public class MainClassTests : IDisposable
	{
		const string INI_PATH = "scripts/TheCharacterClothesMod.ini";
		const string LOG_PATH = "scripts/TheCharacterClothesMod.log";

		/// <summary>
		/// Kept so Dispose can restore the console after each test.
		/// </summary>
		TextWriter console = Console.Out;
		/// <summary>
		/// Notifications and menu drawing both reach Console.Out, so this buffer is what Said
		/// reads.
		/// </summary>
		StringWriter output = new StringWriter();
		MainClass script;
		/// <summary>
		/// Mirrors the menu's selected row. It starts at 0 because an opened menu selects its first
		/// row, and each test gets a new instance.
		/// </summary>
		int selected;

		public MainClassTests()
		{
			Directory.CreateDirectory("scripts");
			File.Delete(INI_PATH);
			File.Delete(LOG_PATH);
			// A fresh ped is Michael, with every component 0, every prop -1 and no weapons.
			Game.Player = new Player();
			Console.SetOut(output);
		}

		public void Dispose()
		{
			Console.SetOut(console);
		}

		/// <summary>
		/// One section of the settings file, as its keys and values.
		/// </summary>
		static Dictionary<string, string> Section(string name)
		{
			// A plain parser keeps key names as written, so expected dictionaries must match the
			// file's upper-case names.
			return new FileIniDataParser().ReadFile(INI_PATH)[name].ToDictionary(key => key.KeyName, key => key.Value);
		}

		/// <summary>
		/// The mod's key names of component slots 0-11 (slot 7 is not kept) and prop slots 0-2.
		/// </summary>
		static readonly string[] Parts = { "HEAD", "BEARD", "HAIR", "TORSO", "LEGS", "HANDS", "FOOT", null, "EXTRA_PART1", "EXTRA_PART2", "MASKS", "AUXILLIRAY_PARTS" };
		static readonly string[] Props = { "HAT", "GLASSES", "EARS" };

		/// <summary>
		/// Puts on an outfit with a different drawable and texture in every slot.
		/// </summary>
		static void Wear(int outfit)
		{
			for (int slot = 0; slot < 12; slot++)
			{
				// Wear(100) puts drawable 103 and texture 123 in slot 3, and prop slot 1 gets 141
				// and 161. Values differ per slot, so swapped slots show up.
				Function.Call(Hash.SET_PED_COMPONENT_VARIATION, 1, slot, outfit + slot, outfit + slot + 20, 0);
			}
			for (int slot = 0; slot < 3; slot++)
			{
				Function.Call(Hash.SET_PED_PROP_INDEX, 1, slot, outfit + slot + 40, outfit + slot + 60, true);
			}
		}

		/// <summary>
		/// What the player wears, under the key names of the settings file.
		/// </summary>
		static Dictionary<string, string> Worn()
		{
			Dictionary<string, string> worn = new Dictionary<string, string>();
			for (int slot = 0; slot < 12; slot++)
			{
				// Slot 7 is skipped, which leaves 22 component keys and 6 prop keys, 28 in all.
				if (Parts[slot] != null)
				{
					worn[Parts[slot] + "_ID"] = Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, 1, slot).ToString();
					worn[Parts[slot] + "_TEXTURE_ID"] = Function.Call<int>(Hash.GET_PED_TEXTURE_VARIATION, 1, slot).ToString();
				}
			}
			for (int slot = 0; slot < 3; slot++)
			{
				worn[Props[slot] + "_ID"] = Function.Call<int>(Hash.GET_PED_PROP_INDEX, 1, slot).ToString();
				worn[Props[slot] + "_TEXTURE_ID"] = Function.Call<int>(Hash.GET_PED_PROP_TEXTURE_INDEX, 1, slot).ToString();
			}
			return worn;
		}

		/// <summary>
		/// Component slot 9 is where the tests expect the duffel bag. Wear(100) puts 109 there, and
		/// the bag types show as 1 or 12.
		/// </summary>
		static int Bag()
		{
			return Function.Call<int>(Hash.GET_PED_DRAWABLE_VARIATION, 1, 9);
		}

		/// <summary>
		/// What came out on standard output since the last call.
		/// </summary>
		string Said()
		{
			string said = output.ToString();
			// Clearing the buffer makes the next call return only newer output.
			output.GetStringBuilder().Clear();
			return said;
		}

		/// <summary>
		/// Creates the script as the host does, runs its first tick and opens the menu with the key.
		/// </summary>
		void StartWithMenu()
		{
			script = new MainClass();
			// The first tick runs before the key, as in the game. The second tick is needed
			// because a menu acts and draws only on a tick.
			script.RaiseTick();
			script.RaiseKeyDown(Keys.O);
			script.RaiseTick();
		}

		/// <summary>
		/// Moves the open menu's selection down to the row, then presses the control there.
		/// </summary>
		void Press(int row, Control control)
		{
			// Moves only down and wraps at the menu's 8 rows. From 6, Press(4) ticks down six
			// times: 7, 0, 1, 2, 3, 4.
			while (selected != row)
			{
				script.RaiseTick(Control.FrontendDown);
				selected = (selected + 1) % 8;
			}
			script.RaiseTick(control);
		}

		void Choose(int row)
		{
			Press(row, Control.FrontendAccept);
		}

		void WriteSettings(string general, string keys = "OPEN_MENU_KEY=O", string controls = "CONTROL_1=ScriptPadLeft\nCONTROL_2=ScriptLB")
		{
			// Writes all three sections. By default the menu key is O and the two controls are
			// ScriptPadLeft and ScriptLB.
			File.WriteAllText(INI_PATH, "[KEYS]\n" + keys + "\n[GENERAL]\n" + general + "\n[CONTROLLER_SETTINGS]\n" + controls + "\n");
		}

		[Fact]
		public void StartWritesDefaultSettingsAndLogsVersion()
		{
			// Creating the script alone, with no settings file, is expected to write the defaults
			// and log the version.
			script = new MainClass();

			Assert.Equal(new Dictionary<string, string> { { "OPEN_MENU_KEY", "O" } }, Section("KEYS"));
			Assert.Equal(new Dictionary<string, string> { { "MOD_ACTIVATE", "False" }, { "KEEP_PERSISTENT", "False" }, { "ON_STARTUP", "False" }, { "USE_DUFFLE_BAG", "False" }, { "DUFFLE_BAG_TYPE", "0" } }, Section("GENERAL"));
			Assert.Equal(new Dictionary<string, string> { { "CONTROL_1", "ScriptPadLeft" }, { "CONTROL_2", "ScriptLB" } }, Section("CONTROLLER_SETTINGS"));
			Assert.Contains("You are running version 0.9", File.ReadAllText(LOG_PATH));
		}

		[Fact]
		public void SettingsReadAtStartAct()
		{
			// MOD_ACTIVATE shows as "Only For Char Switch". With ON_STARTUP on and no saved
			// section, the first tick reports the missing clothes, and O no longer opens the menu.
			WriteSettings("MOD_ACTIVATE=True\nKEEP_PERSISTENT=True\nON_STARTUP=True\nUSE_DUFFLE_BAG=True\nDUFFLE_BAG_TYPE=1", "OPEN_MENU_KEY=P");
			script = new MainClass();
			Game.Player.Character.GiveWeapon(WeaponHash.AssaultRifle);
			script.RaiseKeyDown(Keys.O);
			script.RaiseTick();
			string said = Said();
			Assert.Contains("Could not load clothes. No clothes found for Michael.", said);
			Assert.DoesNotContain("Only For Char Switch", said);

			script.RaiseKeyDown(Keys.P);
			script.RaiseTick();
			said = Said();
			Assert.Contains("[x] Only For Char Switch", said);
			Assert.Contains("[x] Keep Persistent", said);
			Assert.Contains("[x] On Startup", said);
			Assert.Contains("[x] Use Duffel Bag", said);
			Assert.Contains("Duffel Bag Type < Tan >", said);
			// The rifle given before the tick meets the bag condition, and DUFFLE_BAG_TYPE 1 puts
			// drawable 12 in slot 9.
			Assert.Equal(12, Bag());
		}

		[Fact]
		public void UnknownControlNameIsNotifiedAndDefaultsStay()
		{
			// The bad name is reported, yet both controls pressed together still open the menu.
			WriteSettings("DUFFLE_BAG_TYPE=0", controls: "CONTROL_1=NoSuchControl\nCONTROL_2=ScriptLB");
			script = new MainClass();
			Assert.Contains("NoSuchControl", Said());

			script.RaiseTick(Control.ScriptPadLeft, Control.ScriptLB);
			script.RaiseTick();
			Assert.Contains("Only For Char Switch", Said());
		}

		[Fact]
		public void UnknownKeyNameIsReportedAndLogged()
		{
			WriteSettings("DUFFLE_BAG_TYPE=0", "OPEN_MENU_KEY=NoSuchKey");
			script = new MainClass();

			Assert.Contains("Could not read settings from TheCharacterClothesMod.ini file.", Said());
			string[] log = File.ReadAllLines(LOG_PATH);
			// Exactly two lines: the version line from start-up, then the error with the exception
			// on one line.
			Assert.Equal(2, log.Length);
			Assert.Contains("You are running version 0.9", log[0]);
			Assert.Contains("[ERROR] MainClass:", log[1]);
			Assert.Contains("NoSuchKey", log[1]);
			Assert.Contains("System.ArgumentException", log[1]);
		}

		[Fact]
		public void KeyOpensAndClosesMenu()
		{
			StartWithMenu();
			Assert.Contains("> [ ] Only For Char Switch", Said());

			script.RaiseKeyDown(Keys.O);
			// After O closes the menu, ticks draw nothing, so nothing is written.
			script.RaiseTick(Control.FrontendDown);
			script.RaiseTick(Control.FrontendDown);
			Assert.Equal("", Said());
		}

		[Fact]
		public void ControllerOpensMenu()
		{
			script = new MainClass();
			// Pressing the two controls on separate ticks does not open the menu. Only both in the
			// same tick does.
			script.RaiseTick(Control.ScriptPadLeft);
			script.RaiseTick(Control.ScriptLB);
			script.RaiseTick();
			Assert.Equal("", Said());

			script.RaiseTick(Control.ScriptPadLeft, Control.ScriptLB);
			script.RaiseTick();
			Assert.Contains("Only For Char Switch", Said());
		}

		[Fact]
		public void MenuFollowsCharacter()
		{
			Game.Player.Character.Model = PedHash.Franklin;
			StartWithMenu();
			string said = Said();
			Assert.Contains("== shopui_title_graphics_franklin | ~g~THE CHARACTER CLOTHES MOD", said);
			// The trailing newline proves these rows carry no "(disabled)" suffix.
			Assert.Contains("  Save Current Clothes For: Franklin" + Environment.NewLine, said);
			Assert.Contains("  Load Saved Clothes For: Franklin" + Environment.NewLine, said);

			// A model with no PedHash name leaves the character name empty and disables both
			// clothes rows. FrontendUp wraps from row 0 to 7 without updating selected, which the
			// test no longer needs.
			Game.Player.Character.Model = new Model(1234);
			script.RaiseTick();
			script.RaiseTick(Control.FrontendUp);
			said = Said();
			Assert.Contains("  Save Current Clothes For:  (disabled)", said);
			Assert.Contains("> Load Saved Clothes For:  (disabled)", said);
		}

		[Fact]
		public void SaveClothesWritesAndUpdatesCharacterSection()
		{
			StartWithMenu();
			Wear(100);
			Choose(6);
			Assert.Equal(Worn(), Section("MICHAEL"));
			Assert.Contains("Saved ~b~clothes~w~.", Said());

			Wear(200);
			// A second save into an existing section overwrites its values.
			Choose(6);
			Assert.Equal(Worn(), Section("MICHAEL"));
		}

		[Fact]
		public void SaveClothesKeepsScriptBagOutOfNewSection()
		{
			StartWithMenu();
			// Drawable 11 in slot 9 is the bag the mod refuses to save, so 0 is stored instead.
			Function.Call(Hash.SET_PED_COMPONENT_VARIATION, 1, 9, 11, 0, 0);
			Choose(6);

			Assert.Equal("0", Section("MICHAEL")["EXTRA_PART2_ID"]);
			Assert.Contains("Cannot save duffle bag created by this script.", Said());
		}

		[Fact]
		public void LoadClothesPutsSavedClothesOn()
		{
			StartWithMenu();
			Wear(100);
			Choose(6);
			Dictionary<string, string> saved = Worn();

			Wear(200);
			Choose(7);
			Assert.Equal(saved, Worn());
			Assert.Contains("~b~Clothes~w~ loaded.", Said());
		}

		[Fact]
		public void LoadClothesWithoutSectionSaysSo()
		{
			StartWithMenu();
			Choose(7);
			Assert.Contains("Could not load clothes. No clothes found for Michael.", Said());
		}

		[Fact]
		public void LoadClothesWithBadValueIsReportedAndLogged()
		{
			StartWithMenu();
			Choose(6);
			// The default outfit is all zeros, so LEGS_ID=0 is present. Text there makes the load
			// fail with a FormatException, logged last.
			File.WriteAllText(INI_PATH, File.ReadAllText(INI_PATH).Replace("LEGS_ID=0", "LEGS_ID=jeans"));
			Choose(7);

			Assert.Contains("Could not load from TheCharacterClothesMod.ini", Said());
			Assert.Contains("System.FormatException", File.ReadAllLines(LOG_PATH).Last());
		}

		[Fact]
		public void SaveGeneralSettingsWritesOptionsOnceOneIsOn()
		{
			StartWithMenu();
			// With every option off, saving is expected to say nothing. Rows 1, 3 and 4 then turn
			// on Keep Persistent, Use Duffel Bag and bag type 1.
			Choose(5);
			Assert.DoesNotContain("Settings saved.", Said());

			Choose(1);
			Choose(3);
			Press(4, Control.FrontendRight);
			Choose(5);
			Assert.Contains("Settings saved.", Said());
			Assert.Equal(new Dictionary<string, string> { { "MOD_ACTIVATE", "False" }, { "KEEP_PERSISTENT", "True" }, { "ON_STARTUP", "False" }, { "USE_DUFFLE_BAG", "True" }, { "DUFFLE_BAG_TYPE", "1" } }, Section("GENERAL"));
		}

		[Fact]
		public void CharSwitchPutsOnNewCharactersClothes()
		{
			Game.Player.Character.Model = PedHash.Trevor;
			StartWithMenu();
			Wear(100);
			Choose(6);
			Dictionary<string, string> saved = Worn();

			Game.Player.Character.Model = PedHash.Michael;
			Wear(200);
			// Row 0 turns on the switch option while Michael wears 200. Changing the model to
			// Trevor then loads Trevor's saved outfit on the next tick.
			Choose(0);
			Game.Player.Character.Model = PedHash.Trevor;
			script.RaiseTick();
			Assert.Equal(saved, Worn());

			Wear(300);
			// Without a model change, the tick leaves a new outfit on.
			script.RaiseTick();
			Assert.Equal("300", Worn()["HEAD_ID"]);
		}

		[Fact]
		public void KeepPersistentUndoesChangeAfterLoad()
		{
			StartWithMenu();
			Wear(100);
			Choose(6);
			// Save, load, then Keep Persistent: the loaded outfit is restored on each tick after a
			// change.
			Choose(7);
			Choose(1);
			Dictionary<string, string> saved = Worn();

			Wear(200);
			script.RaiseTick();
			Assert.Equal(saved, Worn());

			// A new session keeps nothing on until it has loaded.
			File.WriteAllText(INI_PATH, File.ReadAllText(INI_PATH).Replace("KEEP_PERSISTENT=False", "KEEP_PERSISTENT=True"));
			// A new script has not loaded yet, so even with KEEP_PERSISTENT on it leaves the
			// change alone.
			script = new MainClass();
			Wear(200);
			script.RaiseTick();
			Assert.Equal("200", Worn()["HEAD_ID"]);
		}

		[Fact]
		public void OnStartupPutsSavedClothesOnAtFirstTick()
		{
			StartWithMenu();
			Wear(100);
			Choose(6);
			Dictionary<string, string> saved = Worn();
			File.WriteAllText(INI_PATH, File.ReadAllText(INI_PATH).Replace("ON_STARTUP=False", "ON_STARTUP=True"));

			Wear(200);
			// The new script's first tick loads the section saved above, because ON_STARTUP is now
			// on.
			new MainClass().RaiseTick();
			Assert.Equal(saved, Worn());
		}

		[Fact]
		public void DuffelBagShowsWithEnoughWeapons()
		{
			StartWithMenu();
			Wear(100);
			// The type row stays disabled until Use Duffel Bag is checked.
			Assert.Contains("Duffel Bag Type < Black > (disabled)", Said());
			Choose(3);
			foreach (WeaponHash weapon in new[] { WeaponHash.Pistol, WeaponHash.CombatPistol, WeaponHash.APPistol, WeaponHash.Pistol50, WeaponHash.SNSPistol })
			{
				Game.Player.Character.GiveWeapon(weapon);
			}
			script.RaiseTick();
			// Five pistols are not enough, so slot 9 keeps the outfit's 109. A sixth shows type 0
			// as drawable 1, and stepping to type 1 shows 12.
			Assert.Equal(109, Bag());

			Game.Player.Character.GiveWeapon(WeaponHash.HeavyPistol);
			script.RaiseTick();
			Assert.Equal(1, Bag());

			Press(4, Control.FrontendRight);
			Assert.Equal(12, Bag());
		}

		[Fact]
		public void DuffelBagOffGivesOutfitBackOnce()
		{
			Game.Player.Character.Model = PedHash.Trevor;
			StartWithMenu();
			Wear(100);
			Game.Player.Character.GiveWeapon(WeaponHash.AssaultRifle);
			Choose(3);
			Press(4, Control.FrontendRight);
			// For Trevor the test still expects drawable 12 after the warning.
			Assert.Contains("Selected bag type not available for ~o~Trevor~w~.", Said());
			Assert.Equal(12, Bag());

			Choose(3);
			// Unchecking puts the outfit's 109 back and reports it, but only on that tick, not on
			// later ones.
			Assert.Equal(109, Bag());
			Assert.Contains("Resetting ~o~bag~w~.", Said());

			script.RaiseTick();
			Assert.DoesNotContain("Resetting", Said());
		}
	}
}
