namespace weldaVo.IWInterfaces
{
    /// <summary>Captions of profile attributes and picker nodes, as the server names them.</summary>
    public interface IWCaptionInfos
    {
        string GetLabelByID(WSProfileAttributeID id);
        string GetLabelByID(IWEnumCaptionID id);
        string GetLabelByID(string id);
        string GetLabelByID(WSProfileAttributeID id, string defaultCaption);
        string GetLabelByID(IWEnumCaptionID id, string defaultCaption);
        string GetLabelByID(string id, string defaultCaption);
    }
}
