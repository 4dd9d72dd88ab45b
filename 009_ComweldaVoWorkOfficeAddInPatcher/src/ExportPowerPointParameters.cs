/*
 * Adds PowerPoint's own export options to the ones PersistParams loads and saves. Load and Persist
 * first run the base class, then read or write eight properties under the PowerPoint subkey of
 * m_reg through ExportSettings. Each value is stored as the text of its current value. Range and
 * SlideShowName get no registry value. Both methods return only the base class's result, so the
 * subkey step cannot turn a success into a failure. The explicit OutputFileName lets
 * IExportAsFixedFormatParams see the base property as a string.
 */
using Com.weldaVo.iwAddinObjects;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Win32;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>
    /// PowerPoint's PDF/XPS export options, chosen in the PowerPoint options form: PersistParams'
    /// saved ones, and PowerPoint's own (what to publish, which slides) in a "PowerPoint" subkey.
    /// The slide range and custom show belong to one presentation and are not saved.
    /// </summary>
    public class ExportPowerPointParameters : PersistParams, IExportAsFixedFormatParams
    {
        /// <summary>
        /// These defaults stay in place when nothing is stored: PDF, no frames, no hidden slides,
        /// slides as output, all slides, and both properties and structure tags on.
        /// </summary>
        public PpFixedFormatType ExportFormat { get; set; } = PpFixedFormatType.ppFixedFormatTypePDF;
        public MsoTriState FrameSlides { get; set; } = MsoTriState.msoFalse;
        public MsoTriState PrintHiddenSlides { get; set; } = MsoTriState.msoFalse;
        public PpPrintOutputType OutputType { get; set; } = PpPrintOutputType.ppPrintOutputSlides;
        public PpPrintHandoutOrder HandoutOrder { get; set; } = PpPrintHandoutOrder.ppPrintHandoutVerticalFirst;
        public PpPrintRangeType RangeType { get; set; } = PpPrintRangeType.ppPrintAll;
        /// <summary>
        /// Range has no default and stays null until a caller sets it.
        /// </summary>
        public PrintRange Range { get; set; }
        public string SlideShowName { get; set; } = string.Empty;
        public bool IncludeDocProperties { get; set; } = true;
        public bool DocStructureTags { get; set; } = true;

        private const string _powerPointSubkey = "PowerPoint";

        public override bool Load()
        {
            bool ret = base.Load();
            // A null m_reg or a missing subkey gives a null key. Read then returns each property's
            // current value, so a first run keeps the defaults above.
            using (RegistryKey key = m_reg?.OpenSubKey(_powerPointSubkey))
            {
                // Each current value serves both as the fallback and as the type to parse into.
                // For example, a stored "ppFixedFormatTypeXPS" reads back as XPS, while text that
                // does not parse leaves PDF.
                ExportFormat = ExportSettings.Read(key, nameof(ExportFormat), ExportFormat);
                FrameSlides = ExportSettings.Read(key, nameof(FrameSlides), FrameSlides);
                PrintHiddenSlides = ExportSettings.Read(key, nameof(PrintHiddenSlides), PrintHiddenSlides);
                OutputType = ExportSettings.Read(key, nameof(OutputType), OutputType);
                HandoutOrder = ExportSettings.Read(key, nameof(HandoutOrder), HandoutOrder);
                RangeType = ExportSettings.Read(key, nameof(RangeType), RangeType);
                IncludeDocProperties = ExportSettings.Read(key, nameof(IncludeDocProperties), IncludeDocProperties);
                DocStructureTags = ExportSettings.Read(key, nameof(DocStructureTags), DocStructureTags);
            }
            return ret;
        }

        public override bool Persist()
        {
            bool ret = base.Persist();
            // CreateSubKey opens the subkey, or creates it if missing. Unlike Load, this uses
            // m_reg without a null check, so the base class must have set it.
            using (RegistryKey key = m_reg.CreateSubKey(_powerPointSubkey))
            {
                // Enums are written by name; for example, FrameSlides set to msoTrue is stored as
                // "msoTrue", which Read parses back.
                ExportSettings.Write(key, nameof(ExportFormat), ExportFormat);
                ExportSettings.Write(key, nameof(FrameSlides), FrameSlides);
                ExportSettings.Write(key, nameof(PrintHiddenSlides), PrintHiddenSlides);
                ExportSettings.Write(key, nameof(OutputType), OutputType);
                ExportSettings.Write(key, nameof(HandoutOrder), HandoutOrder);
                ExportSettings.Write(key, nameof(RangeType), RangeType);
                ExportSettings.Write(key, nameof(IncludeDocProperties), IncludeDocProperties);
                ExportSettings.Write(key, nameof(DocStructureTags), DocStructureTags);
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
