namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>An object a picker hands back to its caller: a document profile or a location, as JSON.</summary>
    public class WObject
    {
        public WObject(string json)
        {
            Json = json;
        }

        public string Json { get; }

        public override string ToString() => Json;
    }
}
