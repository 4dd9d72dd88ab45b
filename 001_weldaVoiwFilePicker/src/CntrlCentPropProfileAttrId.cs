using weldaVo.IWInterfaces;
using System.Resources;

namespace weldaVo.iwFilePicker
{
  /// <summary>
  /// Maps the lower-case profile field keys to WSProfileAttributeID values, so that a key string
  /// can be converted to an attribute id by enum name. Member names are meant to match the key
  /// strings.
  /// </summary>
  public enum CntrlCentPropProfileAttrId
  {
    /// <summary>
    /// description and subject below share one value. Because the enum has duplicate values,
    /// converting a value back to a name may give either member.
    /// </summary>
    name = (int)WSProfileAttributeID.WSPA_DocumentProfile_Name,
    owner = (int)WSProfileAttributeID.WSPA_DocumentProfile_OwnerID,
    owner_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_OwnerDescription,
    is_external = (int)WSProfileAttributeID.WSPA_DocumentProfile_is_external,
    database = (int)WSProfileAttributeID.WSPA_DocumentProfile_DMSID,
    activity_date = (int)WSProfileAttributeID.WSPA_DocumentProfile_ACTIVITY_DATE,
    default_security = (int)WSProfileAttributeID.WSPA_DocumentProfile_DEFAULTSECURITY,
    edit_date = (int)WSProfileAttributeID.WSPA_DocumentProfile_EditDate,
    edit_profile_date = (int)WSProfileAttributeID.WSPA_DocumentProfile_SystemModifyDate,
    description = (int)WSProfileAttributeID.WSPA_DocumentProfile_Description,
    create_date = (int)WSProfileAttributeID.WSPA_DocumentProfile_CreationDate,
    /// <summary>
    /// subclass uses the key "subclass", not "sub_class".
    /// </summary>
    subclass = (int)WSProfileAttributeID.WSPA_DocumentProfile_SUBCLASS_ID,
    subclass_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_SUBCLASS_Description,
    custom1 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom1ID,
    custom1_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM1_DESCRIPTION,
    custom2 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom2ID,
    custom2_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM2_DESCRIPTION,
    custom3 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom3ID,
    custom3_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM3_DESCRIPTION,
    custom4 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom4ID,
    custom4_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM4_DESCRIPTION,
    custom5 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom5ID,
    custom5_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM5_DESCRIPTION,
    custom6 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom6ID,
    custom6_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM6_DESCRIPTION,
    custom7 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom7ID,
    custom7_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM7_DESCRIPTION,
    custom8 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom8ID,
    custom8_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM8_DESCRIPTION,
    custom9 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom9ID,
    custom9_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM9_DESCRIPTION,
    custom10 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom10ID,
    custom10_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM10_DESCRIPTION,
    custom11 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom11ID,
    custom11_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM11_DESCRIPTION,
    custom12 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom12ID,
    custom12_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM12_DESCRIPTION,
    /// <summary>
    /// custom13 to custom28 have no description members, so a "customN_description" key in that
    /// range does not parse to this enum.
    /// </summary>
    custom13 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom13ID,
    custom14 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom14ID,
    custom15 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom15ID,
    custom16 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom16ID,
    custom17 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom17ID,
    custom18 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom18ID,
    custom19 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom19ID,
    custom20 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom20ID,
    custom21 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom21ID,
    custom22 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom22ID,
    custom23 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom23ID,
    custom24 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom24ID,
    custom25 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom25ID,
    custom26 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom26ID,
    custom27 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom27ID,
    custom28 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom28ID,
    custom29 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom29ID,
    custom29_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM29_DESCRIPTION,
    custom30 = (int)WSProfileAttributeID.WSPA_DocumentProfile_Custom30ID,
    custom30_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CUSTOM30_DESCRIPTION,
    subject = (int)WSProfileAttributeID.WSPA_DocumentProfile_Description,
    from = (int)WSProfileAttributeID.WSPA_DocumentProfile_EmailFrom,
    to = (int)WSProfileAttributeID.WSPA_DocumentProfile_EmailTo,
    has_attachment = (int)WSProfileAttributeID.WSPA_DocumentProfile_EmailHasAttachment,
    sent_date = (int)WSProfileAttributeID.WSPA_DocumentProfile_EmailSentDate,
    received_date = (int)WSProfileAttributeID.WSPA_DocumentProfile_EmailReceivedDate,
    workspace_id = (int)WSProfileAttributeID.WSPA_DocumentProfile_WorkspaceID,
    workspace_name = (int)WSProfileAttributeID.WSPA_DocumentProfile_WorkspaceName,
    is_declared = (int)WSProfileAttributeID.WSPA_DocumentProfile_IsDeclared,
    is_checked_out = (int)WSProfileAttributeID.WSPA_DocumentProfile_BEING_EDITED,
    version = (int)WSProfileAttributeID.WSPA_DocumentProfile_VersionId,
    document_number = (int)WSProfileAttributeID.WSPA_DocumentProfile_ObjectId,
    size = (int)WSProfileAttributeID.WSPA_DocumentProfile_DocumentSize,
    last_user = (int)WSProfileAttributeID.WSPA_DocumentProfile_CHECKED_OUT_BY,
    last_user_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_CheckedOutByDescription,
    author = (int)WSProfileAttributeID.WSPA_DocumentProfile_AuthorID,
    author_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_AuthorDescription,
    comment = (int)WSProfileAttributeID.WSPA_DocumentProfile_Comment,
    type = (int)WSProfileAttributeID.WSPA_DocumentProfile_DocTypeID,
    type_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_DocTypeDescription,
    /// <summary>
    /// The leading underscore is needed because class and operator are C# keywords. As a result,
    /// parsing the key "class" or "operator" by name does not find these members.
    /// </summary>
    _class = (int)WSProfileAttributeID.WSPA_DocumentProfile_CLASS_ID,
    class_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_ClassDescription,
    _operator = (int)WSProfileAttributeID.WSPA_DocumentProfile_OperatorId,
    operator_description = (int)WSProfileAttributeID.WSPA_DocumentProfile_OperatorDescription,
    is_archived = (int)WSProfileAttributeID.WSPA_DocumentProfile_IS_ARCHIVED,
    cc = (int)WSProfileAttributeID.WSPA_DocumentProfile_EmailCC,
    bcc = (int)WSProfileAttributeID.WSPA_DocumentProfile_EmailBCC,
    /// <summary>
    /// The key "related_documents" does not appear in ProfileMapping.
    /// </summary>
    related_documents = (int)WSProfileAttributeID.WSPA_DocumentProfile_RelatedDocCount,
    checkout_location = (int)WSProfileAttributeID.WSPA_DocumentProfile_CheckOutLocation,
    email = (int)WSProfileAttributeID.WSPA_DocumentProfile_Email
  }

}
