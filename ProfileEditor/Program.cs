/*
 * Starts the editor on a single-threaded apartment thread, with visual styles on, running MainForm
 * with the command-line arguments.
 */
using System;
using System.Windows.Forms;
using ProfileEditor;
using BraveRia;
using BraveRia.Schema.SD;

namespace ProfileEditor
{
	static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
				
			Application.Run(new MainForm(args));
		}
	}
}
