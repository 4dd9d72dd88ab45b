using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>What a PDF/XPS export is saved as: a new document related to the one it was made from.</summary>
    public class WFixedFormatParams : IExportAsFixedFormatParams
    {
        public bool OpenAfterExport { get; set; }

        public string OutputFileName { get; set; }

        public bool RelateToFixedFormatDocument { get; set; } = true;

        public IWEnumSaveDisposition SaveDisposition { get; set; } = IWEnumSaveDisposition.WS_SaveDisposition_NewDoc;
    }
}
