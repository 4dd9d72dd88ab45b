/*
 * Clears the result items of an earlier run, checks the file and the folder, and signs in to the
 * folder's server if needed. It then uses the document FindImported returns, or else uploads the
 * file with the profile from CreateProfile. These two virtual methods are the points a subclass
 * overrides: the base finds nothing and builds the profile from context items. Every failure is
 * logged, raises ExecuteFailed and returns iwCmdErrFailed. Only a refused upload fills
 * LastReturnCode and XRateLimit.
 */
using System;
using System.Collections;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using WeldaVo.Server.Rest.Service;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Imports a file into a folder as a new document. Context: "weldaVo.Import.FileName" (the
    /// file), "DestinationObject" (the IWFolder), the profile ("weldaVo.Import.DocDescription"
    /// the name, "weldaVo.Import.DocAuthor", "weldaVo.Import.CustomN" custom fields,
    /// "weldaVo.Import.CustomProfile" an IWEnumerableProfile copied first, "weldaVo.FileAsPrivate").
    /// The new document goes to "ImportedDocument". A refusal raises ExecuteFailed and leaves
    /// the HTTP status in "LastReturnCode" and the seconds to wait before trying again in
    /// "XRateLimit" (0: the server named none).
    /// </summary>
    public class WDocImportCmd : WBaseCommand
    {
        protected override int ExecuteCommand()
        {
            // Removing these first means that, after a failed run, a caller finds no document or
            // status left over from an earlier import.
            ContextItems.RemoveByName("ImportedDocument");
            ContextItems.RemoveByName("LastReturnCode");
            ContextItems.RemoveByName("XRateLimit");
            try
            {
                string file = ContextItems.ObjectByName("weldaVo.Import.FileName") as string;
                var folder = ContextItems.ObjectByName("DestinationObject") as IWFolder;
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                {
                    throw new FileNotFoundException("nothing to import", file);
                }
                if (folder == null)
                {
                    throw new ArgumentException("no destination folder");
                }
                IWWeldaVoServer server = folder.Server ?? throw new InvalidOperationException($"no server for {folder.ID}");
                if (!server.Connected)
                {
                    // Passes true where the document commands pass !IsUIVisible. Success is judged
                    // by Connected afterwards, not by the return code.
                    server.AutoLogin(out int _, out string error, true);
                    if (!server.Connected)
                    {
                        throw new UnauthorizedAccessException($"sign-in to {server.Display_name} failed: {error}");
                    }
                }
                // FindImported runs first, so when a subclass finds an existing document the
                // upload is skipped altogether.
                IWDocument document = FindImported(server, folder) ?? Upload((iClientV2)server.RestService, folder, file);
                ContextItems.Add("ImportedDocument", document);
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

        /// <summary>A document in the folder that already holds what is imported; none for a plain file.</summary>
        protected virtual IWDocument FindImported(IWWeldaVoServer server, IWFolder folder)
        {
            return null;
        }

        /// <summary>The profile of the new document, from the context items.</summary>
        protected virtual WDocument CreateProfile(IWFolder folder, string file)
        {
            var document = new WDocument { Database = folder.Database ?? WIDManager.DatabaseOf(folder.ID), ServerName = folder.ServerName };
            // The custom profile is applied first. The name, extension, author and non-null
            // CustomN items set below therefore override its values for the same attributes.
            if (ContextItems.ObjectByName("weldaVo.Import.CustomProfile") is IEnumerable profile)
            {
                foreach (object entry in profile)
                {
                    if (entry is DictionaryEntry pair && pair.Key is WSProfileAttributeID attribute && pair.Value != null)
                    {
                        document.SetAttributeByID(attribute, pair.Value);
                    }
                }
            }
            string name = ContextItems.ObjectByName("weldaVo.Import.DocDescription") as string;
            // An empty description falls back to the file name, so "C:\in\Memo.docx" gets the name
            // "Memo" and the extension "docx".
            document.SetAttributeByID(WSProfileAttributeID.imProfileName, string.IsNullOrEmpty(name) ? Path.GetFileNameWithoutExtension(file) : name);
            document.SetAttributeByID(WSProfileAttributeID.imProfileExtension, Path.GetExtension(file).TrimStart('.'));
            if (ContextItems.ObjectByName("weldaVo.Import.DocAuthor") is string author && author.Length > 0)
            {
                document.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, author);
            }
            // Each enum value from imProfileCustom1 to imProfileCustom30 reads the item
            // "weldaVo.Import.Custom" followed by its offset plus one, e.g. imProfileCustom1 reads
            // "weldaVo.Import.Custom1".
            for (WSProfileAttributeID custom = WSProfileAttributeID.imProfileCustom1; custom <= WSProfileAttributeID.imProfileCustom30; custom++)
            {
                object value = ContextItems.ObjectByName("weldaVo.Import.Custom" + (custom - WSProfileAttributeID.imProfileCustom1 + 1));
                if (value != null)
                {
                    document.SetAttributeByID(custom, value);
                }
            }
            // A missing or non-bool item counts as false.
            if (ContextItems.ObjectByName("weldaVo.FileAsPrivate") as bool? == true)
            {
                document.DefaultSecurity = "private";
                document.AdditionalProperties.AddItem("FileAsPrivate", "true");
            }
            return document;
        }

        private IWDocument Upload(iClientV2 client, IWFolder folder, string file)
        {
            WDocument profile = CreateProfile(folder, file);
            string json = null;
            // A zero return that still yields no document also counts as a refusal.
            if (client.UploadFileToFolder(folder, file, profile, IWEnumFileLockOption.WNoCheckout, null, out IWDocument document, ref json) != 0 || document == null)
            {
                ContextItems.Add("LastReturnCode", client.LastHttpStatusCode);
                // This code sets XRateLimit to 0 on every refusal.
                ContextItems.Add("XRateLimit", 0);
                // The exception reaches ExecuteCommand's catch with both items already set for the
                // caller.
                throw new IOException($"import of {file} to {folder.ID} failed ({client.LastHttpStatusCode}): {json}");
            }
            Log.Info($"imported {file} to {folder.ID} as {document.ID}");
            return document;
        }
    }
}
