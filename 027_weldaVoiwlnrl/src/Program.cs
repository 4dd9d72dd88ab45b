using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using weldaVo.Work.Link;
namespace weldaVo.iwlnrl
{
	[ExcludeFromCodeCoverage]
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Both calls must precede creating any window. SetCompatibleTextRenderingDefault
			// throws once a window exists.
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			ResourceInitializer.InitializeLocale();
			WProgram.Execute(args);
		}
	}
}
