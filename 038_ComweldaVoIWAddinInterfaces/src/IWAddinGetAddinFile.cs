using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that builds the add-in file for an open document.
    /// </summary>
    public interface IWAddinGetAddinFile
    {
        string FileName { get; set; }

        bool ReadOnly { get; set; }

        IWIntegratedDocument IntegratedDocument { get; set; }

        /// <summary>The built file, set once the inputs are given.</summary>
        IWAddinFile ActiveFile { get; set; }
    }
}
