using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// Writes a profile edited in the task pane to the repository and returns the updated document.
    /// </summary>
    public interface IWAddinProfileUpdater
    {
        IWDocument UpdateProfile(string fileFullName, string profile, string checkoutInfo, string workspaceInfo);
    }

    /// <summary>
    /// Turns a profile in JSON, as the task pane sends it, into a repository document.
    /// </summary>
    public interface IWAddinJSONProfile
    {
        IWDocument GetIWDocumentFromJSON(string profile);
    }

    /// <summary>
    /// Relates a PDF or XPS saved to the repository to the document it was made from.
    /// </summary>
    public interface IWAddinRelateDocuments
    {
        void RelateFixedFormatDocument(IWDocument sourceDocument, IWDocument fixedFormatDocument);
    }

    /// <summary>
    /// Logs out of the given servers.
    /// </summary>
    public interface IWAddinLogout
    {
        void LogoutServers(IWWeldaVoServers servers);
    }

    /// <summary>
    /// Shows a repository document in a viewer.
    /// </summary>
    public interface IWAddinView
    {
        void View(object owner, IWDocument document, IWOptions options);
    }
}
