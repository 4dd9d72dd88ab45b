namespace Jaldenex.Worksite.Common.OLELink
{
    /// <summary>The Office application an OpenXML package belongs to; Auto when not known.</summary>
    public enum FileFormat
    {
        Auto,
        Word,
        Excel,
        PPoint
    }
}
