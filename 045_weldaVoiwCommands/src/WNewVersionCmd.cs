/*
 * Uploads a local file as a new version of the selected document through the server's REST client
 * and stores the created version in the context. Each failure throws inside the try, so it is
 * logged, passed to OnExecuteFailed and turned into the failed code.
 */
using System;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using WeldaVo.Server.Rest.Service;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Uploads a file as the new version of a document. Context: "weldaVo.SelectedWObject" (the
    /// IWDocument) and "weldaVo.Import.FileName"; the new version goes to "ImportedDocument".
    /// </summary>
    public class WNewVersionCmd : WBaseCommand
    {
        protected override int ExecuteCommand()
        {
            try
            {
                var document = ContextItems?.ObjectByName("weldaVo.SelectedWObject") as IWDocument ?? throw new ArgumentException("no document selected");
                // ContextItems is known to be non-null here, because a null collection makes the
                // line above throw.
                string file = ContextItems.ObjectByName("weldaVo.Import.FileName") as string;
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                {
                    throw new FileNotFoundException("nothing to upload", file);
                }
                // A RestService that is not an iClientV2 makes the cast throw, which the catch
                // below turns into a failure.
                var client = (iClientV2)(document.Server ?? throw new InvalidOperationException($"no server for {document.ID}")).RestService;
                string json = null;
                // A nonzero result or a null version is a failure; the text json receives goes
                // into the error message.
                if (client.UploadAsNewVersion(document, document, file, null, IWEnumFileLockOption.WNoCheckout, null, out IWDocument version, ref json) != 0 || version == null)
                {
                    throw new IOException($"new version of {document.ID} from {file} failed: {json}");
                }
                ContextItems.Add("ImportedDocument", version);
                CommandExecuteStatus = IWCommandExecuteStatus.Completed;
                return (int)EIWCmdErrorCodes.iwCmdErrOK;
            }
            catch (Exception ex)
            {
                Log.Error("WNewVersionCmd failed", ex);
                OnExecuteFailed(ex);
                return (int)EIWCmdErrorCodes.iwCmdErrFailed;
            }
        }
    }
}
