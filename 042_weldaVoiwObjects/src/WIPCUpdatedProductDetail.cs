namespace weldaVo.iwObjects
{
    /// <summary>One product of an update channel.</summary>
    public class WIPCUpdatedProductDetail
    {
        public string ID { get; set; }

        public string Description { get; set; }

        public bool Installed { get; set; }
    }
}
