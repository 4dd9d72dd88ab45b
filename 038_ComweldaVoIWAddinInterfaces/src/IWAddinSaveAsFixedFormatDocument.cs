using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that saves the active file to the repository as PDF or XPS, after asking for the
    /// export options.
    /// </summary>
    public interface IWAddinSaveAsFixedFormatDocument
    {
        /// <summary>Extension of the fixed format, such as "pdf".</summary>
        string FileExtension { get; }

        /// <summary>Shows the export options dialog for the file.</summary>
        FixedFormatDialogResult ShowFixedFormatDialog(IWAddinFile addinFile, string fileCaption, object officeDocument);
    }

    /// <summary>
    /// Outcome of the fixed-format export dialog.
    /// </summary>
    public abstract class FixedFormatDialogResult
    {
    }

    /// <summary>
    /// The user confirmed the dialog; carries the chosen export options.
    /// </summary>
    public class FixedFormatDialogAffirmativeResult : FixedFormatDialogResult
    {
        public FixedFormatDialogAffirmativeResult(IExportAsFixedFormatParams exportAsFixedFormatParameters)
        {
            ExportAsFixedFormatParameters = exportAsFixedFormatParameters;
        }

        public IExportAsFixedFormatParams ExportAsFixedFormatParameters { get; }
    }

    /// <summary>
    /// The user cancelled the dialog.
    /// </summary>
    public class FixedFormatDialogCancelResult : FixedFormatDialogResult
    {
    }
}
