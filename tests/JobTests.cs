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
	/// Runs each job of the mod as the script host joins it: a fresh player, no settings file and no
	/// log, then MainClass created in a working folder that has a scripts folder.
	/// </summary>
	public class JobTests : IDisposable
	{
		const string INI_PATH = "scripts/TheCharacterClothesMod.ini";
		const string LOG_PATH = "scripts/TheCharacterClothesMod.log";

		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		MainClass script;

		public JobTests()
		{
			Directory.CreateDirectory("scripts");
			File.Delete(INI_PATH);
			File.Delete(LOG_PATH);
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
			return new FileIniDataParser().ReadFile(INI_PATH)[name].ToDictionary(key => key.KeyName, key => key.Value);
		}

		[Fact]
		public void StartWritesDefaultSettingsAndLogsVersion()
		{
			script = new MainClass();

			Assert.Equal(new Dictionary<string, string> { { "OPEN_MENU_KEY", "O" } }, Section("KEYS"));
			Assert.Equal(new Dictionary<string, string> { { "MOD_ACTIVATE", "False" }, { "KEEP_PERSISTENT", "False" }, { "ON_STARTUP", "False" }, { "USE_DUFFLE_BAG", "False" }, { "DUFFLE_BAG_TYPE", "0" } }, Section("GENERAL"));
			Assert.Equal(new Dictionary<string, string> { { "CONTROL_1", "ScriptPadLeft" }, { "CONTROL_2", "ScriptLB" } }, Section("CONTROLLER_SETTINGS"));
			Assert.Contains("You are running version 0.9", File.ReadAllText(LOG_PATH));
		}
	}
}
