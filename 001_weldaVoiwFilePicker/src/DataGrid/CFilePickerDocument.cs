using System;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.DataGrid
{
    public class CFilePickerDocument : CFilePickerItem, IFilePickerDocument
    {
        private readonly IWDocument _oDoc;

        /// <summary>
        /// The shortcut case must stay before the IWDocument case so a shortcut gets the shortcut
        /// wrapper and the IsShortCut flag even if it would also match IWDocument. A non-null
        /// object of any other type matches no case and leaves _oDoc and WObject null.
        /// </summary>
        public CFilePickerDocument(IWWeldaVoServer server, IWObject oWObject)
        {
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
            // This goes through the overridden WObject setter, which also fills NonShortCutName
            // from the wrapped Description.
            WObject = _oDoc;
        }

        public bool CheckedOut { get { return _oDoc.IsCheckedOut; } }
        /// <summary>
        /// VersionNumber is narrowed to int.
        /// </summary>
        public int Version { get { return (int)_oDoc.VersionNumber; } }
        public long FileSize { get { return _oDoc.Size; } }
        public long DocumentNumber { get { return _oDoc.DocNum; } }

        public override string Name { get { return _oDoc.Description; } }
        public override string ImageKey
        {
            // Items typed as e-mail take their icon from the e-mail type mapping, and all others
            // use the file extension. Assignments are ignored.
            get { return _oDoc.WSType == WSTypes.wsTYPE_EMAIL ? CFilePickerEMail.MapTypeToImageKey(_oDoc.Type) : _oDoc.DocExtension; }
            set { }
        }

        public override string Author { get { return _oDoc.Author; } }
        public override string Description { get { return _oDoc.Description; } }
        /// <summary>
        /// A CreateDate equal to DateTime.MinValue in UTC means no date and is reported as null.
        /// </summary>
        public override DateTime? CreatedDate { get { return _oDoc.CreateDate == DateTime.MinValue.ToUniversalTime() ? (DateTime?)null : _oDoc.CreateDate; } }
        public override DateTime ModifiedDate { get { return _oDoc.FileModifyDate; } }

        public bool IsDeclared { get { return _oDoc.Is_Declared; } }
        public bool IsArchived { get { return _oDoc.Is_Archived; } }
        public bool IsExternal
        {
            get
            {
                var attributeValue = _oDoc.GetAttributeValueByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_OTHER_IS_EXTERNAL);
                // A missing attribute counts as false. A non-null value is cast to bool directly
                // and throws if it is any other type.
                return attributeValue != null && (bool)attributeValue;
            }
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
            // A null value or an object that is neither a shortcut nor a document leaves
            // NonShortCutName empty.
            set {
                base.WObject = value;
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
                        default:
                            NonShortCutName = string.Empty;
                            break;
                    }
                }
            } 
        }

        /// <summary>
        /// This builds a document object from a portable record and wraps it. WSType is always
        /// document, so the icon comes from the extension and never from the e-mail mapping.
        /// </summary>
        public static IFilePickerDocument Convert(IWWeldaVoServer server, iwPortable.iwPortableDocument portableDoc)
        {
            var doc = new iwObjects.WDocument();
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_ACTIVITY_DATE, portableDoc.activity_date);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_AUTHOR, portableDoc.author);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_CLASS, portableDoc.@class);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_CREATE_DATE, portableDoc.create_date);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_COMMENT, portableDoc.comment);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_ONE, portableDoc.custom1);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWO, portableDoc.custom2);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_THREE, portableDoc.custom3);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_FOUR, portableDoc.custom4);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_FIVE, portableDoc.custom5);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_SIX, portableDoc.custom6);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_SEVEN, portableDoc.custom7);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_EIGHT, portableDoc.custom8);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_NINE, portableDoc.custom9);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TEN, portableDoc.custom10);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_ELEVEN, portableDoc.custom11);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWELVE, portableDoc.custom12);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_THIRTEEN, portableDoc.custom13);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_FOURTEEN, portableDoc.custom14);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_FIFTEEN, portableDoc.custom15);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_SIXTEEN, portableDoc.custom16);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_SEVENTEEN, portableDoc.custom17);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_EIGHTEEN, portableDoc.custom18);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_NINETEEN, portableDoc.custom19);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY, portableDoc.custom20);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_ONE, portableDoc.custom21);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_TWO, portableDoc.custom22);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_THREE, portableDoc.custom23);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_FOUR, portableDoc.custom24);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_FIVE, portableDoc.custom25);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_SIX, portableDoc.custom26);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_SEVEN, portableDoc.custom27);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_EIGHT, portableDoc.custom28);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_NINE, portableDoc.custom29);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_THIRTY, portableDoc.custom30);

            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_AUTHOR_DESCRIPTION, portableDoc.author_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_OPERATOR_DESCRIPTION, portableDoc.operator_description);
            // Description values are copied only for custom1 to custom12, custom29 and custom30.
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_ONE_DESCRIPTION, portableDoc.custom1_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWO_DESCRIPTION, portableDoc.custom2_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_THREE_DESCRIPTION, portableDoc.custom3_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_FOUR_DESCRIPTION, portableDoc.custom4_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_FIVE_DESCRIPTION, portableDoc.custom5_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_SIX_DESCRIPTION, portableDoc.custom6_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_SEVEN_DESCRIPTION, portableDoc.custom7_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_EIGHT_DESCRIPTION, portableDoc.custom8_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_NINE_DESCRIPTION, portableDoc.custom9_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TEN_DESCRIPTION, portableDoc.custom10_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_ELEVEN_DESCRIPTION, portableDoc.custom11_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWELVE_DESCRIPTION, portableDoc.custom12_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_TWENTY_NINE_DESCRIPTION, portableDoc.custom29_description);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_GENERAL_THIRTY_DESCRIPTION, portableDoc.custom30_description);

            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_DATABASE, portableDoc.database);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_DEFAULT_SECURITY, portableDoc.default_security);
            // The portable name feeds both DESCRIPTION and NAME, so Name and Description both show
            // it.
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_DESCRIPTION, portableDoc.name);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_DOC_NUMBER, portableDoc.document_number);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_EDIT_DATE, portableDoc.edit_date);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_EDIT_PROFILE_DATE, portableDoc.edit_profile_date);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_EXTENSION, portableDoc.@extension);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_FILE_CREATE_DATE, portableDoc.file_create_date);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_FILE_EDIT_DATE, portableDoc.file_edit_date);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_HAS_ATTACHMENT, portableDoc.has_attachment);
            // The id is URL-decoded before StripLeadingBang runs, so that method sees decoded text
            // and not percent-encoded text.
            doc.ID = iwPortable.iwPortableDataModel.StripLeadingBang(System.Net.WebUtility.UrlDecode(portableDoc.id));
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_DOCUMENT_STATUS, portableDoc.in_use);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_CHECKED_OUT, portableDoc.is_checked_out);
            doc.IsHiPaa = portableDoc.is_hipaa;
            doc.IsMostRecentActivity = portableDoc.is_most_recent_activity;
            doc.IWL = portableDoc.iwl;
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_LAST_USER, portableDoc.last_user);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_NAME, portableDoc.name);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_OPERATOR, portableDoc.@operator);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_SIZE, portableDoc.size);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_SUBCLASS, portableDoc.subclass);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_TYPE, portableDoc.type);
            doc.SetAttributeByID(WSProfileAttributeID.wsPROFILE_ATTRIBUTE_VERSION, portableDoc.version);
            doc.workspace_id = portableDoc.workspace_id;
            doc.workspace_name = portableDoc.workspace_name;
            doc.WSType = WSTypes.wsTYPE_DOCUMENT;
          
            // This goes through the constructor's IWDocument case, so IsShortCut stays false.
            return new CFilePickerDocument(server, doc);
        }

    }
}
