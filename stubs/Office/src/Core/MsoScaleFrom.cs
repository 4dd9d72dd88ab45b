// Stand-in for the Office core MsoScaleFrom enum (moved here from 024's embedded interop copy).
using System.Runtime.InteropServices;
namespace Microsoft.Office.Core
{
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
