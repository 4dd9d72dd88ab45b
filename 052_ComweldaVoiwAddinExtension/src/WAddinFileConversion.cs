using System;
using System.IO;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Upgrade of a document in an old format ("weldaVo.FileConversion", Office's Upgrade*):
    /// available for a server document whose file has an old binary format (.doc, .xls, .ppt);
    /// the host converts it, and the next save stores the new format as a new version.
    /// </summary>
    public class WAddinFileConversion : WAddinFileCommand
    {
        public override bool Enabled =>
            ActiveDocument != null && Array.IndexOf(new[] { ".doc", ".xls", ".ppt" }, Path.GetExtension(ActiveFile.FullName ?? string.Empty).ToLowerInvariant()) >= 0;

        protected override int ExecuteCommand()
        {
            CommandExecuteStatus = IWCommandExecuteStatus.Failed;
            return 0;
        }
    }
}
