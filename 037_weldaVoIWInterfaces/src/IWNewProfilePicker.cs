namespace weldaVo.IWInterfaces
{
    /// <summary>A picker that builds a new document profile.</summary>
    public interface IWNewProfilePicker
    {
    }
}
