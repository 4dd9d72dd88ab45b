namespace weldaVo.iwObjects
{
    /// <summary>What an e-mail filing run did, reported with its checkpoint.</summary>
    public class EmailFilingCheckpointResult
    {
        public int FiledEmailCount { get; set; }

        public int FilingRequestCount { get; set; }
    }
}
