using System;
using weldaVo.IWInterfaces;
using weldaVo.Work.Tools.WPickerData;

namespace weldaVo.Work.Tools
{
    /// <summary>Raised when a picker needs the user to sign in again.</summary>
    public delegate void WAuthRequiredEventHandler(object sender, EventArgs e);

    /// <summary>A picker dialog as its callers use it: show it, then read what was chosen.</summary>
    public interface IFiwFilePicker
    {
        bool? ShowDialog(IntPtr parent);

        IWObjects SelectedWObjects { get; }
    }

    /// <summary>The open picker: the chosen documents come back as their profiles.</summary>
    public interface IFiwFilePickerOpen : IFiwFilePicker
    {
        WObjects SelectedDocuments { get; }

        WAction SelectedAction { get; }
    }

    /// <summary>The save picker: the new document's profile and the chosen location.</summary>
    public interface IFiwFilePickerSave : IFiwFilePicker
    {
        WObject NewDocument { get; }

        WObject SaveLocation { get; }
    }

    /// <summary>The browse picker: the chosen locations.</summary>
    public interface IFiwFilePickerBrowse : IFiwFilePicker
    {
        WObjects SelectedLocations { get; }
    }
}
