namespace weldaVo.iwObjects
{
    /// <summary>What a configuration manifest entry asks for a local configuration file.</summary>
    public enum WConfigurationManifestEntryTypes
    {
        /// <summary>The file is no longer on the server: delete the local copy.</summary>
        Delete
    }
}
