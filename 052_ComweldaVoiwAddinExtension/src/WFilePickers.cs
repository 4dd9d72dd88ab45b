using System;
using weldaVo.iwFilePicker;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Work.Tools;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Makes the file picker dialogs (001) the commands show: open and save (new profile), on a
    /// server. Settable, so that another picker can stand in for them.
    /// </summary>
    public static class WFilePickers
    {
        public static Func<IWWeldaVoServer, IFiwFilePickerOpen> CreateOpen { get; set; } =
            server => FilePickerOpenPresenter.CreateInstance(FilePickerWindow.CreateInstance(), server, WServerMgr.Instance.AllServers, IWEnumFormType.FormType_Open);

        public static Func<IWWeldaVoServer, IFiwFilePickerSave> CreateSave { get; set; } =
            server => FilePickerSavePresenter.CreateInstance(FilePickerWindow.CreateInstance(), server, WServerMgr.Instance.AllServers, IWEnumFormType.FormType_Save);
    }
}
