namespace weldaVo.IWInterfaces
{
    /// <summary>A file of the newer cloud format, that points to a server document.</summary>
    public interface IWNgcFile
    {
        bool ReadOnly { set; }
        IWDocument GetWDocument();
    }
}
