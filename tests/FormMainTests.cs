#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

#endregion

// Forms and the current folder are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KSP_Part_Lister.Tests
{
	/// <summary>
	/// The program's jobs, through FormMain, in a temporary current folder that holds settings.txt
	/// and a temporary install.
	/// </summary>
	public class FormMainTests: IDisposable
	{
		/// <summary>
		/// The same name in every test: Mono's file dialog opens in the folder that it last saved
		/// in, and fails when that folder is gone.
		/// </summary>
		private String folder = Path.Combine(Path.GetTempPath(), "PartLister.Tests");
		private String oldFolder = Environment.CurrentDirectory;
		private FormMain form;

		private const String Fields =
			"field\n{\n\theading = Folder\n\twidth = 80\n\tproperty = %partdir%\n}\n" +
			"field\n{\n\theading = Title\n\twidth = 120\n\tproperty = title\n\tproperty2 = name\n}\n" +
			"field\n{\n\theading = Mass\n\twidth = 50\n\tproperty = mass\n}\n";

		public FormMainTests()
		{
			Directory.CreateDirectory(this.folder);
			Environment.CurrentDirectory = this.folder;
		}

		public void Dispose()
		{
			if (this.form != null) this.form.Dispose();
			Environment.CurrentDirectory = this.oldFolder;
			Directory.Delete(this.folder, true);
		}

		/// <summary>
		/// Writes settings.txt with a kspdir item for an install that holds the given part.cfg texts,
		/// one part folder each (none for null), then shows the form and waits until the list is filled.
		/// </summary>
		private ListView ShowParts(params String[] parts)
		{
			String install = Path.Combine(this.folder, "install");
			for (Int32 i = 0; i < parts.Length; i++)
			{
				String partDir = Path.Combine(install, "Parts", "part" + i);
				Directory.CreateDirectory(partDir);
				if (parts[i] != null) File.WriteAllText(Path.Combine(partDir, "part.cfg"), parts[i]);
			}
			File.WriteAllText("settings.txt", "setting\n{\n\tname = kspdir\n\tdirectory = " + install + "\n}\n" + Fields);
			this.form = new FormMain();
			this.form.Show();
			Control progressBar = this.form.Controls["progressBar"];
			Stopwatch watch = Stopwatch.StartNew();
			while (progressBar.Visible && watch.Elapsed.TotalSeconds < 20) Application.DoEvents();
			Assert.False(progressBar.Visible);
			return (ListView)this.form.Controls["listParts"];
		}

		private static List<String> Rows(ListView list)
		{
			return list.Items.Cast<ListViewItem>().Select(item => String.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text))).ToList();
		}

		[Fact]
		public void Start_TakesTheWindowSizeFromSettings()
		{
			File.WriteAllText("settings.txt", "setting\n{\n\tname = window\n\twidth = 700\n\theight = 400\n}\n");
			this.form = new FormMain();
			Assert.Equal(700, this.form.Width);
			Assert.Equal(400, this.form.Height);
		}

		[Fact]
		public void List_FillsOneRowPerPartFolderFromItsPartCfg()
		{
			ListView list = this.ShowParts("name = tank\ntitle = Fuel Tank\nmass = 0.5\n", "name = engine\nmass = 1.25\n", null);
			Assert.Equal(new[] { "Folder", "Title", "Mass" }, list.Columns.Cast<ColumnHeader>().Select(column => column.Text));
			Assert.Equal(new[] { 80, 120, 50 }, list.Columns.Cast<ColumnHeader>().Select(column => column.Width));
			List<String> rows = Rows(list);
			rows.Sort(StringComparer.Ordinal);
			Assert.Equal(new[] { "part0|Fuel Tank|0.5", "part1|engine|1.25", "part2||" }, rows);
		}

		[Fact]
		public void ColumnClick_SortsByValueThenReverses()
		{
			ListView list = this.ShowParts("mass = 10\n", "mass = 2\n", "mass = 1.5\n");
			MethodInfo onColumnClick = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
			onColumnClick.Invoke(list, new Object[] { new ColumnClickEventArgs(2) });
			Assert.Equal(new[] { "part2||1.5", "part1||2", "part0||10" }, Rows(list));
			onColumnClick.Invoke(list, new Object[] { new ColumnClickEventArgs(2) });
			Assert.Equal(new[] { "part0||10", "part1||2", "part2||1.5" }, Rows(list));
		}

		/// <summary>
		/// Clicks the export button and, from a timer, saves in the dialog to a file of the given
		/// type (a zero-based index in the dialog's type list); returns the written lines.
		/// </summary>
		private String[] Export(Int32 type)
		{
			this.ShowParts("name = tank, small\nmass = 0.5\n", "name = engine\nmass = 1.25\n");
			String fileName = Path.Combine(this.folder, "export.csv");
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != this.form && open.Visible);
				if (dialog == null) return;
				timer.Stop();
				List<Control> controls = new List<Control>();
				Collect(dialog, controls);
				ComboBox[] combos = controls.OfType<ComboBox>().ToArray();
				ComboBox typeBox = combos.Single(combo => combo.Items.Count == 5);
				typeBox.SelectedIndex = type;
				ComboBox nameBox = combos.Single(combo => combo != typeBox && combo.DropDownStyle == ComboBoxStyle.DropDown);
				nameBox.Text = fileName;
				controls.OfType<Button>().First(button => button.Text.Replace("&", "") == "Save").PerformClick();
			};
			timer.Start();
			((Button)this.form.Controls["btnExportCSV"]).PerformClick();
			timer.Dispose();
			String[] lines = File.ReadAllLines(fileName);
			Array.Sort(lines, 1, lines.Length - 1, StringComparer.Ordinal);
			return lines;
		}

		private static void Collect(Control parent, List<Control> controls)
		{
			foreach (Control child in parent.Controls)
			{
				controls.Add(child);
				Collect(child, controls);
			}
		}

		[Fact]
		public void Export_WritesHeadingsAndRowsWithTabs()
		{
			Assert.Equal(new[] { "Folder\tTitle\tMass", "part0\ttank, small\t0.5", "part1\tengine\t1.25" }, this.Export(0));
		}

		[Fact]
		public void Export_WritesCommasForTheCommaType()
		{
			Assert.Equal(new[] { "Folder,Title,Mass", "part0,\"tank, small\",0.5", "part1,engine,1.25" }, this.Export(2));
		}
	}
}
