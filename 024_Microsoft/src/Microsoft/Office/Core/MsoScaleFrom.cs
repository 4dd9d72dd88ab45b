using System.Runtime.InteropServices;
namespace Microsoft.Office.Core
{
	[TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoScaleFrom")]
	public enum MsoScaleFrom
	{
		/// <summary>
		/// The members take implicit values from 0 to 2.
		/// </summary>
		msoScaleFromTopLeft,
		msoScaleFromMiddle,
		msoScaleFromBottomRight
	}
}
