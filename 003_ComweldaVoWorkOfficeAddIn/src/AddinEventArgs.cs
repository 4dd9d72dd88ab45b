using System;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Names an Office document the add-in changed: its object in the host, when it is open, and
    /// its full name.
    /// </summary>
    public class OfficeDocumentCallbackEventArgs : EventArgs
    {
        public OfficeDocumentCallbackEventArgs(object officeFile, string fileFullName)
        {
            OfficeFile = officeFile;
            FileFullName = fileFullName;
        }

        public object OfficeFile { get; }

        public string FileFullName { get; }
    }

    /// <summary>
    /// Names a command the ribbon is asked to run after the add-in's own work.
    /// </summary>
    public class CommandIDArgs : EventArgs
    {
        public CommandIDArgs(string commandID)
        {
            CommandID = commandID;
        }

        public string CommandID { get; }
    }

    /// <summary>Asks a host's ribbon to read its controls, its backstage view or both again.</summary>
    public class OfficeUIEventArgs : EventArgs
    {
        public OfficeUIEventArgs(EnumUIUpdateType updateUIType)
        {
            UpdateUIType = updateUIType;
        }

        public EnumUIUpdateType UpdateUIType { get; }
    }

    /// <summary>Raised when the ribbon's controls should be read again.</summary>
    public delegate void OnUpdateCommandUIHandler(object sender, EventArgs e);

    /// <summary>Raised when the add-in changed a document (saved, re-profiled, closed).</summary>
    public delegate void OnOfficeFileUpdatedHandler(object sender, OfficeDocumentCallbackEventArgs e);

    /// <summary>Raised when the add-in asks the ribbon to run a command.</summary>
    public delegate void OnCommandFiredHandler(object sender, CommandIDArgs e);
}
