/*
 * A game script that saves and restores each playable character's outfit in one INI file and is
 * driven from a NativeUI menu. The constructor makes sure the file exists, builds the menu and
 * then reads the settings into both the menu items and the boolean fields that mirror them. After
 * that, every tick runs several steps in order: a one-time startup load, menu drawing, the banner,
 * the duffle bag logic, enabling of menu items, persistence, and a reload whenever the player
 * model changes. Outfits read from the file are cached per character, and those cached outfits are
 * what persistence puts back on the player.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using GTA;
using GTA.Native;

using NativeUI;
using MadMilkman.Ini;

namespace TheCharacterClothesMod
{
	public class MainClass : Script
	{
		/// <summary>
		/// Relative path, so it is resolved against the game process's working directory. The same
		/// file holds the key binding, the general options, the controller settings and one section
		/// per character.
		/// </summary>
		const string INI_PATH = ".\\scripts\\TheCharacterClothesMod.ini";

		/// <summary>
		/// These four flags mirror the menu checkboxes. They are set from the INI in GetSettings
		/// and from MainMenu_OnCheckboxChange, and SaveGeneral writes them back to the file.
		/// </summary>
		bool modActivated = false;
		bool keepPersistent = false;
		bool onStartup = false;
		bool useDuffleBag = false;

		/// <summary>
		/// Makes the first tick of SetupDuffleBag capture the current outfit into cachedClothing
		/// exactly once.
		/// </summary>
		bool setupCacheClothes = false;
		/// <summary>
		/// Stops the startup load from running more than once. It is also set when the Startup
		/// checkbox is toggled, so ticking that box during play does not trigger a load.
		/// </summary>
		bool startedUp = false;
		/// <summary>
		/// Starts true so nothing is restored until the script has actually put a bag on. It is
		/// cleared while the bag is in use and set again after the outfit is restored.
		/// </summary>
		bool gaveBackBag = true;

		Keys openMenuKey = Keys.O;

		/// <summary>
		/// The last outfit seen on the player, with its bag slot kept free of the bag values this
		/// script assigns. The bag logic uses it as the outfit to go back to.
		/// </summary>
		Clothes cachedClothing;

		/// <summary>
		/// Filled only when LoadFromIniForChar succeeds for that character. Saving an outfit alone
		/// does not fill these, so persistence has nothing to reapply until a load has happened.
		/// </summary>
		Clothes SavedClothesForMichael = null;
		Clothes SavedClothesForTrevor   = null;
		Clothes SavedClothesForFranklin = null;

		UIMenu mainMenu;
		MenuPool _menuPool;

		UIMenuItem SaveCurrentClothes;
		UIMenuItem LoadCurrentClothes;
		UIMenuItem SaveGeneralSettings;

		UIMenuCheckboxItem ActivateMod;
		UIMenuCheckboxItem Persistent;
		UIMenuCheckboxItem Startup;
		UIMenuCheckboxItem DuffleBag;

		UIMenuListItem DuffleBagTypes;

		/// <summary>
		/// Starts null, so with Only For Char Switch on, the first tick sees a different model and
		/// loads the current character's outfit.
		/// </summary>
		GTA.Model playerModel = null;

		// Controller Settings
		Control control1 = Control.ScriptPadLeft;
		/// <summary>
		/// The pad shortcut is control1 held together with a fresh press of control2. Both can be
		/// replaced from the CONTROLLER_SETTINGS section.
		/// </summary>
		Control control2 = Control.ScriptLB;

		/// <summary>
		/// CreateMenus must run before GetSettings, because GetSettings writes Checked and Index on
		/// the menu items it creates.
		/// </summary>
		public MainClass()
		{
			if (!File.Exists(INI_PATH))
			{
				// File.Create returns an open stream. Closing it releases the handle so IniFile
				// can load and save the new, empty file.
				File.Create(INI_PATH).Close();
			}

			LogWriter.WriteToLog("You are running version 0.9", false, this, null);
			CreateMenus();
			GetSettings();

			Tick += new EventHandler(MainClass_Tick);
			Tick += new EventHandler(ControllerSupport);
			KeyDown += new KeyEventHandler(MainClass_KeyDown);
		}
		/// <summary>
		/// Reads the KEYS, GENERAL and CONTROLLER_SETTINGS sections, adds any missing section with
		/// default values and saves the whole file back. For example, a file holding only KEYS with
		/// OPEN_MENU_KEY=F5 gives openMenuKey F5, then GENERAL is added with False values and type
		/// 0, and CONTROLLER_SETTINGS is added with the default controls. Any exception is reported
		/// and logged, and the fields stay as they were.
		/// </summary>
		private void GetSettings()
		{
			try
			{
				if (!File.Exists(INI_PATH))
				{
					return;
				}

				IniFile tempIni = new IniFile();
				tempIni.Load(INI_PATH);

				if (tempIni.Sections.Contains("KEYS"))
				{
					if (tempIni.Sections["KEYS"].Keys.Contains("OPEN_MENU_KEY"))
					{
						// Enum.Parse wants a Keys member name such as "F5". An unknown name throws
						// into the outer catch, which skips everything after it, including the
						// final save.
						openMenuKey = (Keys)System.Enum.Parse(typeof(Keys), tempIni.Sections["KEYS"].Keys["OPEN_MENU_KEY"].Value);
					}
					else
					{
						tempIni.Sections["KEYS"].Keys.Add("OPEN_MENU_KEY", "O");
						openMenuKey = Keys.O;
						tempIni.Save(INI_PATH);
					}
				}
				else
				{
					IniSection newSection = tempIni.Sections.Add("KEYS");
					newSection.Keys.Add("OPEN_MENU_KEY", "O");
					openMenuKey = Keys.O;
				}

				if (tempIni.Sections.Contains("GENERAL"))
				{
					IniSection section = tempIni.Sections["GENERAL"];

					if (section.Keys.Contains("MOD_ACTIVATE"))
					{
						// Boolean.Parse accepts "True" or "False" regardless of case. Any other
						// text throws and ends the reading of the remaining settings.
						ActivateMod.Checked = Boolean.Parse(tempIni.Sections["GENERAL"].Keys["MOD_ACTIVATE"].Value);
						modActivated = ActivateMod.Checked;
					}
					if (section.Keys.Contains("KEEP_PERSISTENT"))
					{
						Persistent.Checked = Boolean.Parse(tempIni.Sections["GENERAL"].Keys["KEEP_PERSISTENT"].Value);
						keepPersistent = Persistent.Checked;
					}
					if (section.Keys.Contains("ON_STARTUP"))
					{
						Startup.Checked = Boolean.Parse(tempIni.Sections["GENERAL"].Keys["ON_STARTUP"].Value);
						onStartup = Startup.Checked;
					}
					if (section.Keys.Contains("USE_DUFFLE_BAG"))
					{
						DuffleBag.Checked = Boolean.Parse(tempIni.Sections["GENERAL"].Keys["USE_DUFFLE_BAG"].Value);
						useDuffleBag = DuffleBag.Checked;
					}
					if (section.Keys.Contains("DUFFLE_BAG_TYPE"))
					{
						// The stored number is the list position: 0 is Black and 1 is Tan,
						// following the order built in CreateMenus.
						DuffleBagTypes.Index = Int32.Parse(section.Keys["DUFFLE_BAG_TYPE"].Value);
					}
				}
				else
				{
					IniSection newSection = tempIni.Sections.Add("GENERAL");
					newSection.Keys.Add("MOD_ACTIVATE", modActivated.ToString());
					newSection.Keys.Add("KEEP_PERSISTENT", keepPersistent.ToString());
					newSection.Keys.Add("ON_STARTUP", onStartup.ToString());
					newSection.Keys.Add("USE_DUFFLE_BAG", useDuffleBag.ToString());
					// The default bag type, 0, is the first list entry, Black.
					newSection.Keys.Add("DUFFLE_BAG_TYPE", (0).ToString());
				}

				//Get Controls for controller support.
				if (tempIni.Sections.Contains("CONTROLLER_SETTINGS"))
				{
					IniSection section = tempIni.Sections["CONTROLLER_SETTINGS"];

					// Both keys are required. If either is missing, the field initializer defaults
					// stay in effect.
					if (section.Keys.Contains("CONTROL_1") && section.Keys.Contains("CONTROL_2"))
					{
						// A separate try block means a bad control name only produces a
						// notification and does not stop the file being saved below.
						try
						{
							//Try to get controls.
							control1 = (Control)Enum.Parse(typeof(Control), tempIni.Sections["CONTROLLER_SETTINGS"].Keys["CONTROL_1"].Value);
							control2 = (Control)Enum.Parse(typeof(Control), tempIni.Sections["CONTROLLER_SETTINGS"].Keys["CONTROL_2"].Value);
						}
						catch (Exception ex)
						{
							UI.Notify(ex.Message);
						}
					}
					else
					{
						UI.Notify("Could not read file.");
					}
				}
				else
				{
					IniSection newSection = tempIni.Sections.Add("CONTROLLER_SETTINGS");
					newSection.Keys.Add("CONTROL_1", "ScriptPadLeft");
					newSection.Keys.Add("CONTROL_2", "ScriptLB");
				}
				// Writes back any sections or keys that were added above.
				tempIni.Save(INI_PATH);
			}
			catch (Exception ex)
			{
				UI.Notify("Could not read settings from TheCharacterClothesMod.ini file.");
				UI.Notify(ex.Message);
				LogWriter.WriteToLog(ex.Message, true, this, ex);
			}
		}
		/// <summary>
		/// The checkbox start values come from the fields, which are still false at this point.
		/// GetSettings updates them afterwards.
		/// </summary>
		private void CreateMenus()
		{
			mainMenu = new UIMenu("", "~g~The Character Clothes Mod");

			_menuPool = new MenuPool();
			_menuPool.Add(mainMenu);

			SaveCurrentClothes = new UIMenuItem("Save Current Clothes For: ", "Saves your current character's clothes clothes.");
			LoadCurrentClothes = new UIMenuItem("Load Saved Clothes For: ", "Loads your saved clothes.");
			SaveGeneralSettings = new UIMenuItem("Save General Settings", "Saves settings for checkboxes above.");

			ActivateMod = new UIMenuCheckboxItem("Only For Char Switch", modActivated, "When you switch characters, the character you switch to will have the clothes you saved for him.");
			Persistent = new UIMenuCheckboxItem("Keep Persistent", keepPersistent, "Keeps your clothes persistent, and they cannot be changed no matter what.");
			Startup = new UIMenuCheckboxItem("On Startup", onStartup, "If checked, your clothes will be automatically on you when the script starts.");
			DuffleBag = new UIMenuCheckboxItem("Use Duffel Bag", useDuffleBag, "If checked, you will use a duffle bag that will hold your weapons.");
			// Index 0 is Black and index 1 is Tan. NotifyAvailableBags treats index 1 as the type
			// some characters cannot use.
			DuffleBagTypes = new UIMenuListItem("Duffel Bag Type",
				new List<dynamic>
				{
					"Black",
					"Tan"
				},
				0, "Select a duffle bag type.");

			mainMenu.AddItem(ActivateMod);
			mainMenu.AddItem(Persistent);
			mainMenu.AddItem(Startup);
			mainMenu.AddItem(DuffleBag);
			mainMenu.AddItem(DuffleBagTypes);
			mainMenu.AddItem(SaveGeneralSettings);
			mainMenu.AddItem(SaveCurrentClothes);
			mainMenu.AddItem(LoadCurrentClothes);

			mainMenu.OnItemSelect += MainMenu_OnItemSelect;
			mainMenu.OnCheckboxChange += MainMenu_OnCheckboxChange;
			DuffleBagTypes.OnListChanged += DuffleBagTypes_OnListChanged;
		}

		/// <summary>
		/// The selected item is compared by reference against the stored menu items.
		/// </summary>
		void MainMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
		{
			if (selectedItem == SaveCurrentClothes)
			{
				SaveToIni();
			}
			if (selectedItem == LoadCurrentClothes)
			{
				LoadFromIni();
			}
			if (selectedItem == SaveGeneralSettings)
			{
				SaveGeneral();
			}
		}

		/// <summary>
		/// The file normally exists because the constructor creates it. Any exception from the
		/// save, such as a key missing from an existing section, is shown and logged.
		/// </summary>
		private void SaveToIni()
		{
			try
			{
				if (!File.Exists(INI_PATH))
				{
					return;
				}

				string currentCharName = Utilities.GetCurrentCharacterName();
				SaveToIniForChar(currentCharName);
			}

			catch (Exception ex)
			{
				UI.Notify("Could not save to TheCharacterClothesMod.ini");
				UI.Notify(ex.Message);
				LogWriter.WriteToLog(ex.Message, true, this, ex);
			}
		}
		/// <summary>
		/// The section name is the character name in upper case, so "Michael" is stored under
		/// MICHAEL, which matches the lookups in the load and persistence code. A new section gets
		/// every key added. An existing section has each key overwritten by name, so all of those
		/// keys must already be there.
		/// </summary>
		private void SaveToIniForChar(string charName)
		{
			string ini_char = charName.ToUpper();
			Clothes newClothing = Utilities.GetCurrentClothes();

			IniFile iniFile = new IniFile();
			iniFile.Load(INI_PATH);

			if (!iniFile.Sections.Contains(charName))
			{
				IniSection newSection = iniFile.Sections.Add(ini_char);

				newSection.Keys.Add("HEAD_ID", newClothing.headId.ToString());
				newSection.Keys.Add("BEARD_ID", newClothing.beardId.ToString());
				newSection.Keys.Add("HAIR_ID", newClothing.hairId.ToString());
				newSection.Keys.Add("TORSO_ID", newClothing.torsoId.ToString());
				newSection.Keys.Add("LEGS_ID", newClothing.legsId.ToString());
				newSection.Keys.Add("HANDS_ID", newClothing.handsId.ToString());
				newSection.Keys.Add("FOOT_ID", newClothing.footId.ToString());
				newSection.Keys.Add("EXTRA_PART1_ID", newClothing.extraParts1Id.ToString());
				// In a new section the bag slot is stored only when the bag option is off and the
				// worn value is not one of the listed values, which are treated as script-made
				// bags. For example, with the option off and extraParts2Id 12, the stored value is
				// 0 and a notice is shown.
				if (useDuffleBag == false && !(newClothing.extraParts2Id == 1 || newClothing.extraParts2Id == 2 || newClothing.extraParts2Id == 11 || newClothing.extraParts2Id == 12))
				{
					newSection.Keys.Add("EXTRA_PART2_ID", newClothing.extraParts2Id.ToString());
				}
				else
				{
					UI.Notify("Cannot save duffle bag created by this script.");
					newSection.Keys.Add("EXTRA_PART2_ID", 0.ToString());
				}
				newSection.Keys.Add("MASKS_ID", newClothing.masksId.ToString());
				newSection.Keys.Add("AUXILLIRAY_PARTS_ID", newClothing.auxilaryPartsId.ToString());
				newSection.Keys.Add("HEAD_TEXTURE_ID", newClothing.headTextureId.ToString());
				newSection.Keys.Add("BEARD_TEXTURE_ID", newClothing.beardTextureId.ToString());
				newSection.Keys.Add("HAIR_TEXTURE_ID", newClothing.hairTextureId.ToString());
				newSection.Keys.Add("TORSO_TEXTURE_ID", newClothing.torsoTextureId.ToString());
				newSection.Keys.Add("LEGS_TEXTURE_ID", newClothing.legsTextureId.ToString());
				newSection.Keys.Add("HANDS_TEXTURE_ID", newClothing.handsTextureId.ToString());
				newSection.Keys.Add("FOOT_TEXTURE_ID", newClothing.footTextureId.ToString());
				newSection.Keys.Add("EXTRA_PART1_TEXTURE_ID", newClothing.extraParts1TextureId.ToString());
				newSection.Keys.Add("EXTRA_PART2_TEXTURE_ID", newClothing.extraParts2TextureId.ToString());
				newSection.Keys.Add("MASKS_TEXTURE_ID", newClothing.masksTextureId.ToString());
				newSection.Keys.Add("AUXILLIRAY_PARTS_TEXTURE_ID", newClothing.auxilaryPartsTextureId.ToString());

				newSection.Keys.Add("HAT_ID", newClothing.hatId.ToString());
				newSection.Keys.Add("GLASSES_ID", newClothing.glassesId.ToString());
				newSection.Keys.Add("EARS_ID", newClothing.earsId.ToString());
				newSection.Keys.Add("HAT_TEXTURE_ID", newClothing.hatTextureId.ToString());
				newSection.Keys.Add("GLASSES_TEXTURE_ID", newClothing.glassesTextureId.ToString());
				newSection.Keys.Add("EARS_TEXTURE_ID", newClothing.earsTextureId.ToString());
			}
			else
			{
				IniSection section = iniFile.Sections[ini_char];

				section.Keys["HEAD_ID"].Value = newClothing.headId.ToString();
				section.Keys["BEARD_ID"].Value = newClothing.beardId.ToString();
				section.Keys["HAIR_ID"].Value = newClothing.hairId.ToString();
				section.Keys["TORSO_ID"].Value = newClothing.torsoId.ToString();
				section.Keys["LEGS_ID"].Value = newClothing.legsId.ToString();
				section.Keys["HANDS_ID"].Value = newClothing.handsId.ToString();
				section.Keys["FOOT_ID"].Value = newClothing.footId.ToString();
				section.Keys["EXTRA_PART1_ID"].Value = newClothing.extraParts1Id.ToString();
				// In an existing section, with the bag option on, the stored bag slot is left as
				// it was and only a notice is shown. With the option off, the worn value is
				// written as it is.
				if (useDuffleBag == false)
				{
					section.Keys["EXTRA_PART2_ID"].Value = newClothing.extraParts2Id.ToString();
				}
				else
				{
					UI.Notify("Not saving duffle bag created by this script.");
				}
				section.Keys["MASKS_ID"].Value = newClothing.masksId.ToString();
				section.Keys["AUXILLIRAY_PARTS_ID"].Value = newClothing.auxilaryPartsId.ToString();
				section.Keys["HEAD_TEXTURE_ID"].Value = newClothing.headTextureId.ToString();
				section.Keys["BEARD_TEXTURE_ID"].Value = newClothing.beardTextureId.ToString();
				section.Keys["HAIR_TEXTURE_ID"].Value = newClothing.hairTextureId.ToString();
				section.Keys["TORSO_TEXTURE_ID"].Value = newClothing.torsoTextureId.ToString();
				section.Keys["LEGS_TEXTURE_ID"].Value = newClothing.legsTextureId.ToString();
				section.Keys["HANDS_TEXTURE_ID"].Value = newClothing.handsTextureId.ToString();
				section.Keys["FOOT_TEXTURE_ID"].Value = newClothing.footTextureId.ToString();
				section.Keys["EXTRA_PART1_TEXTURE_ID"].Value = newClothing.extraParts1TextureId.ToString();
				section.Keys["EXTRA_PART2_TEXTURE_ID"].Value = newClothing.extraParts2TextureId.ToString();
				section.Keys["MASKS_TEXTURE_ID"].Value = newClothing.masksTextureId.ToString();
				section.Keys["AUXILLIRAY_PARTS_TEXTURE_ID"].Value = newClothing.auxilaryPartsTextureId.ToString();

				section.Keys["HAT_ID"].Value = newClothing.hatId.ToString();
				section.Keys["GLASSES_ID"].Value = newClothing.glassesId.ToString();
				section.Keys["EARS_ID"].Value = newClothing.earsId.ToString();
				section.Keys["HAT_TEXTURE_ID"].Value = newClothing.hatTextureId.ToString();
				section.Keys["GLASSES_TEXTURE_ID"].Value = newClothing.glassesTextureId.ToString();
				section.Keys["EARS_TEXTURE_ID"].Value = newClothing.earsTextureId.ToString();
			}

			// A confirmation appears only for the three named characters, coloured with the game's
			// text codes. Any other name saves silently.
			switch (charName)
			{
				case "Michael":
					UI.Notify("Saved ~b~clothes~w~.");
					break;
				case "Trevor":
					UI.Notify("Saved ~o~clothes~w~.");
					break;
				case "Franklin":
					UI.Notify("Saved ~g~clothes~w~.");
					break;
				default:
					break;
			}

			iniFile.Save(INI_PATH);
		}

		/// <summary>
		/// Any missing key or non-numeric value read in LoadFromIniForChar throws, and is reported
		/// and logged here.
		/// </summary>
		private void LoadFromIni()
		{
			try
			{
				if (!File.Exists(INI_PATH))
				{
					return;
				}

				string currentCharName = Utilities.GetCurrentCharacterName();
				LoadFromIniForChar(currentCharName);
			}
			catch (Exception ex)
			{
				UI.Notify("Could not load from TheCharacterClothesMod.ini");
				UI.Notify(ex.Message);
				LogWriter.WriteToLog(ex.Message, true, this, ex);
			}
		}

		/// <summary>
		/// Looks up the character's upper-cased section, builds a Clothes object from every key,
		/// puts it on the player and caches it for persistence. HEAD_ID being present is taken to
		/// mean the section is complete, and every other key is then read by name.
		/// </summary>
		private void LoadFromIniForChar(string charName)
		{
			IniFile iniFile = new IniFile();
			iniFile.Load(INI_PATH);

			IniSection charIniSection = iniFile.Sections[charName.ToUpper()];
			
			// A null section means nothing has ever been saved for this character.
			if (charIniSection != null)
			{
				Clothes newClothing = new Clothes();

				if (charIniSection.Keys["HEAD_ID"] != null)
				{
					newClothing.headId = Int32.Parse(charIniSection.Keys["HEAD_ID"].Value);
					newClothing.beardId = Int32.Parse(charIniSection.Keys["BEARD_ID"].Value);
					newClothing.hairId = Int32.Parse(charIniSection.Keys["HAIR_ID"].Value);
					newClothing.torsoId = Int32.Parse(charIniSection.Keys["TORSO_ID"].Value);
					newClothing.legsId = Int32.Parse(charIniSection.Keys["LEGS_ID"].Value);
					newClothing.handsId = Int32.Parse(charIniSection.Keys["HANDS_ID"].Value);
					newClothing.footId = Int32.Parse(charIniSection.Keys["FOOT_ID"].Value);
					newClothing.extraParts1Id = Int32.Parse(charIniSection.Keys["EXTRA_PART1_ID"].Value);
					newClothing.extraParts2Id = Int32.Parse(charIniSection.Keys["EXTRA_PART2_ID"].Value);
					newClothing.masksId = Int32.Parse(charIniSection.Keys["MASKS_ID"].Value);
					newClothing.auxilaryPartsId = Int32.Parse(charIniSection.Keys["AUXILLIRAY_PARTS_ID"].Value);
					newClothing.headTextureId = Int32.Parse(charIniSection.Keys["HEAD_TEXTURE_ID"].Value);
					newClothing.beardTextureId = Int32.Parse(charIniSection.Keys["BEARD_TEXTURE_ID"].Value);
					newClothing.hairTextureId = Int32.Parse(charIniSection.Keys["HAIR_TEXTURE_ID"].Value);
					newClothing.torsoTextureId = Int32.Parse(charIniSection.Keys["TORSO_TEXTURE_ID"].Value);
					newClothing.legsTextureId = Int32.Parse(charIniSection.Keys["LEGS_TEXTURE_ID"].Value);
					newClothing.handsTextureId = Int32.Parse(charIniSection.Keys["HANDS_TEXTURE_ID"].Value);
					newClothing.footTextureId = Int32.Parse(charIniSection.Keys["FOOT_TEXTURE_ID"].Value);
					newClothing.extraParts1TextureId = Int32.Parse(charIniSection.Keys["EXTRA_PART1_TEXTURE_ID"].Value);
					newClothing.extraParts2TextureId = Int32.Parse(charIniSection.Keys["EXTRA_PART2_TEXTURE_ID"].Value);
					newClothing.masksTextureId = Int32.Parse(charIniSection.Keys["MASKS_TEXTURE_ID"].Value);
					newClothing.auxilaryPartsTextureId = Int32.Parse(charIniSection.Keys["AUXILLIRAY_PARTS_TEXTURE_ID"].Value);
					newClothing.hatId = Int32.Parse(charIniSection.Keys["HAT_ID"].Value);
					newClothing.glassesId = Int32.Parse(charIniSection.Keys["GLASSES_ID"].Value);
					newClothing.earsId = Int32.Parse(charIniSection.Keys["EARS_ID"].Value);
					newClothing.hatTextureId = Int32.Parse(charIniSection.Keys["HAT_TEXTURE_ID"].Value);
					newClothing.glassesTextureId = Int32.Parse(charIniSection.Keys["GLASSES_TEXTURE_ID"].Value);
					newClothing.earsTextureId = Int32.Parse(charIniSection.Keys["EARS_TEXTURE_ID"].Value);

					Ped playerPed = Game.Player.Character;
					Utilities.SetClothes(playerPed, newClothing);

					// Only the three named characters are cached for persistence. Another name is
					// applied to the player but neither announced nor cached.
					switch (charName)
					{
						case "Michael":
							UI.Notify("~b~Clothes~w~ loaded.");
							SavedClothesForMichael = newClothing;
							break;
						case "Trevor":
							UI.Notify("~o~Clothes~w~ loaded.");
							SavedClothesForTrevor = newClothing;
							break;
						case "Franklin":
							UI.Notify("~g~Clothes~w~ loaded.");
							SavedClothesForFranklin = newClothing;
							break;
						default:
							break;
					}
				}
				else
				{
					UI.Notify("Error in TheCharacterClothesMod.ini file. Please ask a developer for help.");
				}
			}
			else
			{
				UI.Notify("Could not load clothes. No clothes found for " + charName + ".");
			}
		}

		/// <summary>
		/// Writes the mirror fields, not the checkbox items; MainMenu_OnCheckboxChange keeps the
		/// two in step. An existing GENERAL section must already hold all five keys, which
		/// GetSettings adds when it creates the section.
		/// </summary>
		private void SaveGeneral()
		{
			try
			{
				IniFile tempIni = new IniFile();
				tempIni.Load(INI_PATH);

				if (tempIni != null)
				{
					if (tempIni.Sections.Contains("GENERAL"))
					{
						IniSection section = tempIni.Sections["GENERAL"];

						section.Keys["KEEP_PERSISTENT"].Value = keepPersistent.ToString();
						section.Keys["MOD_ACTIVATE"].Value = modActivated.ToString();
						section.Keys["ON_STARTUP"].Value = onStartup.ToString();
						section.Keys["USE_DUFFLE_BAG"].Value = useDuffleBag.ToString();
						section.Keys["DUFFLE_BAG_TYPE"].Value = DuffleBagTypes.Index.ToString();

						UI.Notify("Settings saved.");
					}
					else
					{
						IniSection newSection = tempIni.Sections.Add("GENERAL");
						newSection.Keys.Add("KEEP_PERSISTENT", keepPersistent.ToString());
						newSection.Keys.Add("MOD_ACTIVATE", modActivated.ToString());
						newSection.Keys.Add("ON_STARTUP", onStartup.ToString());
						newSection.Keys.Add("USE_DUFFLE_BAG", useDuffleBag.ToString());
						newSection.Keys.Add("DUFFLE_BAG_TYPE", DuffleBagTypes.Index.ToString());
						UI.Notify("Settings added to ini, and saved.");
					}
					tempIni.Save(INI_PATH);
				}
			}
			catch (Exception ex)
			{
				UI.Notify("Could not save settings.");
				UI.Notify(ex.Message);
				LogWriter.WriteToLog(ex.Message, true, this, ex);
			}
		}

		/// <summary>
		/// Each checkbox updates only its own mirror field. Nothing is written to the file until
		/// Save General Settings is selected.
		/// </summary>
		private void MainMenu_OnCheckboxChange(UIMenu sender, UIMenuCheckboxItem checkboxItem, bool Checked)
		{
			if (checkboxItem == ActivateMod)
			{
				modActivated = Checked;
			}
			if (checkboxItem == Persistent)
			{
				keepPersistent = Checked;
			}
			if (checkboxItem == DuffleBag)
			{
				useDuffleBag = Checked;
				// Turning the bag on with Tan already selected shows the warning straight away.
				NotifyAvailableBags(DuffleBagTypes.Index);
			}
			if (checkboxItem == Startup)
			{
				onStartup = Checked;
				// Marks startup as done so that toggling this box during play does not make the
				// next tick load clothes.
				startedUp = true;
			}
		}

		/// <summary>
		/// Index 1, Tan, is reported as unavailable for Trevor and Franklin. Michael and any other
		/// name get no message, and index 0 never warns.
		/// </summary>
		private void NotifyAvailableBags(int newIndex)
		{
			if (newIndex == 1)
			{
				switch (Utilities.GetCurrentCharacterName())
				{
					case "Trevor":
						UI.Notify("Selected bag type not available for ~o~Trevor~w~.");
						break;
					case "Franklin":
						UI.Notify("Selected bag type not available for ~g~Franklin~w~.");
						break;
					default:
						break;
				}
			}
		}

		private void DuffleBagTypes_OnListChanged(UIMenuListItem sender, int newIndex)
		{
			NotifyAvailableBags(newIndex);
		}
		/// <summary>
		/// Runs once per game tick, and the order of its steps matters. The startup load waits 500
		/// ms per tick while the game is loading. Menus and the banner are handled before the
		/// switch check, so the menu still draws during a character switch, while the bag logic,
		/// persistence and model check are skipped until the switch ends.
		/// </summary>
		void MainClass_Tick(object sender, EventArgs e)
		{
			if (onStartup && !startedUp)
			{
				if (Game.IsLoading && !startedUp)
				{
					Script.Wait(500);
				}
				else
				{
					LoadFromIni();
					startedUp = true;
				}
			}

			if (_menuPool != null)
			{
				_menuPool.ProcessMenus();
			}

			SetBannerSprite();

			if (Function.Call<bool>(Hash.IS_PLAYER_SWITCH_IN_PROGRESS)) { return; }

			SetupDuffleBag();

			// The save settings item is enabled only while at least one option is on. With every
			// option off it is greyed out.
			if (keepPersistent == false && modActivated == false && onStartup == false && useDuffleBag == false)
			{
				SaveGeneralSettings.Enabled = false;
			}
			else if (keepPersistent == true || modActivated == true || onStartup == true || useDuffleBag == true)
			{
				SaveGeneralSettings.Enabled = true;
			}
			DuffleBagTypes.Enabled = useDuffleBag;

			// Runs on every tick while enabled, so any outfit change is undone on the next frame.
			if (keepPersistent) { KeepClothesPersistent(); }

			//Changes Load and Save menu item text.
			if (Utilities.GetCurrentCharacterName() != "")
			{
				LoadCurrentClothes.Enabled = true;
				SaveCurrentClothes.Enabled = true;
				SaveCurrentClothes.Text = "Save Current Clothes For: " + Utilities.GetCurrentCharacterName();
				LoadCurrentClothes.Text = "Load Saved Clothes For: " + Utilities.GetCurrentCharacterName();
			}
			else
			{
				LoadCurrentClothes.Enabled = false;
				SaveCurrentClothes.Enabled = false;
				SaveCurrentClothes.Text = "Save Current Clothes For: ";
				LoadCurrentClothes.Text = "Load Saved Clothes For: ";
			}

			//Gets model of ped every tick.
			Ped playerPed = Game.Player.Character;
			GTA.Model currentModel = playerPed.Model;

			//Checks current model with previous model.
			if (modActivated == true && playerModel != currentModel)
			{
				LoadFromIni();
				playerModel = currentModel;
			}
		}
		/// <summary>
		/// Called every tick, and builds a fresh sprite each time. Only the three named characters
		/// set the colour and banner, so any other name keeps whatever was set before.
		/// </summary>
		private void SetBannerSprite()
		{
			if (mainMenu != null)
			{
				string currentCharName = Utilities.GetCurrentCharacterName();
				if (currentCharName != "")
				{
					if (currentCharName == "Michael")
					{
						mainMenu.Subtitle.Caption = "~b~THE CHARACTER CLOTHES MOD";
						Sprite michaelSprite = new Sprite("shopui_title_graphics_michael", "shopui_title_graphics_michael", new Point(0, 0), new Size(0, 0));
						mainMenu.SetBannerType(michaelSprite);
					}
					if (currentCharName == "Trevor")
					{
						mainMenu.Subtitle.Caption = "~o~THE CHARACTER CLOTHES MOD";
						Sprite trevorSprite = new Sprite("shopui_title_graphics_trevor", "shopui_title_graphics_trevor", new Point(0, 0), new Size(0, 0));
						mainMenu.SetBannerType(trevorSprite);
					}
					if (currentCharName == "Franklin")
					{
						mainMenu.Subtitle.Caption = "~g~THE CHARACTER CLOTHES MOD";
						Sprite franklinSprite = new Sprite("shopui_title_graphics_franklin", "shopui_title_graphics_franklin", new Point(0, 0), new Size(0, 0));
						mainMenu.SetBannerType(franklinSprite);
					}
				}
			}
		}

		/// <summary>
		/// First captures the outfit once into cachedClothing. After that, whenever the worn outfit
		/// differs from the cache, the cache is replaced with it, keeping the cached bag slot if
		/// the worn one is a script bag value. With the option on, a bag is shown only while enough
		/// weapons are carried. Once the option is turned off, the cached outfit is put back a
		/// single time.
		/// </summary>
		private void SetupDuffleBag()
		{
			Ped playerPed = Game.Player.Character;

			if (!setupCacheClothes)
			{
				cachedClothing = Utilities.GetCurrentClothes();
				setupCacheClothes = true;
			}

			// For example, if the player changes shirt while wearing the script's bag value 1, the
			// new shirt is cached but the bag slot keeps its earlier cached value.
			if (!Utilities.DoClothesMatch(cachedClothing) && cachedClothing != null)
			{
				Clothes newClothing = Utilities.GetCurrentClothes();

				//Do not save bag if it is one created by this script.
				if (newClothing.extraParts2Id == 1 || newClothing.extraParts2Id == 2 || newClothing.extraParts2Id == 11 || newClothing.extraParts2Id == 12)
				{
					newClothing.extraParts2Id = cachedClothing.extraParts2Id;
				}

				cachedClothing = newClothing;
			}

			if (useDuffleBag)
			{
				Clothes currentClothing = Utilities.GetCurrentClothes();
				int duffleBagIndex = DuffleBagTypes.Index;

				//Each weapon holds different amounts of ammo, so give 8 spaces for a weapon, so 6 small or 1 big weapon fits.
				if (Utilities.GetSmallWeaponCount(playerPed) >= 6 || Utilities.GetBigWeaponCount(playerPed) >= 1)
				{
					if (duffleBagIndex == 0)
					{
						currentClothing.extraParts2Id = 1;
					}
					else if (duffleBagIndex == 1)
					{
						currentClothing.extraParts2Id = 12;
					}
				}
				else
				{
					if (duffleBagIndex == 0)
					{
						currentClothing.extraParts2Id = cachedClothing.extraParts2Id;
					}
					else if (duffleBagIndex == 1)
					{
						currentClothing.extraParts2Id = cachedClothing.extraParts2Id;
					}
				}
						// The outfit is applied on every tick while the option is on, even when
						// nothing has changed.
						Utilities.SetClothes(playerPed, currentClothing);
						gaveBackBag = false;
			}
			else
			{
				if (!gaveBackBag)
				{
					// Restores the whole cached outfit, not just the bag slot. The notice gets a
					// coloured suffix only for the three named characters and otherwise reads just
					// "Resetting ".
					Utilities.SetClothes(playerPed, cachedClothing);

					string message = "Resetting ";

					switch (Utilities.GetCurrentCharacterName())
					{
						case "Michael":
							message += "~b~bag~w~.";
							break;
						case "Trevor":
							message += "~o~bag~w~.";
							break;
						case "Franklin":
							message += "~g~bag~w~.";
							break;
						default:
							break;
					}
					UI.Notify(message);
					gaveBackBag = true;
				}
			}
		}

		/// <summary>
		/// Loads the INI on every call, which means on every tick while persistence is on. Each
		/// character is handled only through its own upper-cased section and its cached outfit.
		/// </summary>
		private void KeepClothesPersistent()
		{
			string currentCharName = Utilities.GetCurrentCharacterName();

			IniFile iniFile = new IniFile();
			iniFile.Load(INI_PATH);

			// A section for the character must exist in the file, an outfit must have been loaded
			// for it in this session, and the worn clothes must differ, before that outfit is put
			// back on.
			if (iniFile != null)
			{
				switch (currentCharName)
				{
					case "Michael":
						if (iniFile.Sections.Contains("MICHAEL"))
						{
							if (SavedClothesForMichael != null && !Utilities.DoClothesMatch(SavedClothesForMichael))
							{
								Utilities.SetClothes(Game.Player.Character, SavedClothesForMichael);
							}
						}
						break;
					case "Trevor":
						if (iniFile.Sections.Contains("TREVOR"))
						{
							if (SavedClothesForTrevor != null && !Utilities.DoClothesMatch(SavedClothesForTrevor))
							{
								Utilities.SetClothes(Game.Player.Character, SavedClothesForTrevor);
							}
						}
						break;
					case "Franklin":
						if (iniFile.Sections.Contains("FRANKLIN"))
						{
							if (SavedClothesForFranklin != null && !Utilities.DoClothesMatch(SavedClothesForFranklin))
							{
								Utilities.SetClothes(Game.Player.Character, SavedClothesForFranklin);
							}
						}
						break;
				}
			}
		}
		/// <summary>
		/// The shortcut works only while the menu is hidden, so this handler only opens the menu.
		/// While control1 is held, control2 is disabled for the frame so its normal game action
		/// does not fire; its press is then read through the disabled-control check.
		/// </summary>
		private void ControllerSupport(object sender, EventArgs e)
		{
			if (!mainMenu.Visible &&
			   Game.IsControlPressed(2, control1))
			{
				Game.DisableControlThisFrame(2, control2);
				if (Game.IsDisabledControlJustPressed(2, control2))
				{
					mainMenu.Visible = true;
				}
			}
		}
		/// <summary>
		/// The configured key both opens and closes the menu. The null check covers a key press
		/// arriving before the menu exists.
		/// </summary>
		private void MainClass_KeyDown(object sender, KeyEventArgs e)
		{
			if (mainMenu != null)
			{
				if (e.KeyCode == openMenuKey)
				{
					mainMenu.Visible = !mainMenu.Visible;
				}
			}
		}
	}
}
