namespace weldaVo.IWInterfaces
{
    /// <summary>A profile: attribute values by id.</summary>
    public interface IWProfile
    {
        object GetAttributeValueByID(WSProfileAttributeID Attribute);
        void SetAttributeByID(WSProfileAttributeID Attribute, object pVal);
    }
}
