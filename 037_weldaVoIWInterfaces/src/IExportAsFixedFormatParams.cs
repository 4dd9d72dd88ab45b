namespace weldaVo.IWInterfaces
{
    /// <summary>Options of a PDF/XPS export and of saving its result to the server.</summary>
    public interface IExportAsFixedFormatParams
    {
        bool OpenAfterExport { get; }
        string OutputFileName { get; set; }
        bool RelateToFixedFormatDocument { get; }
        IWEnumSaveDisposition SaveDisposition { get; }
    }
}
