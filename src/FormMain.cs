/*
 * Lists the parts of a game installation in a sortable table and exports that table to a text
 * file. Once the window is shown, it looks for a folder that contains "Parts". It tries the
 * executable's folder, then the saved "kspdir" setting, then asks the user. A background thread
 * then reads each part folder's part.cfg and builds one row per folder. The columns come from the
 * "field" items in settings.txt, in file order. Each field names the config key for its column, a
 * fallback key and the column's heading and width. Every access to a control from that thread goes
 * through Invoke.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Linq;

#endregion

namespace KSP_Part_Lister
{
	public class FormMain: Form
	{
		private IContainer components;
		private ListView listParts;
		private ProgressBar progressBar;
		private Button btnExportCSV;
		private Label label1;
		private Label label2;
		
		/// <summary>
		/// Loaded once when the form is built. The same object is read for the window size, the
		/// directory and the columns, and is written back when a new directory is picked.
		/// </summary>
		Settings settings = new Settings("settings.txt");
		String kspDirectory = "";
		
		List<String> fields = new List<String>();
		/// <summary>
		/// -1 matches no column, so the first click on any column sorts ascending.
		/// </summary>
		int sortColumn = -1;
		bool sortAscending = true;
		public FormMain()
		{
			InitializeComponent();
			SettingsItem windowSettings = settings.GetItem("window");
			if (windowSettings != null)
			{
				// Convert.ToInt32 turns a missing (null) property into 0, which keeps the designer
				// size.
				Int32 width = System.Convert.ToInt32(windowSettings.GetProperty("width"));
				if (width > 0) this.Width = width;
				Int32 height = System.Convert.ToInt32(windowSettings.GetProperty("height"));
				if (height > 0) this.Height = height;
			}
			// The bar is stretched over the whole client area and brought to the front, so it
			// hides the list until loading ends and it is hidden.
			progressBar.Location = Point.Empty;
			progressBar.Size = DisplayRectangle.Size;
			progressBar.BringToFront();
		}

		/// <summary>
		/// Runs when the window is first shown: under Mono, loading that starts during Load can reach
		/// the list while the window is still being mapped, and the list's rows are never drawn.
		/// </summary>
		private void FormMain_Shown(object sender, EventArgs e)
		{
			//Use the application's directory if it holds Parts, else kspdir, else ask for a folder
			kspDirectory = Directory.GetParent(Application.ExecutablePath).FullName;
			// The trailing separator lets "Parts" and the chosen folders be joined by plain
			// concatenation.
			if (!kspDirectory.EndsWith(@"\")) kspDirectory+=@"\";
			if (Directory.Exists(kspDirectory+"Parts")) 
			{
				kspDirectory = Directory.GetParent(Application.ExecutablePath).FullName;
				if (!kspDirectory.EndsWith(@"\")) kspDirectory+=@"\";
			}
			else
			{
			try
			{
				// With no "kspdir" item, GetItem returns null and the exception is swallowed, so
				// the executable's folder stays in use.
				kspDirectory = settings.GetItem("kspdir").GetProperty("directory");
				if (!kspDirectory.EndsWith(@"\")) kspDirectory+=@"\";
			}
			catch {}
		
			}
			String[] partsDir = null;
			try
			{
				// A missing Parts folder throws here, which starts the folder prompt below.
				partsDir = Directory.GetDirectories(kspDirectory+"Parts");
			}
			catch
			{
				DialogResult result = DialogResult.OK;
				// Repeats until a chosen folder has a Parts subfolder (break) or the dialog is
				// cancelled.
				while (result == DialogResult.OK)
				{
					FolderBrowserDialog folderSelect = new FolderBrowserDialog();
					folderSelect.Description = "KSP Root Directory";
					result = folderSelect.ShowDialog(this);
					if (result == DialogResult.OK)
					{
						kspDirectory = folderSelect.SelectedPath;
						if (!kspDirectory.EndsWith(@"\")) kspDirectory+=@"\";
						try
						{
							partsDir = Directory.GetDirectories(kspDirectory+"Parts");
							break;
						}
						catch
						{
							
						}
					}
				}
				if (result != DialogResult.OK)
				{
					Application.Exit();
					return;
				}
				// Only a folder picked in the dialog is saved. The item is created with type
				// "setting" the first time.
				SettingsItem kspdir = settings.GetItem("kspdir");
						if (kspdir == null)
						{
							kspdir = new SettingsItem("setting");
							kspdir.SetProperty("name","kspdir");
							settings.AddItem(kspdir);
						}
				kspdir.SetProperty("directory",kspDirectory);
				settings.Save();
			}
			// One step per part folder, with the bar's Step set to 1.
			progressBar.Maximum = partsDir.Length;
			// If the form has closed, Invoke throws. Each catch then breaks out of its loop, so
			// the thread stops adding to the list.
			new Thread(delegate() 
			           	{
			           		foreach (SettingsItem item in settings.Items)
			           		{
			           			if (item.Type == "field")
			           			{
									// Columns follow the order of the "field" items. Rows walk the
									// same items in the same order, so cells line up with
									// headings.
									try{Invoke( (MethodInvoker)delegate	{ listParts.Columns.Add(item.GetProperty("heading"), System.Convert.ToInt32(item.GetProperty("width"))); } );}catch {break;}
			           			}
			           		}
			           		foreach (String partDir in partsDir)
							{
								try{Invoke( (MethodInvoker)delegate { try{progressBar.PerformStep();}catch {} } );}catch {break;}
			           			ListViewItem part = new ListViewItem();
			           			Boolean firstCol = true;
			           			foreach (SettingsItem item in settings.Items)
					           	{
					           		if (item.Type == "field")
					           		{
					           			String file = partDir+@"\part.cfg";
					           			String property = item.GetProperty("property");
					           			String value = "";
					           			if (property == "%partdir%")
					           			{
					           				// The last path segment, which is the part's folder
					           				// name; Mono's paths use '/' where Windows' use '\'.
					           				value = partDir.Split(@"\/".ToCharArray())[partDir.Split(@"\/".ToCharArray()).Count()-1];
					           			}
					           			else
					           			{
					           				value = GetInfo(file, property);
					           				// The fallback key is tried only when the first key is
					           				// absent. A field with no property2 gets null from
					           				// GetProperty, which is not "", so the file is read a
					           				// second time and null is returned.
					           				if (value == null & item.GetProperty("property2") != "") value = GetInfo(file, item.GetProperty("property2"));
					           			}
					           			// Invoke waits for the UI thread, so firstCol has already
					           			// changed before the next field runs. The first field
					           			// becomes the row text and each later field becomes a
					           			// subitem.
					           			try{Invoke( (MethodInvoker)delegate 
					     					{
					           					if (firstCol)
					           					{
													part.Text = value;
													firstCol = false;	
					           					}
					           					else
					           					{
					           						part.SubItems.Add(value);
					           					}
					     					} );}catch {break;}
					           		}
					           	}
								// The row is added only after all its cells are filled.
								try{Invoke( (MethodInvoker)delegate 
					     					{
													listParts.Items.Add(part);
					     					} );}catch {break;}
							}
							try{Invoke( (MethodInvoker)delegate 
					     					{
													progressBar.Hide();
					     					} );}catch {Application.ExitThread();}
			           	}).Start();
		}

		/// <summary>
		/// Returns the trimmed text after the first '=' on the first line whose key matches, or
		/// null, also when the file is missing. For example, "mass = 1.25" with key "mass" gives
		/// "1.25". Text after a second '=' is dropped.
		/// </summary>
		String GetInfo(String file, String key)
		{
			String val = null;
			if (!File.Exists(file)) return val;
			StreamReader stream = new StreamReader(file);
			try
			{
				// Ends by break or exception. At end of file ReadLine returns null, and the Split
				// call throws, which the empty catch absorbs.
				while (true)
				{
					String line = stream.ReadLine();
					String[] split = line.Split("=".ToCharArray());
					if (split[0].Trim() == key)
					{
						val = split[1].Trim();
						break;
					}
				}
			}
			catch {} //end of file
			stream.Close();
			return val;
		}
		
		void btnExportCSV_Click(object sender, EventArgs e)
		{
			SaveFileDialog save = new SaveFileDialog();
			save.Filter = 	"Tab Seperated (*.csv)|*.csv|" +
							"Tab Seperated (*.txt)|*.txt|" +
			                "Comma Seperated (*.csv)|*.csv|" +
			                "Comma Seperated (*.txt)|*.txt|" +
			                "All Files (*.*)|*.*";
			save.AddExtension = true;
			save.ShowDialog(this);
			// On cancel, FileName is empty, the StreamWriter constructor throws, and nothing is
			// written or shown.
			String fileName = save.FileName;
			StreamWriter fileStream = null;
			try
			{
				fileStream = new StreamWriter(fileName);
				
				String split = "\t";
				// FilterIndex counts from 1. Entries 3 and 4 use commas; the rest, including All
				// Files, use tabs.
				if (save.FilterIndex == 3 || save.FilterIndex == 4) split = ",";
				String line = "";
				for (Int32 i = 0; i < listParts.Columns.Count; i++)
				{
					line += this.ExportCell(listParts.Columns[i].Text, split);
					if (i < listParts.Columns.Count-1) line += split;
				}
				fileStream.WriteLine(line);
				
				foreach (ListViewItem part in listParts.Items)
				{
					line = "";
					// SubItems[0] is the row's own text, so the row is written from its first
					// column on.
					for (Int32 i = 0; i < part.SubItems.Count; i++)
					{
						line += this.ExportCell(part.SubItems[i].Text, split);
						if (i < part.SubItems.Count-1) line += split;
					}
					fileStream.WriteLine(line);
				}
				
				fileStream.Close();
			}
			catch (Exception ex)
			{
				if (fileStream != null) try{fileStream.Dispose();}catch {}
				if (fileName != "") MessageBox.Show(this, ex.Message, "Export failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		
		/// <summary>
		/// Puts a cell that holds the separator in double quotes, doubling the quotes inside, so
		/// that it stays one column.
		/// </summary>
		String ExportCell(String text, String split)
		{
			// With split ",", the text a,"b",c becomes "a,""b"",c". Text without the separator is
			// written unchanged, even if it holds quotes.
			if (text == null || !text.Contains(split)) return text;
			return "\"" + text.Replace("\"", "\"\"") + "\"";
		}
		
		void listParts_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Clicking the sorted column again flips the direction. Clicking a different column
			// keeps the current direction.
			if (sortColumn == e.Column) sortAscending = !sortAscending;
			listParts.ListViewItemSorter = new ListViewItemComparer(e.Column, sortAscending);
			listParts.Sort();
			sortColumn = e.Column;
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(Boolean disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.listParts = new System.Windows.Forms.ListView();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.btnExportCSV = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// listParts
			// 
			this.listParts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			            | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.listParts.FullRowSelect = true;
			this.listParts.GridLines = true;
			this.listParts.Location = new System.Drawing.Point(12, 12);
			this.listParts.MultiSelect = false;
			this.listParts.Name = "listParts";
			this.listParts.Size = new System.Drawing.Size(802, 441);
			this.listParts.TabIndex = 0;
			this.listParts.UseCompatibleStateImageBehavior = false;
			this.listParts.View = System.Windows.Forms.View.Details;
			this.listParts.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listParts_ColumnClick);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 12);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(224, 26);
			this.progressBar.Step = 1;
			this.progressBar.TabIndex = 1;
			// 
			// btnExportCSV
			// 
			this.btnExportCSV.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnExportCSV.Location = new System.Drawing.Point(680, 459);
			this.btnExportCSV.Name = "btnExportCSV";
			this.btnExportCSV.Size = new System.Drawing.Size(134, 27);
			this.btnExportCSV.TabIndex = 2;
			this.btnExportCSV.Text = "Export to CSV";
			this.btnExportCSV.UseVisualStyleBackColor = true;
			this.btnExportCSV.Click += new System.EventHandler(this.btnExportCSV_Click);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 459);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Version 1.0";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 476);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(111, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Created by SYNETRO";
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(826, 498);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.btnExportCSV);
			this.Controls.Add(this.listParts);
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "KSP Part Lister";
			this.Shown += new System.EventHandler(this.FormMain_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
