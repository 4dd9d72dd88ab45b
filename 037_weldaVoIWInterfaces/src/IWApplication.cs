using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>An outside application that opens server documents.</summary>
    public interface IWApplication
    {
        event EventHandler Open;
        int OpenDocument(string fileName, IWEnumAttemptFileOperation fileType, ref bool Cancel);
        bool RemoveFromFileMRU(string fileName);
    }
}
