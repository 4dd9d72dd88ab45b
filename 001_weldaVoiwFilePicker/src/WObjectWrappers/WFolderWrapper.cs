/*
 * Wraps an IWFolder, forwarding its properties, attribute calls and profile calls to the wrapped
 * folder while adding a Server reference and a cached Workspace. At construction, a folder with no
 * ServerName gets the server's display name written into it. The Workspace getter looks the
 * workspace up through the server's REST workspace agent, using the folder's Database and
 * Workspace_ID, and caches the wrapped result. WFolderShortcutWrapper inherits all of this and
 * adds the shortcut target members.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.WObjectWrappers
{
    public class WFolderWrapper : IWFolder
    {
        /// <summary>
        /// Backs every forwarded member and is fixed after construction.
        /// </summary>
        private readonly IWFolder _folder;
        /// <summary>
        /// Cache for Workspace; null until a lookup completes without an exception.
        /// </summary>
        private IWWorkspace _workspace;

        /// <summary>
        /// A null folder or server throws ArgumentNullException. The ServerName default is applied
        /// only after both checks pass, so Server is always set when it is read there.
        /// </summary>
        public WFolderWrapper(IWFolder folder, IWWeldaVoServer server)
        {
            _folder = folder ?? throw new ArgumentNullException(nameof(folder));
            Server = server ?? throw new ArgumentNullException(nameof(server));
            // Both null and empty count as missing: "" becomes the server's Display_name, while a
            // non-empty name is kept.
            if (string.IsNullOrEmpty(_folder.ServerName))
            {
                _folder.ServerName = Server.Display_name;
            }
        }

        public string ID
        {
            get => _folder.ID;
            set => _folder.ID = value;
        }
        public string InternalID => _folder.InternalID;
        public WSTypes ObjectType => _folder.ObjectType;
        public WSAccessRights EffectiveRights => _folder.EffectiveRights;
        public string Database
        {
            get => _folder.Database;
            set => _folder.Database = value;
        }
        public IWWeldaVoServer Server { get; }
        public string ServerName
        {
            get => _folder.ServerName;
            set => _folder.ServerName = value;
        }
        public bool HasSameID(IWObject wObject)
        {
            return _folder.HasSameID(wObject);
        }

        public DateTime ActivityDate
        {
            get => _folder.ActivityDate;
            set => _folder.ActivityDate = value;
        }
        public string DefaultSecurity
        {
            get => _folder.DefaultSecurity;
            set => _folder.DefaultSecurity = value;
        }
        public DateTime EditDate
        {
            get => _folder.EditDate;
            set => _folder.EditDate = value;
        }
        public bool Is_External_as_normal
        {
            get => _folder.Is_External_as_normal;
            set => _folder.Is_External_as_normal = value;
        }
        public string Folder_Type
        {
            get => _folder.Folder_Type;
            set => _folder.Folder_Type = value;
        }
        public bool Has_SubFolders
        {
            get => _folder.Has_SubFolders;
            set => _folder.Has_SubFolders = value;
        }
        public bool Has_Documents
        {
            get => _folder.Has_Documents;
            set => _folder.Has_Documents = value;
        }
        public bool Is_Container_Saved_Search
        {
            get => _folder.Is_Container_Saved_Search;
            set => _folder.Is_Container_Saved_Search = value;
        }
        public bool Is_Content_Saved_Search
        {
            get => _folder.Is_Content_Saved_Search;
            set => _folder.Is_Content_Saved_Search = value;
        }
        public bool Is_Hidden
        {
            get => _folder.Is_Hidden;
            set => _folder.Is_Hidden = value;
        }
        public string Owner
        {
            get => _folder.Owner;
            set => _folder.Owner = value;
        }
        public string Owner_Description
        {
            get => _folder.Owner_Description;
            set => _folder.Owner_Description = value;
        }
        public string Parent_ID
        {
            get => _folder.Parent_ID;
            set => _folder.Parent_ID = value;
        }
        /// <summary>
        /// Parent, SubFolders and Contents are returned as the wrapped folder gives them; this
        /// class does not wrap them.
        /// </summary>
        public IWFolder Parent => _folder.Parent;
        public string SubType => _folder.SubType;
        public string View_Type => _folder.View_Type;
        public WSTypes WSType
        {
            get => _folder.WSType;
            set => _folder.WSType = value;
        }
        public string Name
        {
            get => _folder.Name;
            set => _folder.Name = value;
        }
        public string Description
        {
            get => _folder.Description;
            set => _folder.Description = value;
        }
        public string FullEmail
        {
            get => _folder.FullEmail;
            set => _folder.FullEmail = value;
        }

        public IWWorkspace Workspace
        {
            get
            {
                try
                {
                    // Only the first read, or a read after a failed one, calls the REST agent;
                    // later reads return the cached wrapper.
                    if (_workspace == null)
                    {
                        var workspace = Server.RestAgency.WorkspaceAgent.GetWorkspaceProperties(
                            new iwObjects.WObject(_folder.Database, _folder.Workspace_ID));
                        // The result is wrapped and cached directly; any exception from the call
                        // or from the wrapping leaves the cache empty.
                        _workspace = new WWorkspaceWrapper(workspace, Server);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged as Fatal and not rethrown; the getter then returns the
                    // cached value, which is null if no lookup has succeeded.
                    Utilities.Log.PublishException(Utilities.ExceptionType.Fatal,ex);
                }

                return _workspace;
            }
        }

        public string Workspace_ID
        {
            get => _folder.Workspace_ID;
            set => _folder.Workspace_ID = value;
        }
        public string Workspace_Name
        {
            get => _folder.Workspace_Name;
            set => _folder.Workspace_Name = value;
        }
        public IWObjects SubFolders => _folder.SubFolders;
        public IWObjects Contents => _folder.Contents;
        public string HttpLink => _folder.HttpLink;
        public string FullPath  => _folder.FullPath;
        public IWAdditionalProperties AdditionalProperties
        {
            get => _folder.AdditionalProperties;
            set => _folder.AdditionalProperties = value;
        }
        /// <summary>
        /// Attribute calls pass straight through, so their effects and validation come from the
        /// wrapped folder.
        /// </summary>
        public void SetAttributeByID(WSProfileAttributeID Attribute, object pVal)
        {
            _folder.SetAttributeByID(Attribute, pVal);
        }

        public object GetAttributeValueByID(WSProfileAttributeID Attribute)
        {
            return _folder.GetAttributeValueByID(Attribute);
        }

        /// <summary>
        /// GetProfile and ApplyProfile also forward, so a profile applied here changes the wrapped
        /// folder.
        /// </summary>
        public IWProfile GetProfile()
        {
            return _folder.GetProfile();
        }

        public void ApplyProfile(IWProfile profile)
        {
            _folder.ApplyProfile(profile);
        }

        public IWProfile DocumentProfile => _folder.DocumentProfile;
        public string DisplayPath  => _folder.DisplayPath;
    }
}
