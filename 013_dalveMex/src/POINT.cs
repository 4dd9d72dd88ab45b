/*
 * Sequential two-int layout matching the Win32 POINT structure for interop.
 */
using System.Runtime.InteropServices;

namespace dalveMex
{
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct POINT
	{
		public int x;
		public int y;
	}
}
