#region Using

using System;
using System.Windows.Forms;

#endregion

namespace KSP_Part_Lister
{
	/// <summary>
	/// Starts the program with its main window.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The program's entry point.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new FormMain());
		}
	}
}
