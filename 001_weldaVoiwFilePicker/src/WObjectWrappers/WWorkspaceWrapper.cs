/*
 * An adapter that presents a workspace together with a server chosen by the caller. Every member
 * except Server passes straight through to the wrapped workspace, so reads and writes act on that
 * object and the wrapper keeps no copy of its values. Members inherited from the object and folder
 * interfaces are reached through casts to IWObject and IWFolder, while the workspace's own members
 * are called directly. Workspace_ID and Workspace_Name are aliases of this wrapper's ID and Name.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.WObjectWrappers
{
    public class WWorkspaceWrapper : IWWorkspace
    {
        #region private data members

        // encapsulates an IWWorkspace
        private readonly IWWorkspace _workspace;

        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workspace">IWWorkspace object</param>
        /// <param name="server">IWWeldaVoServer</param>
        public WWorkspaceWrapper(IWWorkspace workspace, IWWeldaVoServer server)
        {
            // Both arguments are required and the field is readonly, so no member ever meets a
            // null wrapped object; a null argument throws ArgumentNullException.
            _workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
            Server = server ?? throw new ArgumentNullException(nameof(server));
        }

        #region IWObjects members

        public string ID
        {
            // The cast selects the object-interface member on the same wrapped instance; setting
            // the ID here changes the wrapped workspace's ID.
            get => ((IWObject)_workspace).ID;
            set => ((IWObject)_workspace).ID = value;
        }

        /// <summary>
        /// InternalID, ObjectType and EffectiveRights have no setter on the wrapper and can only be
        /// read.
        /// </summary>
        public string InternalID => ((IWObject)_workspace).InternalID;

        public WSTypes ObjectType => ((IWObject)_workspace).ObjectType;

        public WSAccessRights EffectiveRights => ((IWObject)_workspace).EffectiveRights;

        public string Database
        {
            get => ((IWObject)_workspace).Database;
            set => ((IWObject)_workspace).Database = value;
        }
        /// <summary>
        /// This is the only member that is not forwarded: it returns the server given to the
        /// constructor, which need not match what the wrapped workspace reports.
        /// </summary>
        public IWWeldaVoServer Server { get; }

        /// <summary>
        /// Still read from the wrapped workspace, so it can name a different server than the Server
        /// property.
        /// </summary>
        public string ServerName
        {
            get => ((IWObject)_workspace).ServerName;
            set => ((IWObject)_workspace).ServerName = value;
        }

        /// <summary>
        /// The check is done by the wrapped workspace, so it compares its own ID against the
        /// argument.
        /// </summary>
        public bool HasSameID(IWObject wObject)
        {
            return ((IWObject)_workspace).HasSameID(wObject);
        }

        #endregion


        #region IWFolder members

        /// <summary>
        /// The folder dates, flags and names below are read and written on the wrapped object
        /// through its folder interface.
        /// </summary>
        public DateTime ActivityDate
        {
            get => ((IWFolder)_workspace).ActivityDate;
            set => ((IWFolder)_workspace).ActivityDate = value;
        }

        public string DefaultSecurity
        {
            get => ((IWFolder)_workspace).DefaultSecurity;
            set => ((IWFolder)_workspace).DefaultSecurity = value;
        }

        public DateTime EditDate
        {
            get => ((IWFolder)_workspace).EditDate;
            set => ((IWFolder)_workspace).EditDate = value;
        }

        public bool Is_External_as_normal
        {
            get => ((IWFolder)_workspace).Is_External_as_normal;
            set => ((IWFolder)_workspace).Is_External_as_normal = value;
        }

        public string Folder_Type
        {
            get => ((IWFolder)_workspace).Folder_Type;
            set => ((IWFolder)_workspace).Folder_Type = value;
        }

        public bool Has_SubFolders
        {
            get => ((IWFolder)_workspace).Has_SubFolders;
            set => ((IWFolder)_workspace).Has_SubFolders = value;
        }

        public bool Has_Documents
        {
            get => ((IWFolder)_workspace).Has_Documents;
            set => ((IWFolder)_workspace).Has_Documents = value;
        }

        public bool Is_Container_Saved_Search
        {
            get => ((IWFolder)_workspace).Is_Container_Saved_Search;
            set => ((IWFolder)_workspace).Is_Container_Saved_Search = value;
        }

        public bool Is_Content_Saved_Search
        {
            get => ((IWFolder)_workspace).Is_Content_Saved_Search;
            set => ((IWFolder)_workspace).Is_Content_Saved_Search = value;
        }

        public bool Is_Hidden
        {
            get => ((IWFolder)_workspace).Is_Hidden;
            set => ((IWFolder)_workspace).Is_Hidden = value;
        }

        public string Owner
        {
            get => ((IWFolder)_workspace).Owner;
            set => ((IWFolder)_workspace).Owner = value;
        }

        public string Owner_Description
        {
            get => ((IWFolder)_workspace).Owner_Description;
            set => ((IWFolder)_workspace).Owner_Description = value;
        }

        /// <summary>
        /// A writable string forwarded like the rest, while Parent below is read-only.
        /// </summary>
        public string Parent_ID
        {
            get => ((IWFolder)_workspace).Parent_ID;
            set => ((IWFolder)_workspace).Parent_ID = value;
        }

        /// <summary>
        /// The parent is returned as the wrapped object gives it and is not wrapped with this
        /// server.
        /// </summary>
        public IWFolder Parent => ((IWFolder)_workspace).Parent;

        public string SubType => ((IWFolder)_workspace).SubType;

        public string View_Type => ((IWFolder)_workspace).View_Type;

        public WSTypes WSType
        {
            get => ((IWFolder)_workspace).WSType;
            set => ((IWFolder)_workspace).WSType = value;
        }

        public string Name
        {
            get => ((IWFolder)_workspace).Name;
            set => ((IWFolder)_workspace).Name = value;
        }

        public string Description
        {
            get => ((IWFolder)_workspace).Description;
            set => ((IWFolder)_workspace).Description = value;
        }

        public string FullEmail
        {
            get => ((IWFolder)_workspace).FullEmail;
            set => ((IWFolder)_workspace).FullEmail = value;
        }

        /// <summary>
        /// Returns the wrapped folder's own Workspace value, not this wrapper.
        /// </summary>
        public IWWorkspace Workspace => ((IWFolder)_workspace).Workspace;
        /// <summary>
        /// An alias of ID, so setting it also changes the wrapped workspace's ID.
        /// </summary>
        public string Workspace_ID
        {
            get => ID;
            set => ID = value;
        }

        /// <summary>
        /// An alias of Name; a change made through either one is seen by both.
        /// </summary>
        public string Workspace_Name
        {
            get => Name;
            set => Name = value;
        }

        /// <summary>
        /// Subfolders and contents come back as the wrapped workspace returns them and are not
        /// wrapped with this wrapper's server.
        /// </summary>
        public IWObjects SubFolders => ((IWFolder)_workspace).SubFolders;

        public IWObjects Contents => ((IWFolder)_workspace).Contents;
        public string HttpLink => ((IWFolder)_workspace).HttpLink;
        
        public string FullPath => ((IWFolder)_workspace).FullPath;

        /// <summary>
        /// Assigning replaces the additional properties on the wrapped workspace itself.
        /// </summary>
        public IWAdditionalProperties AdditionalProperties
        {
            get => ((IWFolder)_workspace).AdditionalProperties;
            set => ((IWFolder)_workspace).AdditionalProperties = value;
        }

        /// <summary>
        /// Attribute writes go straight to the wrapped workspace; the wrapper caches nothing, so a
        /// later GetAttributeValueByID reads from the same object.
        /// </summary>
        public void SetAttributeByID(WSProfileAttributeID Attribute, object pVal)
        {
            ((IWFolder)_workspace).SetAttributeByID(Attribute, pVal);
        }

        public object GetAttributeValueByID(WSProfileAttributeID Attribute)
        {
            return ((IWFolder)_workspace).GetAttributeValueByID(Attribute);
        }

        /// <summary>
        /// GetProfile and ApplyProfile both act on the wrapped workspace's profile.
        /// </summary>
        public IWProfile GetProfile()
        {
            return ((IWFolder)_workspace).GetProfile();
        }

        public void ApplyProfile(IWProfile profile)
        {
            ((IWFolder)_workspace).ApplyProfile(profile);
        }

        /// <summary>
        /// DocumentProfile and DisplayPath have only getters, so the wrapper gives no way to change
        /// them.
        /// </summary>
        public IWProfile DocumentProfile => ((IWFolder)_workspace).DocumentProfile;
        public string DisplayPath => ((IWFolder)_workspace).DisplayPath;

        #endregion

        #region IWWorkspace members
        /// <summary>
        /// From here on, workspace members are called on the field directly, without a cast.
        /// </summary>
        public string Author
        {
            get => _workspace.Author;
            set => _workspace.Author = value;
        }

        public string Class
        {
            get => _workspace.Class;
            set => _workspace.Class = value;
        }

        public DateTime CreateDate
        {
            get => _workspace.CreateDate;
            set => _workspace.CreateDate = value;
        }

        public string Custom1
        {
            get => _workspace.Custom1;
            set => _workspace.Custom1 = value;
        }

        public string Custom2
        {
            get => _workspace.Custom2;
            set => _workspace.Custom2 = value;
        }

        public string Custom3
        {
            get => _workspace.Custom3;
            set => _workspace.Custom3 = value;
        }

        public string DocType
        {
            get => _workspace.DocType;
            set => _workspace.DocType = value;
        }

        public long DocNum
        {
            get => _workspace.DocNum;
            set => _workspace.DocNum = value;
        }

        public DateTime FileCreateDate
        {
            get => _workspace.FileCreateDate;
            set => _workspace.FileCreateDate = value;
        }

        public DateTime FileEditDate
        {
            get => _workspace.FileEditDate;
            set => _workspace.FileEditDate = value;
        }

        public bool HasAttachment
        {
            get => _workspace.HasAttachment;
            set => _workspace.HasAttachment = value;
        }

        public bool InUse
        {
            get => _workspace.InUse;
            set => _workspace.InUse = value;
        }

        /// <summary>
        /// The check-out and external flags are forwarded like the rest; setting them changes the
        /// wrapped workspace.
        /// </summary>
        public bool IsCheckedOut
        {
            get => _workspace.IsCheckedOut;
            set => _workspace.IsCheckedOut = value;
        }

        public bool IsExternal
        {
            get => _workspace.IsExternal;
            set => _workspace.IsExternal = value;
        }

        public bool IsHiPaa
        {
            get => _workspace.IsHiPaa;
            set => _workspace.IsHiPaa = value;
        }

        public string IWL
        {
            get => _workspace.IWL;
            set => _workspace.IWL = value;
        }

        public string LastUser
        {
            get => _workspace.LastUser;
            set => _workspace.LastUser = value;
        }

        public string Location
        {
            get => _workspace.Location;
            set => _workspace.Location = value;
        }

        public string Operator
        {
            get => _workspace.Operator;
            set => _workspace.Operator = value;
        }

        public long Size
        {
            get => _workspace.Size;
            set => _workspace.Size = value;
        }

        /// <summary>
        /// The version number, size and retention days are 64-bit values passed through unchanged
        /// in both directions.
        /// </summary>
        public long VersionNumber
        {
            get => _workspace.VersionNumber;
            set => _workspace.VersionNumber = value;
        }

        /// <summary>
        /// Like the other members, it has no logic of its own beyond forwarding to the wrapped
        /// workspace.
        /// </summary>
        public long RetainDays
        {
            get => _workspace.RetainDays;
            set => _workspace.RetainDays = value;
        }

        #endregion
    }
}
