using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Save as a new version of the active file's document (ribbon and backstage "save as version").</summary>
    public class WAddinSaveAsNewVersion : WAddinSaveFileMgr
    {
        protected override IWEnumSaveDisposition DefaultDisposition => IWEnumSaveDisposition.iwSaveAsNewVersion;
    }
}
