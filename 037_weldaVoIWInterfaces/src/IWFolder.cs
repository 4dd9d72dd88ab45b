/*
 * A folder in the store. It extends IWObject with profile fields, flags for sub-folders,
 * documents, saved searches and hidden state, and links to its parent, workspace, sub-folders and
 * contents. Attributes can be read and written one at a time by WSProfileAttributeID. A whole
 * profile can be taken with GetProfile or applied with ApplyProfile.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A folder: its properties, parent, sub-folders and contents.</summary>
    public interface IWFolder : IWObject
    {
        DateTime ActivityDate { get; set; }
        string DefaultSecurity { get; set; }
        DateTime EditDate { get; set; }
        bool Is_External_as_normal { get; set; }
        string Folder_Type { get; set; }
        bool Has_SubFolders { get; set; }
        bool Has_Documents { get; set; }
        bool Is_Container_Saved_Search { get; set; }
        bool Is_Content_Saved_Search { get; set; }
        bool Is_Hidden { get; set; }
        string Owner { get; set; }
        string Owner_Description { get; set; }
        /// <summary>
        /// Parent_ID is a settable string, while Parent returns the folder object and is get-only.
        /// </summary>
        string Parent_ID { get; set; }
        IWFolder Parent { get; }
        string SubType { get; }
        string View_Type { get; }
        WSTypes WSType { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string FullEmail { get; set; }
        IWWorkspace Workspace { get; }
        string Workspace_ID { get; set; }
        string Workspace_Name { get; set; }
        /// <summary>
        /// SubFolders and Contents are both returned as IWObjects lists and have no setters.
        /// </summary>
        IWObjects SubFolders { get; }
        IWObjects Contents { get; }
        string HttpLink { get; }
        string FullPath { get; }
        IWAdditionalProperties AdditionalProperties { get; set; }
        void SetAttributeByID(WSProfileAttributeID Attribute, object pVal);
        object GetAttributeValueByID(WSProfileAttributeID Attribute);
        /// <summary>
        /// GetProfile returns an IWProfile, which is the type ApplyProfile takes, so one folder's
        /// profile can be passed to another's ApplyProfile.
        /// </summary>
        IWProfile GetProfile();
        void ApplyProfile(IWProfile profile);
        IWProfile DocumentProfile { get; }
        string DisplayPath { get; }
    }
}
