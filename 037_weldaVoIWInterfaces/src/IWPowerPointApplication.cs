namespace weldaVo.IWInterfaces
{
    /// <summary>PowerPoint as the add-in sees it.</summary>
    public interface IWPowerPointApplication : IWOfficeApplication
    {
    }
}
