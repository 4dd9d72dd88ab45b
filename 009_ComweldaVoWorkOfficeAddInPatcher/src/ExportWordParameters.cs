/*
 * Adds Word's own export options to the ones PersistParams keeps, for
 * IExportAsFixedFormatWordParams. Load and Persist run the base class first, then read or write
 * four values under the Word subkey through ExportSettings. ExportOptimizeFor is not declared in
 * this class, so it comes from PersistParams, yet it is stored in the Word subkey. Both methods
 * return only the base class's result.
 */
using Com.weldaVo.iwAddinObjects;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>
    /// Word's PDF/XPS export options: PersistParams' saved ones (ISO 19005-1, bitmap text, IRM),
    /// and Word's own (optimization, properties, structure tags, bookmarks) in a "Word" subkey.
    /// </summary>
    public class ExportWordParameters : PersistParams, IExportAsFixedFormatWordParams
    {
        /// <summary>
        /// Range, From, To, Item and FixedFormatExtClassPtr are never stored, so they keep these
        /// defaults unless set. From and To matter only when Range is wdExportFromTo.
        /// </summary>
        public WdExportFormat ExportFormat { get; set; } = WdExportFormat.wdExportFormatPDF;
        public WdExportRange Range { get; set; } = WdExportRange.wdExportAllDocument;
        public int From { get; set; } = 1;
        public int To { get; set; } = 1;
        public WdExportItem Item { get; set; } = WdExportItem.wdExportDocumentContent;
        public bool IncludeDocProps { get; set; } = true;
        public WdExportCreateBookmarks CreateBookmarks { get; set; } = WdExportCreateBookmarks.wdExportCreateNoBookmarks;
        public bool DocStructureTags { get; set; } = true;
        public object FixedFormatExtClassPtr { get; set; }

        private const string _wordSubkey = "Word";

        public override bool Load()
        {
            bool ret = base.Load();
            // A null m_reg or a missing subkey gives a null key, so every property keeps its
            // current value.
            using (RegistryKey key = m_reg?.OpenSubKey(_wordSubkey))
            {
                ExportOptimizeFor = ExportSettings.Read(key, nameof(ExportOptimizeFor), ExportOptimizeFor);
                IncludeDocProps = ExportSettings.Read(key, nameof(IncludeDocProps), IncludeDocProps);
                DocStructureTags = ExportSettings.Read(key, nameof(DocStructureTags), DocStructureTags);
                CreateBookmarks = ExportSettings.Read(key, nameof(CreateBookmarks), CreateBookmarks);
            }
            return ret;
        }

        public override bool Persist()
        {
            bool ret = base.Persist();
            // Unlike Load, this uses m_reg without a null check, so the base class must have set
            // it.
            using (RegistryKey key = m_reg.CreateSubKey(_wordSubkey))
            {
                ExportSettings.Write(key, nameof(ExportOptimizeFor), ExportOptimizeFor);
                ExportSettings.Write(key, nameof(IncludeDocProps), IncludeDocProps);
                ExportSettings.Write(key, nameof(DocStructureTags), DocStructureTags);
                ExportSettings.Write(key, nameof(CreateBookmarks), CreateBookmarks);
            }
            return ret;
        }

        /// <summary>
        /// The getter turns whatever the base property holds into a string and leaves null as null;
        /// the setter stores the string as given.
        /// </summary>
        string IExportAsFixedFormatParams.OutputFileName
        {
            get => OutputFileName?.ToString();
            set => OutputFileName = value;
        }
    }
}
