/*
 * The profile of a document in the store. It extends IWObject with profile fields, check-out
 * state, version data, virtual-document flags and operations. Any profile field can also be read
 * and written generically by WSProfileAttributeID. IsAttributeValueChanged, Track_Change and
 * ResetTrackChanges deal with which attributes have changed. IsOperationAllowed tests an
 * IWEnumFileOperation against the document, and Clone either copies another document into this one
 * or returns a new copy.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A document: its profile, versions, check-out state and operations.</summary>
    public interface IWDocument : IWObject
    {
        string Author { get; set; }
        string Class { get; set; }
        string SubClass { get; set; }
        DateTime Activity_Date { get; set; }
        DateTime CreateDate { get; set; }
        DateTime EditDate { get; set; }
        /// <summary>
        /// FileCreateDate is get-only here, while the other dates can also be set.
        /// </summary>
        DateTime FileCreateDate { get; }
        DateTime FileModifyDate { get; set; }
        DateTime EditProfileTime { get; set; }
        string Custom1 { get; set; }
        string Custom2 { get; set; }
        string DefaultSecurity { get; set; }
        IWACLs documentSecurity { get; set; }
        string Description { get; set; }
        long DocNum { get; set; }
        string DocExtension { get; set; }
        bool HasAttachment { get; set; }
        string Hash { get; set; }
        bool Indexable { get; set; }
        bool InUse { get; set; }
        string in_use_by { get; set; }
        bool IsCheckedOut { get; set; }
        bool Is_Archived { get; set; }
        bool Is_Declared { get; set; }
        bool IsHiPaa { get; set; }
        /// <summary>
        /// IsLatest is an int and Latest is a string, so the two are not interchangeable.
        /// </summary>
        int IsLatest { get; set; }
        bool IsMostRecentActivity { get; set; }
        string IWL { get; set; }
        string LastUser { get; set; }
        string Latest { get; set; }
        string Operator { get; set; }
        long Size { get; set; }
        string content_type { get; set; }
        string Type { get; set; }
        string NativeType { get; set; }
        int NativeTypeIndex { get; set; }
        long VersionNumber { get; set; }
        string VirtualID { get; set; }
        /// <summary>
        /// This is get-only, as are IsOnlineVirtual and IsOfflineVirtual, while IsVirtual can be
        /// set.
        /// </summary>
        IWEnumVirtualDocumentType VirtualDocumentType { get; }
        bool IsOnlineVirtual { get; }
        bool IsOfflineVirtual { get; }
        /// <summary>
        /// Workspace returns the object and has no setter, while workspace_id and workspace_name
        /// are settable strings.
        /// </summary>
        IWWorkspace Workspace { get; }
        string workspace_id { get; set; }
        string workspace_name { get; set; }
        WSTypes WSType { get; set; }
        IWAdditionalProperties AdditionalProperties { get; set; }
        IWOptionKeys Operations { get; set; }
        bool IsVirtual { get; set; }
        string FilePath { get; set; }
        string Parent_ID { get; set; }
        string checkout_path { get; set; }
        string checkout_location { get; set; }
        DateTime checkout_due_date { get; set; }
        DateTime checkout_date { get; set; }
        string checkout_comments { get; set; }
        /// <summary>
        /// Track_Change has a setter only, so its current value cannot be read back through this
        /// interface.
        /// </summary>
        bool Track_Change { set; }
        /// <summary>
        /// RequiredFields is an array of attribute ids that can be read and set.
        /// MissedRequiredFields is a separate get-only flag.
        /// </summary>
        WSProfileAttributeID[] RequiredFields { get; set; }
        IWEnumDocumentType DocumentType { get; set; }
        string HttpLink { get; }
        bool IsDocumentCheckedOutByMe { get; }
        bool IsDocumentCheckedOutByMeAtThisDevice { get; }
        bool IsCheckedout2CurrentLocation { get; }
        void ResetTrackChanges();
        void SetAttributeByID(WSProfileAttributeID Attribute, object pVal);
        object GetAttributeValueByID(WSProfileAttributeID Attribute);
        bool IsAttributeValueChanged(WSProfileAttributeID Attribute);
        bool IsOperationAllowed(IWEnumFileOperation op);
        /// <summary>
        /// Same check as the one-argument overload, with skipDeclaredCheck added as a flag.
        /// </summary>
        bool IsOperationAllowed(IWEnumFileOperation op, bool skipDeclaredCheck);
        /// <summary>
        /// This overload takes another document and returns nothing. The overload below takes no
        /// argument and returns an IWDocument.
        /// </summary>
        void Clone(IWDocument wDoc);
        IWDocument Clone();
        bool MakeOffline();
        bool HasWorkSiteLink { get; }
        bool IsCompoundFile { get; }
        string New_CheckoutPath { get; set; }
        /// <summary>
        /// The name is kept as it stands; this member takes another document as its source.
        /// </summary>
        void InheritiMangeLink(IWDocument wDoc);
        bool MissedRequiredFields { get; }
        /// <summary>
        /// Like UpdateEnumFileType below, this takes a second document as input.
        /// </summary>
        void UpdatePropertyByProfile(IWDocument wDoc);
        void UpdateEnumFileType(IWDocument wDoc);
        /// <summary>
        /// Returns a bool, as SetAsNormalDocument below does.
        /// </summary>
        bool SetAsWorkOleLinkDocument();
        bool SetAsNormalDocument();
    }
}
