using Microsoft.Office.Interop.Word;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>Helpers on Word ranges.</summary>
    internal static class RangeExtensions
    {
        /// <summary>Leaves a trailing paragraph mark out of the range, so what is put over it keeps the paragraph.</summary>
        public static void DeselectTrailingNewLineCR(this Range range)
        {
            string text = range.Text;
            if (!string.IsNullOrEmpty(text) && text.EndsWith("\r") && range.End > range.Start)
            {
                object unit = 1, count = -1; // wdCharacter
                range.MoveEnd(ref unit, ref count);
            }
        }
    }
}
