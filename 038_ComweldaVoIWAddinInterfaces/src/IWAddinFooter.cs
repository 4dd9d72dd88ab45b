namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that builds the repository footer text for a file.
    /// </summary>
    public interface IWAddinFooter : IWAddinBaseInterface3
    {
        IWAddinFile ActiveFile { get; set; }

        /// <summary>The footer text to insert or update in the file.</summary>
        string FooterString { get; set; }
    }
}
