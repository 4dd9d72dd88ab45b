/*
 * Pairs snake_case profile field names with WSProfileAttributeID values: each member is the cast
 * integer of one attribute, so converting in either direction is a plain cast. Every member except
 * related_documents spells a key also held in ProfileMapping, either directly or through its
 * CUSTOM format strings, once the leading underscore of _class and _operator is dropped.
 * CustomTabToImProfile reuses the custom members.
 */
using weldaVo.IWInterfaces;
using System.Resources;

namespace weldaVo.iwFilePicker
{
  /// <summary>
  /// The values follow WSProfileAttributeID rather than declaration order, so anything that sorts
  /// or iterates by value sees the attribute numbering.
  /// </summary>
  public enum CntrlCentPropProfileAttrId
  {
    /// <summary>
    /// Casting imProfileName to this enum and calling ToString yields name, the same text as
    /// ProfileMapping.NAME.
    /// </summary>
    name = (int)WSProfileAttributeID.imProfileName,
    owner = (int)WSProfileAttributeID.imProfileOwner,
    owner_description = (int)WSProfileAttributeID.imProfileOwnerDescription,
    is_external = (int)WSProfileAttributeID.imProfileIsExternal,
    database = (int)WSProfileAttributeID.imProfileDatabase,
    /// <summary>
    /// The member name and the attribute name differ here (date against AccessTime), as they also
    /// do for edit_profile_date with imProfileEditProfileTime and sent_date with
    /// imProfileEmailSendTime.
    /// </summary>
    activity_date = (int)WSProfileAttributeID.imProfileAccessTime,
    default_security = (int)WSProfileAttributeID.imProfileDefaultSecurity,
    edit_date = (int)WSProfileAttributeID.imProfileEditDate,
    edit_profile_date = (int)WSProfileAttributeID.imProfileEditProfileTime,
    description = (int)WSProfileAttributeID.imProfileDescription,
    create_date = (int)WSProfileAttributeID.imProfileCreateDate,
    subclass = (int)WSProfileAttributeID.imProfileSubClass,
    subclass_description = (int)WSProfileAttributeID.imProfileSubClassDescription,
    custom1 = (int)WSProfileAttributeID.imProfileCustom1,
    custom1_description = (int)WSProfileAttributeID.imProfileCustom1Description,
    custom2 = (int)WSProfileAttributeID.imProfileCustom2,
    custom2_description = (int)WSProfileAttributeID.imProfileCustom2Description,
    custom3 = (int)WSProfileAttributeID.imProfileCustom3,
    custom3_description = (int)WSProfileAttributeID.imProfileCustom3Description,
    custom4 = (int)WSProfileAttributeID.imProfileCustom4,
    custom4_description = (int)WSProfileAttributeID.imProfileCustom4Description,
    custom5 = (int)WSProfileAttributeID.imProfileCustom5,
    custom5_description = (int)WSProfileAttributeID.imProfileCustom5Description,
    custom6 = (int)WSProfileAttributeID.imProfileCustom6,
    custom6_description = (int)WSProfileAttributeID.imProfileCustom6Description,
    custom7 = (int)WSProfileAttributeID.imProfileCustom7,
    custom7_description = (int)WSProfileAttributeID.imProfileCustom7Description,
    custom8 = (int)WSProfileAttributeID.imProfileCustom8,
    custom8_description = (int)WSProfileAttributeID.imProfileCustom8Description,
    custom9 = (int)WSProfileAttributeID.imProfileCustom9,
    custom9_description = (int)WSProfileAttributeID.imProfileCustom9Description,
    custom10 = (int)WSProfileAttributeID.imProfileCustom10,
    custom10_description = (int)WSProfileAttributeID.imProfileCustom10Description,
    custom11 = (int)WSProfileAttributeID.imProfileCustom11,
    custom11_description = (int)WSProfileAttributeID.imProfileCustom11Description,
    custom12 = (int)WSProfileAttributeID.imProfileCustom12,
    custom12_description = (int)WSProfileAttributeID.imProfileCustom12Description,
    /// <summary>
    /// custom13 through custom28 have no _description member, unlike custom1 to custom12, custom29
    /// and custom30.
    /// </summary>
    custom13 = (int)WSProfileAttributeID.imProfileCustom13,
    custom14 = (int)WSProfileAttributeID.imProfileCustom14,
    custom15 = (int)WSProfileAttributeID.imProfileCustom15,
    custom16 = (int)WSProfileAttributeID.imProfileCustom16,
    custom17 = (int)WSProfileAttributeID.imProfileCustom17,
    custom18 = (int)WSProfileAttributeID.imProfileCustom18,
    custom19 = (int)WSProfileAttributeID.imProfileCustom19,
    custom20 = (int)WSProfileAttributeID.imProfileCustom20,
    custom21 = (int)WSProfileAttributeID.imProfileCustom21,
    custom22 = (int)WSProfileAttributeID.imProfileCustom22,
    custom23 = (int)WSProfileAttributeID.imProfileCustom23,
    custom24 = (int)WSProfileAttributeID.imProfileCustom24,
    custom25 = (int)WSProfileAttributeID.imProfileCustom25,
    custom26 = (int)WSProfileAttributeID.imProfileCustom26,
    custom27 = (int)WSProfileAttributeID.imProfileCustom27,
    custom28 = (int)WSProfileAttributeID.imProfileCustom28,
    custom29 = (int)WSProfileAttributeID.imProfileCustom29,
    custom29_description = (int)WSProfileAttributeID.imProfileCustom29Description,
    custom30 = (int)WSProfileAttributeID.imProfileCustom30,
    custom30_description = (int)WSProfileAttributeID.imProfileCustom30Description,
    /// <summary>
    /// subject and description both hold imProfileDescription. A cast from that value cannot tell
    /// them apart, and ToString on it returns only one of the two names, while parsing either
    /// string gives the same value.
    /// </summary>
    subject = (int)WSProfileAttributeID.imProfileDescription,
    from = (int)WSProfileAttributeID.imProfileEmailFrom,
    to = (int)WSProfileAttributeID.imProfileEmailTo,
    has_attachment = (int)WSProfileAttributeID.imProfileHasAttachment,
    sent_date = (int)WSProfileAttributeID.imProfileEmailSendTime,
    received_date = (int)WSProfileAttributeID.imProfileEmailReceivedDate,
    workspace_id = (int)WSProfileAttributeID.imProfileWorkspaceID,
    workspace_name = (int)WSProfileAttributeID.imProfileWorkspaceName,
    is_declared = (int)WSProfileAttributeID.imProfileDeclared,
    is_checked_out = (int)WSProfileAttributeID.imProfileCheckedOut,
    version = (int)WSProfileAttributeID.imProfileVersion,
    document_number = (int)WSProfileAttributeID.imProfileDocNum,
    size = (int)WSProfileAttributeID.imProfileSize,
    last_user = (int)WSProfileAttributeID.imProfileLastUser,
    last_user_description = (int)WSProfileAttributeID.imProfileLastUserDescription,
    author = (int)WSProfileAttributeID.imProfileAuthor,
    author_description = (int)WSProfileAttributeID.imProfileAuthorDescription,
    comment = (int)WSProfileAttributeID.imProfileComment,
    type = (int)WSProfileAttributeID.imProfileType,
    type_description = (int)WSProfileAttributeID.imProfileTypeDescription,
    /// <summary>
    /// The leading underscore is there because class is a C# keyword. ToString therefore gives
    /// _class, not the class key in ProfileMapping, so code matching on text has to map it.
    /// </summary>
    _class = (int)WSProfileAttributeID.imProfileClass,
    class_description = (int)WSProfileAttributeID.imProfileClassDescription,
    /// <summary>
    /// Same keyword rule as _class: ToString gives _operator, while the ProfileMapping key is
    /// operator.
    /// </summary>
    _operator = (int)WSProfileAttributeID.imProfileOperator,
    operator_description = (int)WSProfileAttributeID.imProfileOperatorDescription,
    is_archived = (int)WSProfileAttributeID.imProfileArchived,
    cc = (int)WSProfileAttributeID.imProfileEmailCc,
    bcc = (int)WSProfileAttributeID.imProfileEmailBcc,
    /// <summary>
    /// The only member taken from a WSPA_ attribute rather than an imProfile one, and the only one
    /// whose name has no matching ProfileMapping key.
    /// </summary>
    related_documents = (int)WSProfileAttributeID.WSPA_DocumentProfile_RelatedDocCount,
    checkout_location = (int)WSProfileAttributeID.imProfileCheckoutLocation,
    email = (int)WSProfileAttributeID.imProfileEmail
  }

}
