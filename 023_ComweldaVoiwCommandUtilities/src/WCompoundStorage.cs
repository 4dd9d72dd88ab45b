using System;
using System.IO;
using OpenMcdf;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// A compound file read into memory with OpenMcdf. The file is opened with the access and
    /// sharing its mode asks for, so a file in use elsewhere fails to open exclusively; Commit
    /// writes the changed storage back to the file.
    /// </summary>
    internal sealed class WCompoundStorage : IStorage
    {
        private readonly string _filePath;
        private readonly MemoryStream _content = new MemoryStream();
        private readonly RootStorage _root;

        internal WCompoundStorage(string filePath, NativeMethods.STGM mode)
        {
            _filePath = filePath;
            FileAccess access = (mode & NativeMethods.STGM.READWRITE) != 0 ? FileAccess.ReadWrite : FileAccess.Read;
            FileShare share = (mode & NativeMethods.STGM.SHARE_DENY_NONE) != 0 ? FileShare.ReadWrite : FileShare.None;
            using (var file = new FileStream(filePath, FileMode.Open, access, share))
            {
                file.CopyTo(_content);
            }
            _content.Position = 0;
            _root = RootStorage.Open(_content, StorageModeFlags.LeaveOpen);
        }

        public void CreateStream(string name, uint mode, uint reserved1, uint reserved2, out ComTypes.IStream stream)
        {
            stream = new WCompoundStream(_root.CreateStream(name));
        }

        /// <summary>Throws when the file has no stream of that name.</summary>
        public void OpenStream(string name, IntPtr reserved1, uint mode, uint reserved2, out ComTypes.IStream stream)
        {
            stream = new WCompoundStream(_root.OpenStream(name));
        }

        public void Commit(uint commitFlags)
        {
            _root.Flush(false);
            File.WriteAllBytes(_filePath, _content.ToArray());
        }
    }
}
