/*
 * Wraps a document or document shortcut as a grid item and exposes its profile fields as
 * properties. The constructor picks the wrapper type from the object's runtime interface, and the
 * WObject override records the non-shortcut name. Most properties read from and write to that
 * wrapper directly. Convert copies a portable document record attribute by attribute into a new
 * document object, then wraps it through the same constructor.
 */
using System;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.DataGrid
{
    public class CFilePickerDocument : CFilePickerItem, IFilePickerDocument
    {
        private readonly IWDocument _oDoc;

        public CFilePickerDocument(IWWeldaVoServer server, IWObject oWObject)
        {
            // The shortcut case is tested first, so a shortcut gets the shortcut wrapper and sets
            // IsShortCut.
            switch (oWObject)
            {
                case IWDocumentShortcut doc:
                    _oDoc = new WDocumentShortcutWrapper(doc, server);
                    IsShortCut = true;
                    break;
                case IWDocument doc:
                    _oDoc = new WDocumentWrapper(doc, server);
                    break;
                case null:
                    throw new ArgumentNullException("oWObject");
            }
            // Goes through the WObject override below, which sets NonShortCutName from the
            // wrapper.
            WObject = _oDoc;
        }

        public bool CheckedOut { get { return _oDoc.IsCheckedOut; } set { _oDoc.IsCheckedOut = value; } }
        /// <summary>
        /// The version number is cast to int when read.
        /// </summary>
        public int Version { get { return (int)_oDoc.VersionNumber; } set { _oDoc.VersionNumber = value; } }
        public long FileSize { get { return _oDoc.Size; } set { _oDoc.Size = value; } }
        public long DocumentNumber { get { return _oDoc.DocNum; } set { _oDoc.DocNum = value; } }

        public override string Name { get { return _oDoc.Description; } }
        public override string ImageKey
        {
            // Email-type items take their icon key from the email type, through the same mapping
            // CFilePickerEMail uses; all other items use the file extension.
            get { return _oDoc.WSType == WSTypes.WST_Email ? CFilePickerEMail.MapTypeToImageKey(_oDoc.Type) : _oDoc.DocExtension; }
            // The setter ignores the value, because the key is always derived from the wrapped
            // document.
            set { }
        }

        public override string Author { get { return _oDoc.Author; } }
        public override string Description { get { return _oDoc.Description; } }
        /// <summary>
        /// A create date equal to DateTime.MinValue converted to UTC is treated as "no date" and
        /// returned as null. That conversion depends on the machine's time zone.
        /// </summary>
        public override DateTime? CreatedDate { get { return _oDoc.CreateDate == DateTime.MinValue.ToUniversalTime() ? (DateTime?)null : _oDoc.CreateDate; } }
        public override DateTime ModifiedDate { get { return _oDoc.FileModifyDate; } }

        public bool IsDeclared { get { return _oDoc.Is_Declared; } set { _oDoc.Is_Declared = value; } }
        public bool IsArchived { get { return _oDoc.Is_Archived; } set { _oDoc.Is_Archived = value; } }
        public bool IsExternal
        {
            get
            {
                var attributeValue = _oDoc.GetAttributeValueByID(WSProfileAttributeID.imProfileIsExternal);
                // When the attribute is absent, the result is false rather than an exception.
                return attributeValue != null && (bool)attributeValue;
            }
            set { _oDoc.SetAttributeByID(WSProfileAttributeID.imProfileIsExternal, value); }
        }

        public string WorkspaceId { get { return _oDoc.workspace_id; } }
        public string WorkspaceName { get { return _oDoc.workspace_name; } }
        public string Class
        {
            get { return _oDoc.Class; }
        }
        public string SubClass
        {
            get { return _oDoc.SubClass; }
        }

        public DateTime EditProfileDate
        {
            get { return _oDoc.EditProfileTime; }
         }

        public override IWObject WObject { 
            get {
                return base.WObject;
            }
            set {
                base.WObject = value;
                // Clearing WObject also resets NonShortCutName to an empty string.
                if (value == null)
                {
                    NonShortCutName = string.Empty;
                }
                else
                {
                    switch (value)
                    {
                        case IWDocumentShortcut doc:
                            NonShortCutName = doc.Description;
                            break;
                        case IWDocument document:
                            NonShortCutName = document.Description;
                            break;
                        // Objects that are neither shortcuts nor documents get an empty name.
                        default:
                            NonShortCutName = string.Empty;
                            break;
                    }
                }
            } 
        }

        /// <summary>
        /// Builds a new document from a portable record, setting each profile attribute by its ID,
        /// and wraps it in a grid item for the given server.
        /// </summary>
        public static IFilePickerDocument Convert(IWWeldaVoServer server, iwPortable.iwPortableDocument portableDoc)
        {
            var doc = new iwObjects.WDocument();
            doc.SetAttributeByID(WSProfileAttributeID.imProfileAccessTime, portableDoc.activity_date);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, portableDoc.author);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileClass, portableDoc.@class);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCreateDate, portableDoc.create_date);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileComment, portableDoc.comment);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom1, portableDoc.custom1);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom2, portableDoc.custom2);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom3, portableDoc.custom3);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom4, portableDoc.custom4);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom5, portableDoc.custom5);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom6, portableDoc.custom6);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom7, portableDoc.custom7);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom8, portableDoc.custom8);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom9, portableDoc.custom9);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom10, portableDoc.custom10);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom11, portableDoc.custom11);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom12, portableDoc.custom12);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom13, portableDoc.custom13);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom14, portableDoc.custom14);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom15, portableDoc.custom15);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom16, portableDoc.custom16);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom17, portableDoc.custom17);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom18, portableDoc.custom18);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom19, portableDoc.custom19);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom20, portableDoc.custom20);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom21, portableDoc.custom21);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom22, portableDoc.custom22);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom23, portableDoc.custom23);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom24, portableDoc.custom24);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom25, portableDoc.custom25);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom26, portableDoc.custom26);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom27, portableDoc.custom27);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom28, portableDoc.custom28);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom29, portableDoc.custom29);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom30, portableDoc.custom30);

            doc.SetAttributeByID(WSProfileAttributeID.imProfileAuthorDescription, portableDoc.author_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileOperatorDescription, portableDoc.operator_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom1Description, portableDoc.custom1_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom2Description, portableDoc.custom2_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom3Description, portableDoc.custom3_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom4Description, portableDoc.custom4_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom5Description, portableDoc.custom5_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom6Description, portableDoc.custom6_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom7Description, portableDoc.custom7_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom8Description, portableDoc.custom8_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom9Description, portableDoc.custom9_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom10Description, portableDoc.custom10_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom11Description, portableDoc.custom11_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom12Description, portableDoc.custom12_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom29Description, portableDoc.custom29_description);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCustom30Description, portableDoc.custom30_description);

            doc.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, portableDoc.database);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, portableDoc.default_security);
            // The record's name feeds both the description attribute here and the name attribute
            // further down.
            doc.SetAttributeByID(WSProfileAttributeID.imProfileDescription, portableDoc.name);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileDocNum, portableDoc.document_number);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, portableDoc.edit_date);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileEditProfileTime, portableDoc.edit_profile_date);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileExtension, portableDoc.@extension);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileFileCreateDate, portableDoc.file_create_date);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileFileEditDate, portableDoc.file_edit_date);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileHasAttachment, portableDoc.has_attachment);
            // The ID is URL-decoded first and then passed to StripLeadingBang, so an encoded id is
            // decoded before the leading-bang check runs.
            doc.ID = iwPortable.iwPortableDataModel.StripLeadingBang(System.Net.WebUtility.UrlDecode(portableDoc.id));
            doc.SetAttributeByID(WSProfileAttributeID.imProfileInUse, portableDoc.in_use);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileCheckedOut, portableDoc.is_checked_out);
            doc.IsHiPaa = portableDoc.is_hipaa;
            doc.IsMostRecentActivity = portableDoc.is_most_recent_activity;
            doc.IWL = portableDoc.iwl;
            doc.SetAttributeByID(WSProfileAttributeID.imProfileLastUser, portableDoc.last_user);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileName, portableDoc.name);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileOperator, portableDoc.@operator);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileSize, portableDoc.size);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileSubClass, portableDoc.subclass);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileType, portableDoc.type);
            doc.SetAttributeByID(WSProfileAttributeID.imProfileVersion, portableDoc.version);
            doc.workspace_id = portableDoc.workspace_id;
            doc.workspace_name = portableDoc.workspace_name;
            // The type is set to document, so Name and ImageKey treat the converted item as a
            // document.
            doc.WSType = WSTypes.WSTypes_Document;
          
            // Passed to the constructor, which selects the wrapper by matching the object's
            // interfaces.
            return new CFilePickerDocument(server, doc);
        }

    }
}
