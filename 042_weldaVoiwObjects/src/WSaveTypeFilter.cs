namespace weldaVo.iwObjects
{
    /// <summary>A file type offered by the save form: its text and its index in the list.</summary>
    public class WSaveTypeFilter
    {
        public WSaveTypeFilter(string description, int index)
        {
            Description = description;
            Index = index;
        }

        public string Description { get; }

        public int Index { get; }
    }
}
