namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>A file type offered by the save picker: its text and its index in the list.</summary>
    public class WSaveTypeFilter
    {
        public WSaveTypeFilter(string description, uint filterIndex)
        {
            Description = description;
            FilterIndex = filterIndex;
        }

        public string Description { get; }

        public uint FilterIndex { get; }
    }
}
