using weldaVo.IWInterfaces;

namespace dalveMex
{
    /// <summary>
    /// Read-only view of a filing location: names, client and matter, moniker path and the profile
    /// and folder objects behind it.
    /// </summary>
    public interface ILocation
    {
        /// <summary>
        /// Get the name of the WeldaVo database.
        /// </summary>
        string Database { get; }

        /// <summary>
        /// Get the name of the workspace.
        /// </summary>
        string WorkspaceName { get; }

        /// <summary>
        /// Get the name of the folder.
        /// </summary>
        string FolderName { get; }

        /// <summary>
        /// Get the client number.
        /// </summary>
        string Client { get; }

        /// <summary>
        /// Get the matter number.
        /// </summary>
        string Matter { get; }

        /// <summary>
        /// Gets the client number with description.
        /// </summary>
        string ClientDescription { get; }

        /// <summary>
        /// Gets the matter number with description.
        /// </summary>
        string MatterDescription { get; }

        /// <summary>
        /// Gets the full path to the folder in moniker format.
        /// </summary>
        string Moniker { get; }

        /// <summary>
        /// Gets the weldaVo profile.
        /// </summary>
        IWProfile Profile { get; }

        /// <summary>
        /// Gets the weldaVo objects that represents the folder.
        /// </summary>
        IWFolder Folder { get; }
    }
}
