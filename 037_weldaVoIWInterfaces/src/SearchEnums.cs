/*
 * Declares three enums whose members have no explicit values, so each member takes its position
 * from 0 upward. Reordering or inserting a member changes the number of every member after it.
 */
namespace weldaVo.IWInterfaces
{
    /// <summary>Attributes of a folder search.</summary>
    public enum WFolderSearchAttributeID
    {
        /// <summary>
        /// Numbered by position: wscSearchAttributeAnywhere is 0, wscSearchAttributeName is 3 and
        /// wscSearchAttributeType is 7.
        /// </summary>
        wscSearchAttributeAnywhere,
        wscSearchAttributeEmail,
        wscSearchAttributeLimit,
        wscSearchAttributeName,
        wscSearchAttributeOffset,
        wscSearchAttributeSubtype,
        wscSearchAttributeTotal,
        wscSearchAttributeType,
    }

    /// <summary>Attributes of a workspace search.</summary>
    public enum WWorkspaceSearchAttributeID
    {
        /// <summary>
        /// Numbered by position: WSSearchAttr_AdditionalFields is 0 and WSSearchAttr_Version is 44.
        /// </summary>
        WSSearchAttr_AdditionalFields,
        WSSearchAttr_Anywhere,
        WSSearchAttr_Author,
        WSSearchAttr_CheckedOut,
        WSSearchAttr_Comment,
        /// <summary>
        /// The custom members are ordered as text, so WSSearchAttr_Custom1 is 5 and
        /// WSSearchAttr_Custom10 is 6. These numbers differ from the WCustomAttributType values.
        /// </summary>
        WSSearchAttr_Custom1,
        WSSearchAttr_Custom10,
        WSSearchAttr_Custom11,
        WSSearchAttr_Custom12,
        WSSearchAttr_Custom13,
        WSSearchAttr_Custom14,
        WSSearchAttr_Custom15,
        WSSearchAttr_Custom16,
        /// <summary>
        /// By position, WSSearchAttr_Custom2 is 13, WSSearchAttr_Custom29 is 14 and
        /// WSSearchAttr_Custom30 is 16.
        /// </summary>
        WSSearchAttr_Custom2,
        WSSearchAttr_Custom29,
        WSSearchAttr_Custom3,
        WSSearchAttr_Custom30,
        WSSearchAttr_Custom4,
        WSSearchAttr_Custom5,
        WSSearchAttr_Custom6,
        WSSearchAttr_Custom7,
        WSSearchAttr_Custom8,
        WSSearchAttr_Custom9,
        WSSearchAttr_DocEditDate,
        WSSearchAttr_DocNum,
        WSSearchAttr_EmailOnly,
        WSSearchAttr_ExcludeEmails,
        WSSearchAttr_FileType,
        WSSearchAttr_HasAttachements,
        WSSearchAttr_InUse,
        WSSearchAttr_IsMine,
        WSsearchAttr_Language,
        WSSearchAttr_LastUser,
        WSSearchAttr_Limit,
        WSSearchAttr_Name,
        WSSearchAttr_Offset,
        WSSearchAttr_Operator,
        WSSearchAttr_Owner,
        WSSearchAttr_ReceivedDate,
        WSSearchAttr_Recipient,
        WSSearchAttr_Sender,
        WSSearchAttr_Subject,
        WSSearchAttr_Total,
        WSSearchAttr_Type,
        WSSearchAttr_Version,
    }

    /// <summary>Categories of configuration files on the server.</summary>
    public enum ConfigFileCategory
    {
        /// <summary>
        /// EmailTemplate is 0 and OfficeConfig is 1.
        /// </summary>
        EmailTemplate,
        OfficeConfig,
    }
}
