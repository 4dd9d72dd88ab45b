namespace iManTracker
{
    /// <summary>Makes the client of a tracker service.</summary>
    public static class Create
    {
        /// <summary>The client of the tracker API at sApiUrl (e.g. https://host/tracker/api), signed in with the token.</summary>
        public static ITrackerService NewTrackerService(string sApiUrl, string sToken)
        {
            return new TrackerService(sApiUrl, sToken);
        }
    }
}
