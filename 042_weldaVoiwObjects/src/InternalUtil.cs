using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Helpers of the mail filing components.</summary>
    public class InternalUtil
    {
        /// <summary>The object an id names, with the library the id starts with.</summary>
        public IWObject GetPartialObjectInfoFromID(string id) => WIDManager.GetPartialObjectInfoFromID(id);
    }
}
