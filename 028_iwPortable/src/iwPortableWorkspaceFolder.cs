namespace iwPortable
{
    /// <summary>
    /// A folder inside an offline workspace, as iwDataFolderWrapper carries it.
    /// </summary>
    public class iwPortableWorkspaceFolder
    {
    }
}
