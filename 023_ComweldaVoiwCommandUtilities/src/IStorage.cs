using System;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>A structured-storage (compound) file, with the stream calls the link manager makes.</summary>
    internal interface IStorage
    {
        void CreateStream(string name, uint mode, uint reserved1, uint reserved2, out ComTypes.IStream stream);

        void OpenStream(string name, IntPtr reserved1, uint mode, uint reserved2, out ComTypes.IStream stream);

        void Commit(uint commitFlags);
    }
}
