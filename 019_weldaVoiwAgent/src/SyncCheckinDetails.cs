namespace weldaVo.iwAgent
{
    /// <summary>A document a sync/check-in notification lists.</summary>
    public class WSyncCheckinDetail
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string FilePath { get; set; }
    }

    /// <summary>A document checked out longer than allowed.</summary>
    public class WSyncCheckinCheckoutOverdueDetail : WSyncCheckinDetail
    {
        public double OverdueDays { get; set; }
    }

    /// <summary>A local copy changed and not uploaded yet.</summary>
    public class WSyncCheckinUploadDetail : WSyncCheckinDetail
    {
        public string OpenIWL { get; set; }

        /// <summary>The link that uploads the copy (check-in).</summary>
        public string UploadIWL { get; set; }

        /// <summary>The copy's write time and length when it was listed.</summary>
        public string Hash { get; set; }
    }
}
