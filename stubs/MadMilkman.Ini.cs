// A replacement of the MadMilkman.Ini library with the members the mod calls. Reading and writing
// are handed on to the served package ini-parser-netstandard. Section and key names compare without
// regard to case.
using System.Collections;
using System.Collections.Generic;
using IniParser;
using IniParser.Model;

namespace MadMilkman.Ini
{
	public class IniFile
	{
		private IniData data;

		/// <summary>
		/// Set by Load.
		/// </summary>
		public IniSectionCollection Sections { get; private set; }

		public void Load(string filePath)
		{
			data = Parser().ReadFile(filePath);
			Sections = new IniSectionCollection(data.Sections);
		}

		public void Save(string filePath)
		{
			Parser().WriteFile(filePath, data, null);
		}

		/// <summary>
		/// Writes "KEY=value", and reads names without regard to case.
		/// </summary>
		private static FileIniDataParser Parser()
		{
			FileIniDataParser parser = new FileIniDataParser();
			parser.Parser.Configuration.CaseInsensitive = true;
			parser.Parser.Configuration.AssigmentSpacer = "";
			return parser;
		}
	}

	public class IniSectionCollection : IEnumerable<IniSection>
	{
		private SectionDataCollection sections;

		internal IniSectionCollection(SectionDataCollection sections)
		{
			this.sections = sections;
		}

		public int Count
		{
			get { return sections.Count; }
		}

		/// <summary>
		/// Null when there is no section of that name.
		/// </summary>
		public IniSection this[string name]
		{
			get { return Contains(name) ? new IniSection(sections.GetSectionData(name)) : null; }
		}

		public bool Contains(string name)
		{
			return sections.ContainsSection(name);
		}

		public IniSection Add(string name)
		{
			sections.AddSection(name);
			return this[name];
		}

		public IEnumerator<IniSection> GetEnumerator()
		{
			foreach (SectionData section in sections)
			{
				yield return new IniSection(section);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class IniSection
	{
		public IniKeyCollection Keys { get; private set; }

		internal IniSection(SectionData section)
		{
			Keys = new IniKeyCollection(section.Keys);
		}
	}

	public class IniKeyCollection
	{
		private KeyDataCollection keys;

		internal IniKeyCollection(KeyDataCollection keys)
		{
			this.keys = keys;
		}

		/// <summary>
		/// Null when there is no key of that name.
		/// </summary>
		public IniKey this[string name]
		{
			get { return Contains(name) ? new IniKey(keys.GetKeyData(name)) : null; }
		}

		public bool Contains(string name)
		{
			return keys.ContainsKey(name);
		}

		public IniKey Add(string name, string value)
		{
			keys.AddKey(name, value);
			return this[name];
		}
	}

	public class IniKey
	{
		private KeyData key;

		internal IniKey(KeyData key)
		{
			this.key = key;
		}

		public string Value
		{
			get { return key.Value; }
			set { key.Value = value; }
		}
	}
}
