using System;
using System.IO;

using GTA;

namespace TheCharacterClothesMod
{
	/// <summary>
	/// Appends one line a call to the log beside the settings file: the time, whether it is an error,
	/// the calling script's type when one is given, the message and the exception when one is given.
	/// </summary>
	static class LogWriter
	{
		const string LOG_PATH = ".\\scripts\\TheCharacterClothesMod.log";

		public static void WriteToLog(string message, bool isError, Script script, Exception ex)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (isError ? " [ERROR] " : " [INFO] ");

			if (script != null)
			{
				line += script.GetType().Name + ": ";
			}
			line += message;
			if (ex != null)
			{
				line += " | " + ex.ToString().Replace(Environment.NewLine, " ");
			}

			File.AppendAllText(LOG_PATH, line + Environment.NewLine);
		}
	}
}
