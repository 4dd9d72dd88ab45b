namespace dalveMex
{
    /// <summary>
    /// How one filing request is cut: the number of destinations it takes and the number of
    /// e-mails it picks per destination.
    /// </summary>
    public class BatchSizes
    {
        public int DestinationsCount { get; set; }

        public int EmailsToPickPerRequest { get; set; }
    }
}
