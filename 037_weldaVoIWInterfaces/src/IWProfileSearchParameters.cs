namespace weldaVo.IWInterfaces
{
    /// <summary>The attributes and values of a document search.</summary>
    public interface IWProfileSearchParameters
    {
    }
}
