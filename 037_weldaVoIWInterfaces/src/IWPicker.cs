namespace weldaVo.IWInterfaces
{
    /// <summary>A picker dialog.</summary>
    public interface IWPicker
    {
    }
}
