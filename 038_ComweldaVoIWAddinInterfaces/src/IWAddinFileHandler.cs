using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// A command that works on one file (caption, print audit, insert, co-authoring…) and tells
    /// the add-in what to do with it afterwards.
    /// </summary>
    public interface IWAddinFileHandler : IWAddinBaseInterface3
    {
        /// <summary>The file the command works on; the command may replace it.</summary>
        IWAddinFile ActiveFile { get; set; }

        /// <summary>The operation the add-in performs on the file after the command ran.</summary>
        IWEnumAttemptFileOperation AttemptFileOperation { get; }
    }
}
