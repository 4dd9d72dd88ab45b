// Stand-in for the Office core MsoTriState enum (moved here from 024's embedded interop copy).
using System.Runtime.InteropServices;
namespace Microsoft.Office.Core
{
	public enum MsoTriState
	{
		/// <summary>
		/// True is -1, as in COM VARIANT_BOOL, and msoCTrue is 1.
		/// </summary>
		msoTrue = -1,
		msoFalse = 0,
		msoCTrue = 1,
		msoTriStateToggle = -3,
		msoTriStateMixed = -2
	}
}
