namespace weldaVo.IWInterfaces
{
    /// <summary>A picker that selects a location.</summary>
    public interface IWLocationPicker
    {
    }
}
