using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The attributes and values of a document (profile) search.</summary>
    public class WProfileSearchParameters : IWProfileSearchParameters
    {
    }
}
