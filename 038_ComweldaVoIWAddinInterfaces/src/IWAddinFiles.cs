namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A collection of add-in files, keyed by file name.
    /// </summary>
    public interface IWAddinFiles
    {
        int Count { get; }

        /// <summary>Adds the file unless one of the same name is already held.</summary>
        void Add(IWAddinFile oWSOpenFile);

        /// <summary>The file at the zero-based index.</summary>
        IWAddinFile ItemByIndex(int index);
    }
}
