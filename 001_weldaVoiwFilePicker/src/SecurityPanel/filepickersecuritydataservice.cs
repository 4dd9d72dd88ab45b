/*
 * Builds read-only security view models for documents, workspaces and folders in the file picker.
 * Each public Create method checks its arguments and starts a background task. The task gets the
 * object's security, either from the document's own data or from a REST agent, and passes it to
 * CreateSecurityViewModel. That method uses per-kind helpers for captions, titles, owner and
 * default security, turns each ACL into an AclViewModel row sorted by name, marks the owner's row
 * and counts users and groups for a summary line. The token is checked after the fetch and between
 * ACL rows, and cancellation gives null instead of a partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwFilePicker.SecurityPanel
{
    /// <summary>
    /// Callers reach it only through Instance, because the constructor is private.
    /// </summary>
    public class FilePickerSecurityDataService : FilePickerDataServiceBase, IFilePickerSecurityDataService
    {
        private static IFilePickerSecurityDataService _instance;

        private FilePickerSecurityDataService()
        {
        }

        /// <summary>
        /// Created on first access and reused afterwards, because the field is assigned only while
        /// it is still null.
        /// </summary>
        public static IFilePickerSecurityDataService Instance => _instance ??
                                                                (_instance = new FilePickerSecurityDataService());

        /// <summary>
        /// The checks run here, outside any async method, so a null agent or document throws
        /// ArgumentNullException to the caller at once rather than inside the returned task.
        /// </summary>
        public Task<FilePickerSecurityViewModel> CreateDocumentSecurityViewModel(IWRestDocumentAgent agent,
            IWDocument doc, CancellationToken token)
        {
            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }

            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            return DocumentSecurityViewModelAsync(agent, doc, token);
        }

        /// <summary>
        /// Same immediate argument checks as the document path; the work runs in
        /// WorkspaceSecurityViewModelAsync.
        /// </summary>
        public Task<FilePickerSecurityViewModel> CreateWorkspaceSecurityViewModel(IWRestWorkspaceAgent agent,
            IWWorkspace workspace, CancellationToken token)
        {
            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }

            if (workspace == null)
            {
                throw new ArgumentNullException("workspace");
            }

            return WorkspaceSecurityViewModelAsync(agent, workspace, token);
        }

        /// <summary>
        /// Same immediate argument checks; the work runs in FolderSecurityViewModelAsync.
        /// </summary>
        public Task<FilePickerSecurityViewModel> CreateFolderSecurityViewModel(IWRestFolderAgent agent, IWFolder folder,
            CancellationToken token)
        {
            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }

            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            return FolderSecurityViewModelAsync(agent, folder, token);
        }

        private static async Task<FilePickerSecurityViewModel> DocumentSecurityViewModelAsync(IWRestDocumentAgent agent,
            IWDocument doc, CancellationToken token)
        {
            // The token is passed to Task.Run, so a token cancelled before the work starts gives a
            // cancelled task instead of running the delegate.
            return await Task.Run(() =>
            {
                // Security already held on the document is reused, and so is whatever the document
                // holds when its server cannot be reached. Only a reachable server with no cached
                // security leads to a REST call.
                var security = doc.documentSecurity != null || !doc.Server.IsReachable
                    ? GetDocumentSecurity(doc)
                    : agent.GetDocumentSecurity(doc);

                // A cancellation during the fetch yields null instead of a half-built view model.
                return token.IsCancellationRequested ? null : CreateSecurityViewModel(doc, security, token);
            }, token);
        }

        /// <summary>
        /// Builds a security object from the document's own data without contacting the server.
        /// </summary>
        private static IWSecurity GetDocumentSecurity(IWDocument doc)
        {
            var result = new WDocumentSecurity
            {
                DefaultSecurity = ToWSecurityType(doc.DefaultSecurity)
            };

            var acls = new List<IWACL>();
            // When documentSecurity is null, comparing with the null Count is false, so the loop
            // does not run and ACLs becomes an empty array rather than null.
            for (var i = 0; i < doc.documentSecurity?.Count; ++i)
            {
                acls.Add(doc.documentSecurity.ItemByIndex(i));
            }

            result.ACLs = acls.ToArray();
            return result;
        }

        private static async Task<FilePickerSecurityViewModel> WorkspaceSecurityViewModelAsync(
            IWRestWorkspaceAgent agent, IWWorkspace workspace, CancellationToken token)
        {
            return await Task.Run(() =>
            {
                // Workspaces always go through the agent. A null result or a cancelled token gives
                // a null view model.
                var security = agent.GetWorkspaceSecurity(workspace);
                return token.IsCancellationRequested || security == null
                    ? null
                    : CreateSecurityViewModel(workspace, security, token);
            }, token);
        }

        private static async Task<FilePickerSecurityViewModel> FolderSecurityViewModelAsync(IWRestFolderAgent agent,
            IWFolder folder, CancellationToken token)
        {
            return await Task.Run(() =>
            {
                // Folders also always go through the agent, with the same null handling as
                // workspaces.
                var security = agent.GetFolderSecurity(folder);

                return token.IsCancellationRequested || security == null
                    ? null
                    : CreateSecurityViewModel(folder, security, token);
            }, token);
        }

        /// <summary>
        /// Shared by all three object kinds, which differ only through the Get helpers below.
        /// Returns null if the token is cancelled while ACL rows are built.
        /// </summary>
        private static FilePickerSecurityViewModel CreateSecurityViewModel(IWObject wObject, IWSecurity security,
            CancellationToken token)
        {
            IWCaptionInfos captions = GetCaptions(wObject);
            if (captions == null)
            {
                return null;
            }

            // When the fetched default is inherit, InheritedSecurity is shown. Otherwise this
            // per-object value is shown, which for a workspace is always public because
            // GetDefaultSecurity has no workspace case.
            WSecurityType defaultSecurity = GetDefaultSecurity(wObject);
            var author = GetAuthor(wObject);
            // Documents take their title from the description caption, and workspaces and folders
            // from the name caption; the resource strings are passed as fallback labels.
            FilePickerSecurityViewModel viewModel = new FilePickerSecurityViewModel
            {
                Title = captions.GetLabelByID(wObject is IWDocument
                        ? WSProfileAttributeID.imProfileDescription
                        : WSProfileAttributeID.imProfileName,
                    LocalizableResources.DESCRIPTION),
                Description = GetDescription(wObject),
                DefaultSecurityTitle =
                    captions.GetLabelByID(WSProfileAttributeID.imProfileDefaultSecurity,
                        LocalizableResources.DefaultSecurity),
                DefaultSecurityDescription = ToDefaultSecurityDescription(
                    security != null && security.DefaultSecurity == WSecurityType.kWSecurityTypeInherit
                        ? security.InheritedSecurity
                        : defaultSecurity
                ),
                OwnerTitle = GetOwnerTitle(wObject, captions),
                SelectedDefaultSecurity =
                    security != null && security.DefaultSecurity == WSecurityType.kWSecurityTypeInherit
                        ? security.InheritedSecurity
                        : defaultSecurity,
                Owner = new AclViewModel
                {
                    Id = author,
                    UserName = GetAuthorDescription(wObject),
                }
            };

            // Without ACLs the view model keeps its empty row list and its initial
            // UserGroupSummary.
            IWACL[] acls = security?.ACLs;
            if (acls == null)
            {
                return viewModel;
            }

            // Sorts the array in place by trustee name in the current culture, so the row order
            // follows the user's locale.
            Array.Sort(acls, (x, y) => string.Compare(x.name, y.name, StringComparison.CurrentCulture));
            var users = 0;
            var groups = 0;
            foreach (var acl in acls)
            {
                if (token.IsCancellationRequested)
                {
                    return null;
                }

                // Only the exact types user and group are counted; any other type still gets a row
                // but is left out of the summary.
                switch (acl.type)
                {
                    case "user":
                        ++users;
                        break;
                    case "group":
                        ++groups;
                        break;
                }

                var aclViewModel = ToAclViewModel(acl);
                // The owner is matched by id, ignoring case. That row gets the Owner suffix, for
                // example a trustee named Smith shows as Smith (Owner), and it becomes read-only.
                if (string.Compare(author, aclViewModel.Id.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    StringBuilder description = new StringBuilder(aclViewModel.UserName);
                    description.Append(" (" + LocalizableResources.Owner + ")");
                    aclViewModel.IsReadOnly = true;
                    aclViewModel.Description = description.ToString();
                }

                viewModel.AclViewModel.Add(aclViewModel);
            }

            // With the server unreachable no counts are shown and the summary is cleared.
            if (!wObject.Server.IsReachable)
            {
                viewModel.UserGroupSummary = string.Empty;
                return viewModel;
            }

            SetUserGroupSummary(viewModel, users, groups);

            return viewModel;
        }

        /// <summary>
        /// Example: 3 users and 1 group give "3 " plus the plural user label, then " 1 " plus the
        /// singular group label, then a space and the permissions label. N0 uses the current
        /// culture, so 1234 shows as 1,234 under en-US.
        /// </summary>
        private static void SetUserGroupSummary(FilePickerSecurityViewModel viewModel, int userCount, int groupCount)
        {
            if (userCount > 0)
            {
                viewModel.UserGroupSummary = string.Format("{0:N0} ", userCount) +
                                             (userCount > 1
                                                 ? LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_USERS_LABEL
                                                 : LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_USER_LABEL);
            }

            if (groupCount > 0)
            {
                viewModel.UserGroupSummary += string.Format(" {0:N0} ", groupCount) + (groupCount > 1
                    ? LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_GROUPS_LABEL
                    : LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_GROUP_LABEL);
            }

            // This is appended even when both counts are zero, leaving a leading space followed by
            // the permissions label.
            viewModel.UserGroupSummary +=
                " " + LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_W_PERMISSIONS_LABEL;
        }

        /// <summary>
        /// Workspaces fall to the default branch and report public.
        /// </summary>
        private static WSecurityType GetDefaultSecurity(IWObject wObject)
        {
            switch (wObject)
            {
                case IWDocument document:
                    return ToWSecurityType(document.DefaultSecurity);
                case IWFolder folder:
                    return ToWSecurityType(folder.DefaultSecurity);
                default:
                    return WSecurityType.kWSecurityTypePublic;
            }
        }

        /// <summary>
        /// Falls back to a new WCaptionInfos when the server has no captions or the object is of
        /// another kind, so the result is never null.
        /// </summary>
        private static IWCaptionInfos GetCaptions(IWObject wObject)
        {
            IWCaptionInfos captionInfo = null;
            switch (wObject)
            {
                case IWDocument document:
                    captionInfo = document.Server.Captions;
                    break;
                case IWWorkspace workspace:
                    captionInfo = workspace.Server.Captions;
                    break;
                case IWFolder folder:
                    captionInfo = folder.Server.Captions;
                    break;
            }

            IWCaptionInfos result = captionInfo;

            if (captionInfo == null)
            {
                result = new WCaptionInfos();
            }

            return result;
        }

        /// <summary>
        /// Documents show their description; workspaces and folders show their name.
        /// </summary>
        private static string GetDescription(IWObject wObject)
        {
            switch (wObject)
            {
                case IWDocument document:
                    return document.Description;
                case IWWorkspace workspace:
                    return workspace.Name;
                case IWFolder folder:
                    return folder.Name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Documents label the owner as author; workspaces and folders label it as owner.
        /// </summary>
        private static string GetOwnerTitle(IWObject wObject, IWCaptionInfos captions)
        {
            switch (wObject)
            {
                case IWDocument _:
                    return captions.GetLabelByID(WSProfileAttributeID.imProfileAuthor,
                        LocalizableResources.TOOLTIP_AUTHOR);
                case IWWorkspace _:
                case IWFolder _:
                    return captions.GetLabelByID(WSProfileAttributeID.imProfileOwner,
                        LocalizableResources.IDS_LABEL_OWNER);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Folders supply Owner, while documents and workspaces supply Author.
        /// CreateSecurityViewModel compares this value with the ACL ids.
        /// </summary>
        private static string GetAuthor(IWObject wObject)
        {
            switch (wObject)
            {
                case IWDocument document:
                    return document.Author;
                case IWWorkspace workspace:
                    return workspace.Author;
                case IWFolder folder:
                    return folder.Owner;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A missing owner description attribute yields null through the null-conditional call.
        /// </summary>
        private static string GetAuthorDescription(IWObject wObject)
        {
            switch (wObject)
            {
                case IWDocument document:
                    return document.GetAttributeValueByID(WSProfileAttributeID.imProfileOwnerDescription)?.ToString();
                case IWWorkspace workspace:
                    return workspace.GetAttributeValueByID(WSProfileAttributeID.imProfileOwnerDescription)?.ToString();
                case IWFolder folder:
                    return folder.GetAttributeValueByID(WSProfileAttributeID.imProfileOwnerDescription)?.ToString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Any type other than user is treated as a group. Disabled means a disabled group or a
        /// user not allowed to log on. Initials come from the id when the name is null or empty.
        /// </summary>
        private static AclViewModel ToAclViewModel(IWACL acl)
        {
            return new AclViewModel
            {
                SelectedRight = acl.access,
                UserName = acl.name,
                Description = acl.name,
                Id = acl.id,
                IsGroup = acl.type != "user",
                IsExternal = acl.is_external,
                IsDisabled = acl.type != "user" ? !acl.is_group_enabled : !acl.allow_logon,
                AccessDescription = ToAccessLevelDescription(acl.access_level),
                Initial = string.IsNullOrEmpty(acl.name) ? GetInitials(acl.id) : GetInitials(acl.name)
            };
        }

        /// <summary>
        /// Maps the four known access levels to labels. Any other value, including null, is
        /// returned unchanged.
        /// </summary>
        private static string ToAccessLevelDescription(string rawValue)
        {
            switch (rawValue)
            {
                case "full_access":
                    return LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_FULL_ACCESS_LABEL;
                case "read_write":
                    return LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_R_W_LABEL;
                case "read":
                    return LocalizableResources.NATIVE_FILE_PICKER_SEC_PANEL_R_ONLY_LABEL;
                case "no_access":
                    return LocalizableResources.NATIVE_FILE_PICKER_SEC_NO_ACCESS_LABEL;
                default:
                    return rawValue;
            }
        }
    }
}
