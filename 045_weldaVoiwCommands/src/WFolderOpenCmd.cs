using System;
using System.IO;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Opens the selected folder in the web client: the folder is looked up on its server, then
    /// its web link (or, when the server gives none, the web client's page of the folder) is
    /// started in the browser.
    /// </summary>
    public class WFolderOpenCmd : WDocumentCommand
    {
        protected override int ExecuteCommand()
        {
            try
            {
                var selected = ContextItems?.ObjectByName("weldaVo.SelectedWObjects") as IWObjects;
                if (selected == null || selected.Count == 0)
                {
                    throw new InvalidOperationException("no folder selected");
                }
                IWObject target = selected.Item(0);
                IWWeldaVoServer server = GetServer(target);
                string database = string.IsNullOrEmpty(target.Database) ? WIDManager.DatabaseOf(target.ID) : target.Database;
                IWFolder folder = server.RestAgency.FolderAgent.GetFolder(database, target.ID)
                    ?? throw new DirectoryNotFoundException($"folder {target.ID} not found on {server.Display_name}");
                string link = !string.IsNullOrEmpty(folder.HttpLink) ? folder.HttpLink : $"{server.Url}work/web/folders/{Uri.EscapeDataString(folder.ID)}";
                Log.Info($"opening folder {folder.ID}: {link}");
                StartFile(link);
                CommandExecuteStatus = IWCommandExecuteStatus.Completed;
                return (int)EIWCmdErrorCodes.iwCmdErrOK;
            }
            catch (Exception ex)
            {
                Log.Error($"{GetType().Name} failed", ex);
                OnExecuteFailed(ex);
                return (int)EIWCmdErrorCodes.iwCmdErrFailed;
            }
        }
    }
}
