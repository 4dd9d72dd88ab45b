using System;
using System.Windows.Forms;

namespace imInstallerInterface
{
	/// <summary>
	/// Message box of the installer tools; settable like the jalvoTra wrappers.
	/// </summary>
	public static class WMessageBoxEx
	{
		public static Func<string, string, MessageBoxButtons, MessageBoxIcon, DialogResult> Show { get; set; } = (text, caption, buttons, icon) => MessageBox.Show(text, caption, buttons, icon);
	}
}
