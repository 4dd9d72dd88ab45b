namespace weldaVo.iwObjects
{
    /// <summary>One update channel and its products.</summary>
    public class WIPCUpdateChannel
    {
        public string ID { get; set; }

        public string Description { get; set; }

        public WIPCUpdatedProductDetail[] Products { get; set; }
    }
}
