/*
 * Tests for the Settings file rules, run against a temporary file: a fixed text is written,
 * Settings loads it, and each test checks parsed blocks, lookups, a save and reload round trip, or
 * a missing file. Dispose removes the file after each test.
 */
#region Using

using System;
using System.IO;
using Xunit;

#endregion

namespace KSP_Part_Lister.Tests
{
	/// <summary>
	/// The rules of the settings file that the window size, the columns and the saved folder rest on.
	/// </summary>
	public class SettingsTests: IDisposable
	{
		private String fileName = Path.GetTempFileName();

		/// <summary>
		/// Holds two blocks, with comments on their own line and after a value, plus a blank line
		/// inside a block; loading must keep only window, 700 and 400, and the field's three
		/// properties.
		/// </summary>
		private const String Contents = "// The settings\n" +
			"setting\n{\n\tname = window // the main window\n\twidth = 700\n\n\theight = 400\n}\n\n" +
			"// A column\nfield\n{\n\tname = mass\n\theading = Mass\n\tproperty = mass\n}\n";

		public void Dispose()
		{
			File.Delete(this.fileName);
		}

		private Settings Load()
		{
			File.WriteAllText(this.fileName, Contents);
			return new Settings(this.fileName);
		}

		[Fact]
		public void Load_ReadsEachBlockWithoutCommentsAndBlankLines()
		{
			Settings settings = this.Load();
			Assert.True(settings.IsLoaded);
			Assert.Equal(2, settings.Items.Count);
			Assert.Equal("setting", settings.Items[0].Type);
			Assert.Equal("window", settings.Items[0].Name);
			Assert.Equal("700", settings.Items[0].GetProperty("width"));
			Assert.Equal("400", settings.Items[0].GetProperty("height"));
			Assert.Equal("field", settings.Items[1].Type);
			Assert.Equal(3, settings.Items[1].Properties.Count);
		}

		[Fact]
		public void GetItem_FindsByEachFormOrGivesNull()
		{
			Settings settings = this.Load();
			Assert.Same(settings.Items[1], settings.GetItem("mass"));
			Assert.Same(settings.Items[0], settings.GetItem("setting", "window"));
			Assert.Same(settings.Items[1], settings.GetItem("field", "heading", "Mass"));
			// No block is named kspdir, so the one-argument lookup gives null.
			Assert.Null(settings.GetItem("kspdir"));
			// The window block is a setting, so asking for a field named window gives null.
			Assert.Null(settings.GetItem("field", "window"));
			Assert.Null(settings.GetItem("setting", "heading", "Mass"));
		}

		[Fact]
		public void Save_ThenLoad_GivesTheSameItems()
		{
			Settings settings = this.Load();
			SettingsItem kspdir = new SettingsItem("setting");
			kspdir.SetProperty("name", "kspdir");
			// The trailing backslash checks that a path value survives saving and reloading
			// unchanged.
			kspdir.SetProperty("directory", @"C:\Game\");
			settings.AddItem(kspdir);
			settings.Save();
			Settings loaded = new Settings(this.fileName);
			Assert.Equal(settings.Items.Count, loaded.Items.Count);
			for (Int32 i = 0; i < settings.Items.Count; i++)
			{
				Assert.Equal(settings.Items[i].Type, loaded.Items[i].Type);
				Assert.Equal(settings.Items[i].Properties, loaded.Items[i].Properties);
			}
		}

		[Fact]
		public void MissingFile_LoadsNoItems()
		{
			// Deleting the file first makes the constructor meet a missing file.
			File.Delete(this.fileName);
			Settings settings = new Settings(this.fileName);
			Assert.False(settings.IsLoaded);
			Assert.Empty(settings.Items);
		}
	}
}
