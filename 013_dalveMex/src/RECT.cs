using System.Runtime.InteropServices;

namespace dalveMex
{
    /// <summary>A window rectangle in screen coordinates, laid out as the native structure.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
