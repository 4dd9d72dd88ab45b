// Stand-in for the Office core MsoDocProperties enum (moved here from 024's embedded interop copy).
using System.Runtime.InteropServices;
namespace Microsoft.Office.Core
{
	public enum MsoDocProperties
	{
		/// <summary>
		/// Later members count up from 1, ending with float at 5.
		/// </summary>
		msoPropertyTypeNumber = 1,
		msoPropertyTypeBoolean,
		msoPropertyTypeDate,
		msoPropertyTypeString,
		msoPropertyTypeFloat
	}
}
