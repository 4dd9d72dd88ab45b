using System.Runtime.InteropServices;
namespace Microsoft.Office.Core
{
	[TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoDocProperties")]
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
