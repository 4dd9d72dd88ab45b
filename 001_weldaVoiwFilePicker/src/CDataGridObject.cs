using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// Contains the own properties and other WKObject properties of one item which is shown in the filepicker datagrid and session tab datagrid.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CDataGridObject : BindableSource
    {
        /// <summary>
        /// Field for workspace shortcut.
        /// </summary>
        private readonly IFilePickerWorkSpace _oWorkspace;

        /// <summary>
        /// Field for folder.
        /// </summary>
        private readonly IFilePickerFolder _oFolder;

        /// <summary>
        /// Field for document.
        /// </summary>
        private readonly IFilePickerDocument _oDoc;

        /// <summary>
        /// Field for Email.
        /// </summary>
        private readonly IFilePickerEMail _oEMail;

        /// <summary>
        /// Field of the WKObject.
        /// </summary>
        private readonly IFilePickerItem _oItem;

        /// <summary>
        /// Field of inheritSecurityStr of the WKObject.
        /// </summary>
        private const string inheritSecurityStr = "inherit";

        /// <summary>
        /// Constructor of the CDataGridObject.
        /// </summary>
        /// <param name="oItem">The iwWorkspaceShortcut.</param>
        public CDataGridObject(IFilePickerItem oItem)
        {
            // The item is cast once to each specialised interface. At most the matching cast is
            // non-null, and every property below picks its source from these fields.
            _oItem = oItem;
            _oWorkspace = oItem as IFilePickerWorkSpace;
            _oFolder = oItem as IFilePickerFolder;
            _oDoc = oItem as IFilePickerDocument;
            _oEMail = oItem as IFilePickerEMail;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        public IFilePickerItem Item => _oItem;

        /// <summary>
        /// Gets the workspace name.
        /// </summary>
        public string WORKSPACENAME
        {
            get
            {
                // The checks run in a fixed order: workspace, then folder, then document. An item
                // that implements several of these interfaces takes the first match.
                if (_oWorkspace != null)
                {
                    return _oWorkspace.Name;
                }

                if (_oFolder != null)
                {
                    return _oFolder.WorkspaceName;
                }

                if (_oDoc != null)
                {
                    return _oDoc.WorkspaceName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the target database.
        /// </summary>
        public string DATABASE
        {
            get
            {
                // A shortcut reports the database of its target rather than the database it is
                // stored in.
                var oWObjectShortcut = _oItem?.WObject as IWObjectShortcut;

                if (oWObjectShortcut != null)
                {
                    return oWObjectShortcut.TargetDatabase;
                }

                return _oItem?.WObject?.Database;
            }
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        public string ID
        {
            get
            {
                if (_oWorkspace != null)
                {
                    return _oWorkspace.ID;
                }

                if (_oFolder != null)
                {
                    return _oFolder.WObject?.ID;
                }

                if (_oDoc != null)
                {
                    return _oDoc.WObject?.ID;
                }

                // A client is recognised by its object type, and the cast assumes the wrapper is
                // always WClientWrapper. Any other client implementation would give a null
                // reference here.
                if (_oItem?.WObject != null && _oItem.WObject.ObjectType == WSTypes.WST_Client)
                {
                    var wClientWrapper = _oItem.WObject as WClientWrapper;
                    return wClientWrapper.ID;
                }

                return string.Empty;
            }

            // Only workspaces accept a new ID. For every other item type the set is silently
            // ignored.
            set
            {
                if (_oWorkspace != null)
                {
                    _oWorkspace.ID = value;
                }
            }
        }

        /// <summary>
        /// Gets the name of the workspace.
        /// </summary>
        public string NAME
        {
            get => _oItem.Name;

            set => _oItem.Name = value;
        }

        /// <summary>
        /// Gets the image key for document Shortcut.
        /// </summary>
        /// <returns>Returns the image key for document Shortcut.</returns>
        private string GetDocumentShortcutImageKey()
        {
            // A document shortcut whose target is an email uses the email icon mapping of its
            // target type. Otherwise the icon key is taken from the description's extension.
            if (_oItem.WObject is IWDocumentShortcut wDocumentShortcut &&
                wDocumentShortcut.TargetWStype == WSTypes.WST_Email)
            {
                return CFilePickerEMail.MapTypeToImageKey(wDocumentShortcut.TargetType);
            }
            else
            {
                // The text after the last dot, upper-cased, becomes the key. For example,
                // "Report.pdf" gives "PDF" and "notes." keeps the item's own key. Such keys reach
                // the default branch of IMAGEKEYIMAGESOURCE.
                if (!string.IsNullOrWhiteSpace(_oItem.Description) && _oItem.Description.Contains("."))
                {
                    string[] arrays = _oItem.Description.Split('.');
                    if (arrays.Length > 1)
                    {
                        if (arrays[arrays.Length - 1].Trim() == string.Empty)
                        {
                            return _oItem.ImageKey;
                        }
                        else
                        {
                            return arrays[arrays.Length - 1].ToUpper();
                        }
                    }
                    else
                    {
                        return _oItem.ImageKey;
                    }
                }
                else
                {
                    return _oItem.ImageKey;
                }
            }
        }

        /// <summary>
        /// Gets the image key for Folder Shortcut.
        /// </summary>
        /// <returns>Returns the image key for Folder Shortcut.</returns>
        private string GetFolderShortcutImageKey()
        {
            // The empty icon is used only when the shortcut reports neither documents nor
            // subfolders.
            if (_oItem.WObject is IWFolderShortcut wFolderShortcut && !wFolderShortcut.Has_Documents &&
                !wFolderShortcut.Has_SubFolders)
            {
                return "imFolderEmptyShortcut";
            }

            return "imFolderShortcut";
        }

        /// <summary>
        /// Gets the image key for Folder.
        /// </summary>
        /// <returns>Returns the image key for Folder.</returns>
        private string GetFolderImageKey()
        {
            if (_oItem.WObject is IWFolder wFolder)
            {
                // Search folders always keep the item's own key. The empty-folder and own-security
                // icons apply only to ordinary folders.
                if (wFolder.Folder_Type != "search")
                {
                    if (!wFolder.Has_Documents && !wFolder.Has_SubFolders)
                    {
                        // A folder whose default security is anything other than "inherit" gets
                        // the key-marked variant. The empty test is checked first, so an empty
                        // folder with its own security gets the empty-with-key icon.
                        if (wFolder.DefaultSecurity != inheritSecurityStr)
                        {
                            return "imFolderEmptyNotInheritSecurity";
                        }

                        return "imFolderEmpty";
                    }

                    if (wFolder.DefaultSecurity != inheritSecurityStr)
                    {
                        return "imFolderNotInheritSecurity";
                    }

                    return _oItem.ImageKey;
                }

                return _oItem.ImageKey;
            }

            return _oItem.ImageKey;
        }

        /// <summary>
        /// Gets the image key for Tab folder.
        /// </summary>
        /// <returns>Returns the image key for Tab folder.</returns>
        private string GetTabImageKey()
        {
            if (_oItem.WObject is IWFolder wObject)
            {
                // Tabs show the key-marked icon whenever their default security is not "inherit",
                // whether or not they are empty.
                if (wObject.DefaultSecurity != inheritSecurityStr)
                {
                    return "imTabNotInheritSecurity";
                }
                else
                {
                    return _oItem.ImageKey;
                }
            }
            else
            {
                return _oItem.ImageKey;
            }
        }

        /// <summary>
        /// Gets or sets the key of the image.
        /// </summary>
        public string ImageKey
        {
            get
            {
                if (_oItem.WObject == null)
                {
                    return _oItem.ImageKey;
                }

                // The object type overrides the item's stored key for shortcuts, folders, shared
                // folders and tabs. Every other type keeps the stored key.
                switch (_oItem.WObject.ObjectType)
                {
                    case WSTypes.WST_WORKSPACE_SHORTCUT:
                        return _oItem.ImageKey;
                    case WSTypes.WST_FOLDER_SHORTCUT:
                        return GetFolderShortcutImageKey();
                    case WSTypes.WSTypes_DocumentShortcut: //included search results virtual folder case
                        return GetDocumentShortcutImageKey();
                    case WSTypes.WST_FOLDER: //included search virtual folder case
                        return GetFolderImageKey();
                    // Shared folders always use this fixed key, with no empty or security
                    // variants.
                    case WSTypes.kWSCATEGORY: //category folder
                        return "imFolderShared";
                    case WSTypes.WST_TAB: //main folder inside matter
                        return GetTabImageKey();

                    default:
                        return _oItem.ImageKey;
                }
            }

            // Setting this writes the item's stored key, but the getter above may still return a
            // computed key for folder and shortcut types.
            set => _oItem.ImageKey = value;
        }

        /// <summary>
        /// Gets the image source for the image key.
        /// </summary>
        public object IMAGEKEYIMAGESOURCE
        {
            get
            {
                object obj = null;
                // The ImageKey getter is recomputed on every read, so it runs several times per
                // call.
                if (ImageKey != null && ImageKey.Trim() != (string)"")
                {
                    switch (ImageKey)
                    {
                        case "imClient":
                            obj = new Uri("../images/Client.png", UriKind.Relative);
                            break;
                        case "imFolder":
                        case "imFolderShortcut":
                            obj = new Uri("../images/Folder.png", UriKind.Relative);
                            break;
                        case "imFolderEmpty":
                        case "imFolderEmptyShortcut":
                            obj = new Uri("../images/FolderEmpty.png", UriKind.Relative);
                            break;
                        case "imFolderShared":
                            obj = new Uri("../images/FolderShared.png", UriKind.Relative);
                            break;
                        case "imWorkspace":
                        case "imWorkspaceShortcut":
                            obj = new Uri("../images/Matter.png", UriKind.Relative);
                            break;
                        case "imCategory":
                            obj = new Uri("../images/Categories24.png", UriKind.Relative);
                            break;
                        case "imTab":
                            obj = new Uri("../images/TabFolder24.png", UriKind.Relative);
                            break;
                        case "imSearch":
                            obj = new Uri("../images/SearchFolder24.png", UriKind.Relative);
                            break;
                        case "imDeclared":
                        case "imArchived":
                        case "imCheckedOut":
                            obj = new Uri("../images/Record24.png", UriKind.Relative);
                            break;
                        case "imMsgEmail":
                        case "imEmlEmail":
                            obj = new Uri("../images/Email.png", UriKind.Relative);
                            break;
                        case "imFolderNotInheritSecurity":
                            obj = new Uri("../images/FolderWithKey.png", UriKind.Relative);
                            break;
                        case "imFolderEmptyNotInheritSecurity":
                            obj = new Uri("../images/EmptyFolderWithKey.png", UriKind.Relative);
                            break;
                        case "imTabNotInheritSecurity":
                            obj = new Uri("../images/TabWithKey.png", UriKind.Relative);
                            break;
                        default:
                            // Unknown keys, such as extension keys like "PDF", are passed to
                            // ImageConverter to produce a bitmap. When that gives null, the
                            // no-photo image is used instead.
                            ImageConverter myImageConverter = new ImageConverter();
                            obj = myImageConverter.Convert(ImageKey, typeof(System.Drawing.Bitmap), null, CultureInfo.CurrentCulture);
                            if (obj == null)
                            {
                                obj = new Uri("../images/NoPhoto.png", UriKind.Relative);
                            }

                            break;
                    }
                }

                // A null or blank key also falls back to the no-photo image, so this property
                // never returns null.
                if (obj == null)
                {
                    obj = new Uri("../images/NoPhoto.png", UriKind.Relative);
                }

                return obj;
            }
        }
        /// <summary>
        /// Gets the image key for AUTOMATIONHELPTEXTIMAGEKEYIMAGESOURCE.
        /// </summary>
        public string AUTOMATIONHELPTEXTIMAGEKEYIMAGESOURCE
        {
            get
            {
                object image = IMAGEKEYIMAGESOURCE;

                if (image != null)
                {
                    Uri imageAsURI = image as Uri;
                    // When the fallback image is shown, the automation text reports "NoPhoto"
                    // instead of a key that has no picture.
                    if (imageAsURI != null && imageAsURI.OriginalString.Contains("NoPhoto"))
                    {
                        return "NoPhoto";
                    }
                }

                return ImageKey;
            }
        }

        /// <summary>
        /// Gets or sets the shortcut image visibility.
        /// </summary>
        public Visibility SHORTCUTIMAGEVISIBILITY
        {
            get
            {
                if (_oItem != null && _oItem.WObject != null)
                {
                    // IsShortCut on the item is enough by itself. The type checks cover shortcut
                    // objects that do not set it. Shared folders also get the shortcut overlay.
                    if ((_oItem.IsShortCut) ||
                        (_oItem.WObject.ObjectType == WSTypes.WST_WORKSPACE_SHORTCUT) ||
                        (_oItem.WObject.ObjectType == WSTypes.WST_FOLDER_SHORTCUT) ||
                        (_oItem.WObject.ObjectType == WSTypes.WSTypes_DocumentShortcut) ||
                        (_oItem.WObject.ObjectType == WSTypes.kWSCATEGORY))
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Hidden;
                    }
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Gets or sets the author of the workspace.
        /// </summary>
        public string AUTHOR
        {
            get => _oItem.Author;

            set => _oItem.Author = value;
        }

        /// <summary>
        /// Gets the author description.
        /// </summary>
        public string AUTHORDESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileAuthorDescription);

        /// <summary>
        /// Gets the retain days.
        /// </summary>
        public string RETAINDAYS => GetFieldValue(WSProfileAttributeID.imProfileRetainDays);

        /// <summary>
        /// Gets or sets the date (local) and time of the item's creation.
        /// </summary>
        public DateTime? CREATEDATE
        {
            // The item stores UTC. The getter converts to local time and the setter converts back.
            // CREATEDDATE repeats the same mapping under a second name.
            get => _oItem.CreatedDate?.ToLocalTime();
            set => _oItem.CreatedDate = value?.ToUniversalTime();
        }

        /// <summary>
        /// Gets the operator name.
        /// </summary>
        public string OPERATOR
        {
            get
            {
                // For documents the operator comes from the document object. Every other item
                // falls back to its author.
                var wObject = _oItem.WObject as IWDocument;
                if (wObject != null)
                {
                    return wObject.Operator;
                }
                else
                {
                    return _oItem.Author;
                }
            }
        }

        /// <summary>
        /// Gets or sets the description of the workspace.
        /// </summary>
        public string DESCRIPTION
        {
            get => _oItem.Description;

            set => _oItem.Description = value;
        }

        /// <summary>
        /// Gets or sets the CreatedDate.
        /// </summary>
        public DateTime? CREATEDDATE
        {
            get => _oItem.CreatedDate?.ToLocalTime();
            set => _oItem.CreatedDate = value?.ToUniversalTime();
        }

        /// <summary>
        /// Gets the Email.
        /// </summary>
        public string EMAIL
        {
            get => _oFolder?.EMail;

            set
            {
                if (_oFolder != null)
                {
                    _oFolder.EMail = value;
                }
            }
        }

        /// <summary>
        /// Gets the document number.
        /// </summary>
        public string DOCUMENTNUMBER => _oDoc != null && _oDoc.DocumentNumber > 0 ? string.Format("{0:N0}", _oDoc.DocumentNumber) : string.Empty;

        /// <summary>
        /// Gets the document number.
        /// </summary>
        public long? DOCUMENTNUMBERVALUE => _oDoc != null && _oDoc.DocumentNumber > 0 ? _oDoc.DocumentNumber : (long?)null;

        /// <summary>
        /// Gets or sets a value indicating whether the document was checked out.
        /// </summary>
        public bool CHECKEDOUT
        {
            get => _oDoc != null && _oDoc.CheckedOut;
            set
            {
                if (_oDoc != null)
                {
                    _oDoc.CheckedOut = value;
                }
            }
        }

        /// <summary>
        /// Gets the image source for CHECKEDOUTIMAGESOURCE.
        /// </summary>
        public object CHECKEDOUTIMAGESOURCE
        {
            get
            {
                object obj = null;
                // The lock icon follows the profile's checked-out attribute, not _oDoc.CheckedOut
                // used by CHECKEDOUT and DOCSTATUS, so the two can disagree.
                if (ISCHECKEDOUT)
                {
                    obj = new Uri("../images/LockRed.png", UriKind.Relative);
                }

                return obj;
            }
        }

        /// <summary>
        /// Gets the message for automation help text of CHECKEDOUTIMAGESOURCE image.
        /// </summary>
        public string AUTOMATIONHELPTEXTCHECKEDOUTIMAGE
        {
            get
            {
                if (ISCHECKEDOUT)
                {
                    return "Item is checked out";
                }

                return "Item is checked in";
            }
        }

        /// <summary>
        /// Gets the user and machine id.
        /// </summary>
        public string CHECKOUTLOCATION => GetFieldValue(WSProfileAttributeID.imProfileCheckoutLocation);

        /// <summary>
        /// Gets the file size of the document.
        /// </summary>
        public string FILESIZE => SIZE > 0 ? weldaVo.Utilities.FileUtil.DeriveFileSizeString(SIZE) : string.Empty;

        /// <summary>
        /// Gets the file size of the document.
        /// </summary>
        public long SIZE
        {
            get
            {
                if (_oWorkspace != null)
                {
                    return 0;
                }

                if (_oFolder != null)
                {
                    return 0;
                }

                if (_oDoc != null)
                {
                    return _oDoc.FileSize;
                }

                if (_oEMail != null)
                {
                    return _oEMail.FileSize;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the version of the document.
        /// </summary>
        public string VERSION
        {
            get
            {
                int versionValue;
                // The version is shown only when it parses to a positive integer. Zero or
                // non-numeric text gives blank.
                return int.TryParse(GetFieldValue(WSProfileAttributeID.imProfileVersion), out versionValue) && versionValue > 0 ? versionValue.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the client name (if any) that the workspace is associated with.
        /// </summary>
        public string CLIENT
        {
            get => _oWorkspace?.Client;

            set
            {
                if (_oWorkspace != null)
                {
                    _oWorkspace.Client = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the matter name of the workspace.
        /// </summary>
        public string MATTER
        {
            get => _oWorkspace?.Matter;

            set
            {
                if (_oWorkspace != null)
                {
                    _oWorkspace.Matter = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Subject.
        /// </summary>
        public string SUBJECT
        {
            get => _oEMail?.Subject;

            set
            {
                if (_oEMail != null)
                {
                    _oEMail.Subject = value;
                }
            }
        }

        /// <summary>
        /// Gets the sender's email name.
        /// </summary>
        public string FROM
        {
            get
            {
                if (_oEMail != null && !string.IsNullOrEmpty(_oEMail.From))
                {
                    return _oEMail.From;
                }

                if (_oItem != null)
                {
                    var wProfile = _oItem.WObject as WDocumentWrapper;
                    if (wProfile != null)
                    {
                        // Regex.Replace throws if Custom13 is null, and this path has no catch.
                        return Regex.Replace(wProfile.Custom13, "[<>]", "");
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the recipient's email list.
        /// </summary>
        public string TO
        {
            get
            {
                if (_oEMail != null && !string.IsNullOrEmpty(_oEMail.To))
                {
                    return _oEMail.To;
                }

                if (_oItem != null)
                {
                    var wProfile = _oItem.WObject as WDocumentWrapper;
                    if (wProfile != null)
                    {
                        return Regex.Replace(wProfile.Custom14, "[<>]", "");
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Cc list (if any) of the email.
        /// </summary>
        public string CC
        {
            get
            {
                if (_oEMail != null)
                {
                    return _oEMail.CC ?? string.Empty;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Bcc recipient list (if any) of the email.
        /// </summary>
        public string BCC
        {
            get
            {
                if (_oEMail != null)
                {
                    return _oEMail.BCC ?? string.Empty;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the local time when the email was received.
        /// </summary>
        public DateTime? RECEIVED
        {
            get
            {
                // Workspaces and folders never show a received date, even if they hold Custom22.
                if (_oWorkspace != null || _oFolder != null)
                {
                    return null;
                }

                if (_oEMail != null)
                {
                    return _oEMail.ReceivedDate.ToLocalTime();
                }

                DateTime receiveDate;
                // For documents the received date is parsed from Custom22 in the current thread
                // culture, and it is not converted to local time, unlike the email branch.
                if (_oDoc != null && DateTime.TryParse(GetFieldValue(WSProfileAttributeID.imProfileCustom22), Thread.CurrentThread.CurrentCulture, DateTimeStyles.None, out receiveDate))
                {
                    return receiveDate;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating imNothing, imCheckedOut, imDeclared, or imArchived, setting forces imNothing.
        /// </summary>
        public string DOCSTATUS
        {
            get
            {
                string status = "imNothing";
                // The checks have a fixed priority: declared, then archived, then checked out,
                // then external. Only the first match is reported.
                if (_oDoc != null)
                {
                    if (_oDoc.IsDeclared)
                    {
                        status = "imDeclared";
                    }
                    else
                    {
                        if (_oDoc.IsArchived)
                        {
                            status = "imArchived";
                        }
                        else
                        {
                            if (_oDoc.CheckedOut)
                            {
                                status = "imCheckedOut";
                            }
                            else
                            {
                                if (_oDoc.IsExternal)
                                {
                                    status = "imExternal";
                                }
                            }
                        }
                    }
                }

                return status;
            }

            // Setting DOCSTATUS writes the item's image key, not the status. The getter ignores
            // what was set.
            set => _oItem.ImageKey = value;
        }

        /// <summary>
        /// Gets the source of the DOCSTATUSIMAGESOURCE image.
        /// </summary>

        public object DOCSTATUSIMAGESOURCE
        {
            get
            {
                object obj = null;
                if (DOCSTATUS != null && DOCSTATUS.Trim() != (string)"")
                {
                    switch (DOCSTATUS)
                    {
                        case "imCheckedOut":
                        case "imDeclared":
                        case "imArchived":
                            obj = new Uri("../images/Record24.png", UriKind.Relative);
                            break;
                        case "imExternal":
                            // The external status has no fixed image, so the status text itself is
                            // sent through ImageConverter. A null result leaves no image.
                            ImageConverter myImageConverter = new ImageConverter();
                            obj = myImageConverter.Convert(DOCSTATUS, typeof(System.Drawing.Bitmap), null, CultureInfo.CurrentCulture);
                            break;
                    }
                }

                return obj;
            }
        }

        /// <summary>
        /// Gets the source (visibility) of the DOCSTATUSIMAGESOURCE image.
        /// </summary>
        public Visibility DOCSTATUSIMAGESOURCEVISIBILITY
        {
            get
            {
                Visibility statusVisibility = Visibility.Collapsed;
                if (DOCSTATUS != null && DOCSTATUS.Trim() != (string)"")
                {
                    switch (DOCSTATUS)
                    {
                        case "imCheckedOut":
                        case "imDeclared":
                        case "imArchived":
                        case "imExternal":
                            statusVisibility = Visibility.Visible;
                            break;
                        default:
                            break;
                    }
                }

                return statusVisibility;
            }
        }

        /// <summary>
        /// Gets or sets the date (local) and time when the document was last modified.
        /// </summary>
        public DateTime EDITDATE
        {
            // EDITDATE is not nullable. The stored value is always converted, even for items with
            // no real modified date.
            get => _oItem.ModifiedDate.ToLocalTime();
            set => _oItem.ModifiedDate = value.ToUniversalTime();
        }

        /// <summary>
        /// Gets the date and time when the document profile was last modified.
        /// </summary>
        public string EDITPROFILEDATE
        {
            get
            {
                if (_oDoc != null)
                {
                    // The date is converted to local time before formatting, then shown as a short
                    // date in the current culture, with no time part.
                    var editProfileDateValue = _oDoc.EditProfileDate;
                    editProfileDateValue = editProfileDateValue.ToLocalTime();
                    return editProfileDateValue.ToShortDateString();
                }

                if (_oEMail != null)
                {
                    var editProfileDateValue = _oEMail.EditProfileDate;
                    editProfileDateValue = editProfileDateValue.ToLocalTime();
                    return editProfileDateValue.ToShortDateString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the owner of the workspace.
        /// </summary>
        public string OWNER
        {
            get
            {
                if (_oWorkspace != null)
                {
                    return _oWorkspace.Author;
                }

                if (_oFolder != null)
                {
                    return _oFolder.Owner;
                }

                if (_oDoc != null)
                {
                    return _oDoc.Author;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Extension.
        /// </summary>
        public string EXTENSION => GetFieldValue(WSProfileAttributeID.imProfileExtension);

        /// <summary>
        /// Gets the comment.
        /// </summary>
        public string COMMENT => GetFieldValue(WSProfileAttributeID.imProfileComment);

        /// <summary>
        /// Gets the class.
        /// </summary>
        public string CLASS => GetFieldValue(WSProfileAttributeID.imProfileClass);

        /// <summary>
        /// Gets the class description.
        /// </summary>
        public string CLASSDESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileClassDescription);

        /// <summary>
        /// Gets the subclass.
        /// </summary>
        public string SUBCLASS => GetFieldValue(WSProfileAttributeID.imProfileSubClass);

        /// <summary>
        /// Gets the subclass description.
        /// </summary>
        public string SUBCLASSDESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileSubClassDescription);

        /// <summary>
        /// Gets or sets a value indicating when an item was last accessed.
        /// </summary>
        public DateTime? ACTIVITYDATE
        {
            get
            {
                // A shortcut is matched by its interface type, so the "when" guards exclude
                // shortcuts and they fall to default and show no date. DateTime.MinValue means
                // "never" and is shown as null.
                switch (_oItem?.WObject)
                {
                    case IWDocument wDocument when !(wDocument is IWDocumentShortcut):
                        return wDocument.Activity_Date == DateTime.MinValue ? (DateTime?)null : wDocument.Activity_Date;
                    case IWWorkspace wWorkspace when !(wWorkspace is IWWorkspaceShortcut):
                        return wWorkspace.ActivityDate == DateTime.MinValue ? (DateTime?)null : wWorkspace.ActivityDate;
                    case IWFolder wFolder when !(wFolder is IWFolderShortcut):
                        return wFolder.ActivityDate == DateTime.MinValue ? (DateTime?)null : wFolder.ActivityDate;
                    case IWClient wClient:
                        return wClient.ActivityDate != DateTime.MinValue ? wClient.ActivityDate : (DateTime?)null;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Gets the custom1.
        /// </summary>
        public string CUSTOM1 => GetFieldValue(WSProfileAttributeID.imProfileCustom1);

        /// <summary>
        /// Gets the custome1 description.
        /// </summary>
        public string CUSTOM1DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom1Description);

        /// <summary>
        /// Gets the Custom2.
        /// </summary>
        public string CUSTOM2 => GetFieldValue(WSProfileAttributeID.imProfileCustom2);

        /// <summary>
        /// Gets the custom2 description.
        /// </summary>
        public string CUSTOM2DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom2Description);

        /// <summary>
        /// Gets the custom3.
        /// </summary>
        public string CUSTOM3 => GetFieldValue(WSProfileAttributeID.imProfileCustom3);

        /// <summary>
        /// Gets the custom3 description.
        /// </summary>
        public string CUSTOM3DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom3Description);

        /// <summary>
        /// Gets the Custom4.
        /// </summary>
        public string CUSTOM4 => GetFieldValue(WSProfileAttributeID.imProfileCustom4);

        /// <summary>
        /// Gets the Custom4 description.
        /// </summary>
        public string CUSTOM4DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom4Description);

        /// <summary>
        /// Gets the Custom5.
        /// </summary>
        public string CUSTOM5 => GetFieldValue(WSProfileAttributeID.imProfileCustom5);

        /// <summary>
        /// Gets the Custom5 description.
        /// </summary>
        public string CUSTOM5DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom5Description);

        /// <summary>
        /// Gets the Custom6.
        /// </summary>
        public string CUSTOM6 => GetFieldValue(WSProfileAttributeID.imProfileCustom6);

        /// <summary>
        /// Gets the Custom6 description.
        /// </summary>
        public string CUSTOM6DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom6Description);

        /// <summary>
        /// Gets the Custom 7.
        /// </summary>
        public string CUSTOM7 => GetFieldValue(WSProfileAttributeID.imProfileCustom7);

        /// <summary>
        /// Gets the Custom7 description.
        /// </summary>
        public string CUSTOM7DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom7Description);

        /// <summary>
        /// Gets the Custom8.
        /// </summary>
        public string CUSTOM8 => GetFieldValue(WSProfileAttributeID.imProfileCustom8);
        /// <summary>
        /// Gets the Custom8 description.
        /// </summary>
        public string CUSTOM8DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom8Description);

        /// <summary>
        /// Gets the Custom9.
        /// </summary>
        public string CUSTOM9 => GetFieldValue(WSProfileAttributeID.imProfileCustom9);

        /// <summary>
        /// Gets the Custom9 description.
        /// </summary>
        public string CUSTOM9DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom9Description);

        /// <summary>
        /// Gets the Custom10.
        /// </summary>
        public string CUSTOM10 => GetFieldValue(WSProfileAttributeID.imProfileCustom10);

        /// <summary>
        /// Gets the Custom10 description.
        /// </summary>
        public string CUSTOM10DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom10Description);

        /// <summary>
        /// Gets the Custom11.
        /// </summary>
        public string CUSTOM11 => GetFieldValue(WSProfileAttributeID.imProfileCustom11);

        /// <summary>
        /// Gets the Custom11 description.
        /// </summary>
        public string CUSTOM11DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom11Description);

        /// <summary>
        /// Gets the Custom12.
        /// </summary>
        public string CUSTOM12 => GetFieldValue(WSProfileAttributeID.imProfileCustom12);

        /// <summary>
        /// Gets the Custom12 description.
        /// </summary>
        public string CUSTOM12DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom12Description);

        /// <summary>
        /// Gets the Custom13.
        /// </summary>
        public string CUSTOM13 => GetFieldValue(WSProfileAttributeID.imProfileCustom13);

        /// <summary>
        /// Gets the Custom13 description.
        /// </summary>
        public string CUSTOM13DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom14.
        /// </summary>
        public string CUSTOM14 => GetFieldValue(WSProfileAttributeID.imProfileCustom14);

        /// <summary>
        /// Gets the Custom14 description.
        /// </summary>
        public string CUSTOM14DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom15.
        /// </summary>
        public string CUSTOM15 => GetFieldValue(WSProfileAttributeID.imProfileCustom15);

        /// <summary>
        /// Gets the Custom15 description.
        /// </summary>
        public string CUSTOM15DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom16.
        /// </summary>
        public string CUSTOM16 => GetFieldValue(WSProfileAttributeID.imProfileCustom16);

        /// <summary>
        /// Gets the Custom16 description.
        /// </summary>
        public string CUSTOM16DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom17.
        /// </summary>
        public string CUSTOM17 => GetFieldValue(WSProfileAttributeID.imProfileCustom17);

        /// <summary>
        /// Gets the Custom17 description.
        /// </summary>
        public string CUSTOM17DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom18.
        /// </summary>
        public string CUSTOM18 => GetFieldValue(WSProfileAttributeID.imProfileCustom18);

        /// <summary>
        /// Gets the Custom18 description.
        /// </summary>
        public string CUSTOM18DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom19.
        /// </summary>
        public string CUSTOM19 => GetFieldValue(WSProfileAttributeID.imProfileCustom19);

        /// <summary>
        /// Gets the Custom19 description.
        /// </summary>
        public string CUSTOM19DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom20.
        /// </summary>
        public string CUSTOM20 => GetFieldValue(WSProfileAttributeID.imProfileCustom20);

        /// <summary>
        /// Gets the Custom20 description.
        /// </summary>
        public string CUSTOM20DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom21.
        /// </summary>
        public string CUSTOM21 => GetFieldValue(WSProfileAttributeID.imProfileCustom21);

        /// <summary>
        /// Gets the Custom21 description.
        /// </summary>
        public string CUSTOM21DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom22.
        /// </summary>
        public string CUSTOM22 => GetFieldValue(WSProfileAttributeID.imProfileCustom22);

        /// <summary>
        /// Gets the Custom22 description.
        /// </summary>
        public string CUSTOM22DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom23.
        /// </summary>
        public string CUSTOM23 => GetFieldValue(WSProfileAttributeID.imProfileCustom23);

        /// <summary>
        /// Gets the Custom23 description.
        /// </summary>
        public string CUSTOM23DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom24.
        /// </summary>
        public string CUSTOM24 => GetFieldValue(WSProfileAttributeID.imProfileCustom24);

        /// <summary>
        /// Gets the Custom24 description.
        /// </summary>
        public string CUSTOM24DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom25.
        /// </summary>
        public string CUSTOM25 => GetFieldValue(WSProfileAttributeID.imProfileCustom25);

        /// <summary>
        /// Gets the Custom25 description.
        /// </summary>
        public string CUSTOM25DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom26.
        /// </summary>
        public string CUSTOM26 => GetFieldValue(WSProfileAttributeID.imProfileCustom26);

        /// <summary>
        /// Gets the Custom26 description.
        /// </summary>
        public string CUSTOM26DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom27.
        /// </summary>
        public string CUSTOM27 => GetFieldValue(WSProfileAttributeID.imProfileCustom27);
        /// <summary>
        /// Gets the Custom27 description.
        /// </summary>
        public string CUSTOM27DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom28.
        /// </summary>
        public string CUSTOM28 => GetFieldValue(WSProfileAttributeID.imProfileCustom28);
        /// <summary>
        /// Gets the Custom28 description.
        /// </summary>
        public string CUSTOM28DESCRIPTION => string.Empty;

        /// <summary>
        /// Gets the Custom29.
        /// </summary>
        public string CUSTOM29 => GetFieldValue(WSProfileAttributeID.imProfileCustom29);

        /// <summary>
        /// Gets the Custom29 description.
        /// </summary>
        public string CUSTOM29DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom29Description);

        /// <summary>
        /// Gets the Custom30.
        /// </summary>
        public string CUSTOM30 => GetFieldValue(WSProfileAttributeID.imProfileCustom30);

        /// <summary>
        /// Gets the Custom30 description.
        /// </summary>
        public string CUSTOM30DESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileCustom30Description);

        /// <summary>
        /// Gets the default security of the workspace.
        /// </summary>
        public string DEFAULTSECURITY => GetFieldValue(WSProfileAttributeID.imProfileDefaultSecurity);

        /// <summary>
        /// Gets the document type (e.g. doc, txt, drw, etc.).
        /// </summary>
        public string TYPE => GetFieldValue(WSProfileAttributeID.imProfileType);

        /// <summary>
        /// Gets the type description.
        /// </summary>
        public string TYPEDESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileTypeDescription);

        /// <summary>
        /// Gets the user ID of the document's IWD (In-Use-By) user.
        /// </summary>
        public string INUSEBY => GetFieldValue(WSProfileAttributeID.imProfileInUseBy);

        /// <summary>
        /// Gets the use in by description.
        /// </summary>
        public string INUSEBYDESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileInUseByDescription);

        /// <summary>
        /// Gets a value indicating whether the document has attachments.
        /// </summary>
        public bool HASATTACHMENT
        {
            get
            {
                bool hasAttachment = false;
                // An empty field means false. A non-empty field that Convert.ToBoolean cannot
                // parse will throw here, outside GetFieldValue's catch. The same holds for
                // ISARCHIVED, ISCHECKEDOUT and ISINUSE.
                if (GetFieldValue(WSProfileAttributeID.imProfileHasAttachment) != "")
                {
                    hasAttachment = Convert.ToBoolean(GetFieldValue(WSProfileAttributeID.imProfileHasAttachment));
                }

                return hasAttachment;
            }
        }

        /// <summary>
        /// Gets the source of HASATTACHMENTIMAGESOURCE image.
        /// </summary>
        public object HASATTACHMENTIMAGESOURCE
        {
            get
            {
                object obj = null;
                if (HASATTACHMENT)
                {
                    obj = new Uri("../images/Attachments.png", UriKind.Relative);
                }

                return obj;
            }
        }

        /// <summary>
        /// Gets the message for automation help text of HASATTACHMENTIMAGESOURCE image.
        /// </summary>
        public string AUTOMATIONHELPTEXTHASATTACHMENTIMAGE
        {
            get
            {
                if (HASATTACHMENT)
                {
                    return "Has attachment";
                }

                return "Has no attachment";
            }
        }

        /// <summary>
        /// Gets a value indicating whether the document is external.
        /// </summary>
        public string ISEXTERNAL
        {
            get
            {
                var enableExternal = GetYesNoEmptyValue(GetFieldValue(WSProfileAttributeID.imProfileIsExternal));
                // A "no" value is hidden, so the column shows only "yes" or nothing. ISDECLARED
                // and ISRELATED follow the same rule.
                if (enableExternal != LocalizableResources.IDS_NO)
                {
                    return enableExternal;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the doc is archived.
        /// </summary>
        public bool ISARCHIVED
        {
            get
            {
                bool isArchived = false;
                if (GetFieldValue(WSProfileAttributeID.imProfileArchived) != "")
                {
                    isArchived = Convert.ToBoolean(GetFieldValue(WSProfileAttributeID.imProfileArchived));
                }

                return isArchived;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the doc is checkedout.
        /// </summary>
        public bool ISCHECKEDOUT
        {
            get
            {
                bool isCheckedOut = false;
                if (GetFieldValue(WSProfileAttributeID.imProfileCheckedOut) != "")
                {
                    isCheckedOut = Convert.ToBoolean(GetFieldValue(WSProfileAttributeID.imProfileCheckedOut));
                }

                return isCheckedOut;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the document is declared.
        /// </summary>
        public string ISDECLARED
        {
            get
            {
                var enableDeclared = GetYesNoEmptyValue(GetFieldValue(WSProfileAttributeID.imProfileDeclared));
                if (enableDeclared != LocalizableResources.IDS_NO)
                {
                    return enableDeclared;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the document is IWD (In-Use-By) by another user.
        /// </summary>
        public bool ISINUSE
        {
            get
            {
                bool isInUse = false;
                if (GetFieldValue(WSProfileAttributeID.imProfileInUse) != "")
                {
                    isInUse = Convert.ToBoolean(GetFieldValue(WSProfileAttributeID.imProfileInUse));
                }

                return isInUse;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the doc is related.
        /// </summary>
        public string ISRELATED
        {
            get
            {
                var enableIsRelated = GetYesNoEmptyValue(GetFieldValue(WSProfileAttributeID.imProfileIsRelated));
                if (enableIsRelated != LocalizableResources.IDS_NO)
                {
                    return enableIsRelated;
                }

                return string.Empty;
            }
        }

        /// <summary>
        ///  Gets last user description.
        /// </summary>
        public string LASTUSERDESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileLastUserDescription);

        /// <summary>
        /// Gets the location.
        /// </summary>
        public string LOCATION => GetFieldValue(WSProfileAttributeID.imProfileLocation);

        /// <summary>
        /// Gets the user ID of the document's last user.
        /// </summary>
        public string LASTUSER => GetFieldValue(WSProfileAttributeID.imProfileLastUser);

        /// <summary>
        /// Gets the owner description.
        /// </summary>
        public string OWNERDESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileOwnerDescription);

        /// <summary>
        /// Gets the operator description.
        /// </summary>
        public string OPERATORDESCRIPTION => GetFieldValue(WSProfileAttributeID.imProfileOperatorDescription);

        /// <summary>
        /// Gets the workspacessId.
        /// </summary>
        public string WORKSPACEID
        {
            get
            {
                if (_oWorkspace != null)
                {
                    return _oWorkspace.ID;
                }

                if (_oFolder != null)
                {
                    return _oFolder.WorkspaceId;
                }

                if (_oDoc != null)
                {
                    return _oDoc.WorkspaceId;
                }

                // Items other than workspaces, folders and documents, such as emails and clients,
                // take the workspace id from their profile.
                return GetFieldValue(WSProfileAttributeID.imProfileWorkspaceID);
            }
        }

        /// <summary>
        /// Gets the document title.
        /// </summary>
        public string TITLE
        {
            get
            {
                // The extension is lower-cased and appended to the name. For example, NAME "Memo"
                // with EXTENSION "DOCX" gives "Memo.docx".
                if (EXTENSION != null && EXTENSION.Trim() != (string)"")
                {
                    return NAME + "." + EXTENSION.ToLower();
                }

                return NAME;
            }
        }

        /// <summary>
        /// Gets the date the email was sent.
        /// </summary>
        public DateTime? SENTDATE
        {
            get
            {
                if (_oEMail != null)
                {
                    return _oEMail.SentDate.ToLocalTime();
                }
                else
                {
                    DateTime sentDate;
                    // For documents the sent date comes from Custom21, parsed in the current
                    // culture and left unconverted. The email branch converts to local time
                    // instead.
                    if (_oDoc != null &&
                        DateTime.TryParse(GetFieldValue(WSProfileAttributeID.imProfileCustom21),
                            Thread.CurrentThread.CurrentCulture, DateTimeStyles.None, out sentDate))
                    {
                        return sentDate;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets automation identifier property.
        /// </summary>
        public string AUTOMATIONID { get; set; }

        /// <summary>
        /// Gets automation help text property.
        /// </summary>
        public string AUTOMATIONHELPTEXT => NAME;

        /// <summary>
        /// Get the WKObject field's value according to profile attribute id.
        /// </summary>
        /// <param name="wsProfileAttributeId">The ws profile attribute identifier.</param>
        /// <returns>The WKObject field's value.</returns>
        private string GetFieldValue(WSProfileAttributeID wsProfileAttributeId)
        {
            // Every failure path ends in an empty string rather than null. Callers such as
            // HASATTACHMENT compare the result with "" and rely on this.
            string fieldValue = string.Empty;

            // Any exception from the wrapped object is logged and swallowed, so one broken
            // attribute yields an empty cell instead of breaking the whole grid row.
            try
            {
                if (_oItem?.WObject != null)
                {
                    // Only these object types carry profile attributes here. Shortcuts other than
                    // workspace shortcuts, and any unlisted type, fall to default and yield an
                    // empty string.
                    switch (_oItem.WObject.ObjectType)
                    {
                        case WSTypes.WST_WORKSPACE:
                        case WSTypes.WST_WORKSPACE_SHORTCUT:
                            {
                                fieldValue = GetWorkspaceFieldValue(wsProfileAttributeId);
                                break;
                            }

                        case WSTypes.WSTypes_Document:
                            {
                                fieldValue = GetDocumentFieldValue(wsProfileAttributeId);
                                break;
                            }

                        case WSTypes.WST_FOLDER:
                        case WSTypes.WST_TAB:
                            {
                                fieldValue = GetFolderFieldValue(wsProfileAttributeId);
                                break;
                            }

                        case WSTypes.WST_Email:
                            {
                                fieldValue = GetEmailFieldValue(wsProfileAttributeId);
                                break;
                            }

                        case WSTypes.WST_Client:
                            {
                                fieldValue = GetClientFieldValue(wsProfileAttributeId);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            return fieldValue;
        }

        /// <summary>
        /// Gets client WKObject field's value.
        /// </summary>
        /// <param name="wsProfileAttributeId">The ws profile attribute id.</param>
        /// <returns>The WKObject field's value.</returns>
        private string GetClientFieldValue(WSProfileAttributeID wsProfileAttributeId)
        {
            var wClient = _oItem.WObject as IWClient;

            if (wClient == null)
            {
                return string.Empty;
            }

            switch (wsProfileAttributeId)
            {
                // A client has no real custom fields. Every listed custom code returns the client
                // ID, and every listed description code returns the client description, so the
                // same client fills several columns at once.
                case WSProfileAttributeID.imProfileCustom1:
                case WSProfileAttributeID.imProfileCustom2:
                case WSProfileAttributeID.imProfileCustom3:
                case WSProfileAttributeID.imProfileCustom4:
                case WSProfileAttributeID.imProfileCustom5:
                case WSProfileAttributeID.imProfileCustom6:
                case WSProfileAttributeID.imProfileCustom7:
                case WSProfileAttributeID.imProfileCustom8:
                case WSProfileAttributeID.imProfileCustom9:
                case WSProfileAttributeID.imProfileCustom10:
                case WSProfileAttributeID.imProfileCustom11:
                case WSProfileAttributeID.imProfileCustom12:
                case WSProfileAttributeID.imProfileCustom29:
                case WSProfileAttributeID.imProfileCustom30:
                    return wClient.ID;
                case WSProfileAttributeID.imProfileCustom1Description:
                case WSProfileAttributeID.imProfileCustom2Description:
                case WSProfileAttributeID.imProfileCustom3Description:
                case WSProfileAttributeID.imProfileCustom4Description:
                case WSProfileAttributeID.imProfileCustom5Description:
                case WSProfileAttributeID.imProfileCustom6Description:
                case WSProfileAttributeID.imProfileCustom7Description:
                case WSProfileAttributeID.imProfileCustom8Description:
                case WSProfileAttributeID.imProfileCustom9Description:
                case WSProfileAttributeID.imProfileCustom10Description:
                case WSProfileAttributeID.imProfileCustom11Description:
                case WSProfileAttributeID.imProfileCustom12Description:
                case WSProfileAttributeID.imProfileCustom29Description:
                case WSProfileAttributeID.imProfileCustom30Description:
                    return wClient.Description;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets workspace WKObject field's value.
        /// </summary>
        /// <param name="wsProfileAttributeId">profile attribute id.</param>
        /// <returns>The WKObject field's value.</returns>
        private string GetWorkspaceFieldValue(WSProfileAttributeID wsProfileAttributeId)
        {
            var wWorkspace = _oItem.WObject as IWWorkspace;

            if (wWorkspace == null)
            {
                return string.Empty;
            }

            switch (wsProfileAttributeId)
            {
                // Custom25 to Custom28 are read as booleans and shown as localized yes or no text,
                // not as the raw value. A null attribute gives an empty string, not "no".
                case WSProfileAttributeID.imProfileCustom25:
                case WSProfileAttributeID.imProfileCustom26:
                case WSProfileAttributeID.imProfileCustom27:
                case WSProfileAttributeID.imProfileCustom28:
                    {
                        var value = wWorkspace.GetAttributeValueByID(wsProfileAttributeId);

                        if (value == null)
                        {
                            return string.Empty;
                        }

                        // Convert.ToBoolean throws on text other than "True" or "False". The catch
                        // in GetFieldValue turns that into an empty string.
                        return !Convert.ToBoolean(value)
                            ? LocalizableResources.IDS_NO
                            : LocalizableResources.IDS_YES;
                    }
                default:
                    {
                        var fieldValue = wWorkspace.GetAttributeValueByID(wsProfileAttributeId);
                        return fieldValue?.ToString() ?? string.Empty;
                    }
            }
        }

        /// <summary>
        /// Gets document WKObject field's value.
        /// </summary>
        /// <param name="wsProfileAttributeId">The ws profile attribute id.</param>
        /// <returns>The WKObject field's value.</returns>
        private string GetDocumentFieldValue(WSProfileAttributeID wsProfileAttributeId)
        {
            var wDocument = _oItem.WObject as IWDocument;

            if (wDocument == null)
            {
                return string.Empty;
            }

            switch (wsProfileAttributeId)
            {
                // Same boolean-to-yes/no mapping as for workspaces. Keep the two lists of custom
                // fields in step.
                case WSProfileAttributeID.imProfileCustom25:
                case WSProfileAttributeID.imProfileCustom26:
                case WSProfileAttributeID.imProfileCustom27:
                case WSProfileAttributeID.imProfileCustom28:
                    {
                        var value = wDocument.GetAttributeValueByID(wsProfileAttributeId);

                        if (value == null)
                        {
                            return string.Empty;
                        }

                        return !Convert.ToBoolean(value)
                            ? LocalizableResources.IDS_NO
                            : LocalizableResources.IDS_YES;
                    }

                // The workspace id and name come from the document's Workspace object when it has
                // one. The break falls through to the generic attribute lookup only when Workspace
                // is null.
                case WSProfileAttributeID.imProfileWorkspaceID:
                    {
                        if (wDocument.Workspace != null)
                        {
                            return wDocument.Workspace.ID ?? string.Empty;
                        }

                        break;
                    }

                case WSProfileAttributeID.imProfileWorkspaceName:
                    {
                        if (wDocument.Workspace != null)
                        {
                            return wDocument.Workspace.Name ?? string.Empty;
                        }

                        break;
                    }
            }

            // This is reached by every attribute not returned above, including wsaWksId and
            // wsaWksName when the document has no workspace.
            var fieldValue = wDocument.GetAttributeValueByID(wsProfileAttributeId);
            return fieldValue?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Gets folder WKObject field's value.
        /// </summary>
        /// <param name="wsProfileAttributeId">profile attribute id.</param>
        /// <returns>The WKObject field's value.</returns>
        private string GetFolderFieldValue(WSProfileAttributeID wsProfileAttributeId)
        {
            var wFolder = _oItem.WObject as IWFolder;

            // Folders always report these two attributes as empty, whatever the folder object
            // holds.
            if (wFolder == null ||
                wsProfileAttributeId == WSProfileAttributeID.wsaIDNumber ||
                wsProfileAttributeId == WSProfileAttributeID.imProfileAuthorDescription)
            {
                return string.Empty;
            }

            var fieldValue = wFolder.GetAttributeValueByID(wsProfileAttributeId);
            return fieldValue?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Gets email WKObject field's value.
        /// </summary>
        /// <param name="wsProfileAttributeId">profile attribute id.</param>
        /// <returns>The WKObject field's value.</returns>
        private string GetEmailFieldValue(WSProfileAttributeID wsProfileAttributeId)
        {
            // An email item can be backed by either an IWEmail or a plain IWDocument. The order
            // matters if one object implements both, because IWEmail is tested first.
            var wObj = _oItem.WObject;

            if (wObj is IWEmail)
            {
                return GetIWEmailFieldValue(wsProfileAttributeId);
            }
            else if (wObj is IWDocument)
            {
                return GetIWDocumentFieldValue(wsProfileAttributeId);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets IWEmail WKObject field's value.
        /// </summary>
        /// <param name="wSProfileAttributeID">profile attribute id.</param>
        /// <returns>The WKObject field's value.</returns>
        private string GetIWEmailFieldValue(WSProfileAttributeID wSProfileAttributeID)
        {
            var wEmail = _oItem.WObject as IWEmail;

            if (wEmail == null)
            {
                return string.Empty;
            }

            switch (wSProfileAttributeID)
            {
                // As for documents, the workspace comes from the email's Workspace object, with a
                // fallback to the attribute lookup when it is null.
                case WSProfileAttributeID.imProfileWorkspaceID:
                    {
                        if (wEmail.Workspace != null)
                        {
                            return wEmail.Workspace.ID ?? string.Empty;
                        }

                        break;
                    }

                case WSProfileAttributeID.imProfileWorkspaceName:
                    {
                        if (wEmail.Workspace != null)
                        {
                            return wEmail.Workspace.Name ?? string.Empty;
                        }

                        break;
                    }
            }

            var fieldValue = wEmail.GetAttributeValueByID(wSProfileAttributeID);
            return fieldValue?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Gets the IWDocument field's value.
        /// </summary>
        /// <param name="wSProfileAttributeID">profile attribute id.</param>
        /// <returns>The WKObject field's value.</returns>
        private string GetIWDocumentFieldValue(WSProfileAttributeID wSProfileAttributeID)
        {
            var wDoc = _oItem.WObject as IWDocument;

            if (wDoc == null)
            {
                return string.Empty;
            }

            var fieldValue = wDoc.GetAttributeValueByID(wSProfileAttributeID);
            return fieldValue?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Gets the value of YesNoEmpty.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <returns>Returns the yesnoempty value.</returns>
        private static string GetYesNoEmptyValue(object value)
        {
            // A boolean maps directly to yes or no. A string maps only if bool.TryParse accepts it
            // ("true" or "false", any case). Anything else, including null, gives an empty string.
            if (value is bool)
            {
                var val = (bool)value;

                return !val ? LocalizableResources.IDS_NO : LocalizableResources.IDS_YES;
            }

            var valueStr = value as string;
            // The callers always pass a string from GetFieldValue, so in practice only the string
            // branch runs here.
            if (valueStr != null && !string.IsNullOrEmpty(valueStr) && bool.TryParse(valueStr, out var valueString))
            {
                return !valueString ? LocalizableResources.IDS_NO : LocalizableResources.IDS_YES;
            }

            return string.Empty;
        }
    }
}
