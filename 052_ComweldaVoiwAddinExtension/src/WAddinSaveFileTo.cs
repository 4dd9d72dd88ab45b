using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Backstage "save to" ("weldaVo.SaveFileTo"): the file is saved as a new document, in the folder the caller or the save picker gives.</summary>
    public class WAddinSaveFileTo : WAddinSaveFileMgr
    {
        protected override IWEnumSaveDisposition DefaultDisposition => IWEnumSaveDisposition.WS_SaveDisposition_NewDoc;
    }
}
