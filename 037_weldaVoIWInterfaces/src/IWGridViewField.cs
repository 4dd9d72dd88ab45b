namespace weldaVo.IWInterfaces
{
    /// <summary>A column of the picker's result grid.</summary>
    public interface IWGridViewField
    {
        WSProfileAttributeID ID { get; }
        string Name { get; }
    }
}
