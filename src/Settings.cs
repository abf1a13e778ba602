#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

#endregion

namespace KSP_Part_Lister
{
	/// <summary>
	/// Reads blocks of a type line, a "{" line, "key = value" lines and a "}" line; "//" starts a
	/// comment.
	/// </summary>
	class Settings
	{
		public Boolean IsLoaded {get; private set;}
		public String FileName {get; private set;}
		public List<SettingsItem> Items {get; private set;}
		
		/// <summary>
		/// Returns a new Settings object from a given name.
		/// </summary>
		/// <param name="fileName">The file name for loading the Settings.</param>
		public Settings(String fileName)
		{
			this.FileName = fileName;
			// With no file, Items is empty and IsLoaded is false; Save creates the file.
			this.IsLoaded = Load();
		}

		/// <summary>
		/// Gets a SettingsItem from it's type, property name and matching property value.
		/// </summary>
		/// <param name="type">The SettingsItems type.</param>
		/// <param name="propertyName">The name of the property e.g. name = example</param>
		/// <param name="propertyValue">The value it must be e.g. example</param>
		/// <returns>Matching SettingsItem or null.</returns>
		public SettingsItem GetItem(String type, String propertyName, String propertyValue)
		{
			foreach(SettingsItem item in this.Items)
			{
				if ((item.Type == type) & (item.GetProperty(propertyName) == propertyValue)) return item;
			}
			return null;
		}
		
		/// <summary>
		/// Gets a SettingsItem from it's type and name.
		/// </summary>
		/// <param name="type">The SettingsItems type.</param>
		/// <param name="name">The SettingsItems name.</param>
		/// <returns>Matching SettingsItem or null.</returns>
		public SettingsItem GetItem(String type, String name)
		{
			foreach(SettingsItem item in this.Items)
			{
				// Returns the first match in file order.
				if ((item.Type == type) & (item.Name == name)) return item;
			}
			return null;
		}

		/// <summary>
		/// Gets a SettingsItem from it's name.
		/// </summary>
		/// <param name="name">The SettingsItems name.</param>
		/// <returns>Matching SettingsItem or null.</returns>
		public SettingsItem GetItem(String name)
		{
			foreach(SettingsItem item in this.Items)
			{
				if (item.Name == name) return item;
			}
			return null;
		}

		/// <summary>
		/// Add a new item to the settings.
		/// </summary>
		/// <param name="item">The SettingsItem to add.</param>
		public void AddItem(SettingsItem item)
		{
			this.Items.Add(item);
		}

		/// <summary>
		/// Saves the current settings to the specified file.
		/// </summary>
		public void Save()
		{
			StreamWriter fileStream = new StreamWriter(this.FileName);
			Int32 count = 0;
			foreach (SettingsItem item in this.Items)
			{
				item.SaveToStream(fileStream);
				count++;
				// WriteLine("\r\n") gives a blank line between blocks; the file ends right after
				// the last "}".
				if (count < this.Items.Count()) fileStream.WriteLine("\r\n");
			}
			fileStream.Close();
		}

		/// <summary>
		/// Loads the settings from the specified file.
		/// </summary>
		/// <returns>Returns true if settings load successfully.</returns>
		public Boolean Load()
		{
			// Items is reset before the existence check, so it is never null after construction.
			this.Items = new List<SettingsItem>();
			if (!File.Exists(this.FileName)) return false;
			StreamReader fileStream = new StreamReader(this.FileName);
			while (!fileStream.EndOfStream)
			{
				SettingsItem item = GetNextItem(fileStream);
				if (item != null) this.Items.Add(item);
			}
			fileStream.Close();
			return true;
		}

		private SettingsItem GetNextItem(StreamReader stream)
		{
			String line = "";
			while (!stream.EndOfStream)
			{
				line = RemoveComments(stream.ReadLine());
				if (line != "") break;
			}
			// A type line that is the last line of the file yields no item.
			if (stream.EndOfStream) return null;
			SettingsItem item = new SettingsItem(line);
			// Lines before the "{" are read and ignored.
			while (RemoveComments(stream.ReadLine()) != "{" & !stream.EndOfStream) {} //go to first bracket
			while (line != "}" & !stream.EndOfStream)
			{
				line = RemoveComments(stream.ReadLine());
				// A block ends only at a line that is exactly "}" after comments are stripped and
				// the line is trimmed.
				if ((line != "") & (line != "}")) item.SetPropertyLine(line);
			}
			return item;
		}

		private String RemoveComments(String line)
		{
			// Cuts at the first "//" even inside a value, e.g. "a = b // c" becomes "a = b".
			String result = line.Split(new String[] {"//"}, StringSplitOptions.None)[0];
			return result.Trim();
		}
	}

	/// <summary>
	/// Stores a settings item in expandable properties. This is unlike the rigid Application Settings structure.
	/// </summary>
	public class SettingsItem
	{
		public String Type {get; private set;}
		public String Name {get {return this.GetProperty("name");}}
		public Dictionary<String, String> Properties {get; private set;}

		public SettingsItem(String type)
		{
			this.Properties = new Dictionary<String, String>();
			this.Type = type;
		}

		public String GetProperty(String name)
		{
			String result;
			if (this.Properties.TryGetValue(name, out result)) return result; else return null;
		}

		public String GetPropertyLine(String name)
		{
			String result;
			if (this.Properties.TryGetValue(name, out result)) return name + " = " + result; else return null;
		}

		public void SetProperty(String name, String value)
		{
			// Remove first, because Add throws on an existing key.
			this.Properties.Remove(name);
			this.Properties.Add(name, value);
		}

		public void SetPropertyLine(String line)
		{
			// Add throws when a block repeats a key; a line without '=' throws on [1].
			this.Properties.Add(line.Split("=".ToCharArray())[0].Trim(), line.Split("=".ToCharArray())[1].Trim());
		}

		public Boolean RemoveProperty(String name)
		{
			return this.Properties.Remove(name);
		}

		public void SaveToStream(StreamWriter stream)
		{
			// Writes the same layout that GetNextItem reads back.
			stream.WriteLine(this.Type);
			stream.WriteLine("{");
			String value;
			foreach (String name in this.Properties.Keys)
			{
				this.Properties.TryGetValue(name, out value);
				stream.WriteLine("\t" + name + " = " + value);
			}
			stream.Write("}");
		}
	}
}
