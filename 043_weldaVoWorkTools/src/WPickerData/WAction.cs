namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>A command a picker offers on its action button (e.g. Open, Open read-only): its text and its id.</summary>
    public class WAction
    {
        public WAction(string description, uint id = 0)
        {
            Description = description;
            ID = id;
        }

        public string Description { get; }

        public uint ID { get; }
    }
}
