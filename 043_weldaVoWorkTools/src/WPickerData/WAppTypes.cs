using weldaVo.IWInterfaces;

namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>The file types (application aliases) a server knows, which the save picker offers.</summary>
    public class WAppTypes : IWAppTypes
    {
        public WAppTypes(IWAppType[] types)
        {
            data = types ?? new IWAppType[0];
        }

        public IWAppType[] data;
    }
}
