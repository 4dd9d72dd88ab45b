namespace weldaVo.IWInterfaces
{
    /// <summary>Excel as the add-in sees it.</summary>
    public interface IWExcelApplication : IWOfficeApplication
    {
    }
}
