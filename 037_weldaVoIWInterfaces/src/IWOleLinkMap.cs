namespace weldaVo.IWInterfaces
{
    /// <summary>The map of OLE links a document keeps in its properties.</summary>
    public interface IWOleLinkMap
    {
        bool Saved { set; }
        string ToJsonString();
    }
}
