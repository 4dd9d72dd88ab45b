/*
 * Wraps an email object as a grid item. It maps the email's fields onto the document-style
 * properties the grid reads. Several setters ignore their value, and document-only flags are
 * always false. MapTypeToImageKey is static and shared with CFilePickerDocument for email-type
 * documents.
 */
using System;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.DataGrid
{
    public sealed class CFilePickerEMail : CFilePickerItem, IFilePickerEMail
    {
        private readonly IWEmail _oEMail;

        public CFilePickerEMail(IWWeldaVoServer server, IWObject oWObject)
        {
            // Only email objects are wrapped; null throws ArgumentNullException.
            switch (oWObject)
            {
                case IWEmail doc:
                    _oEMail = new WEmailWrapper(doc, server);
                    break;
                case null:
                    throw new ArgumentNullException("oWObject");
            }
            WObject = _oEMail;
        }

        #region Document

        public bool CheckedOut { get { return _oEMail.IsCheckedOut; } set { _oEMail.IsCheckedOut = value; } }
        public int Version { get { return (int)_oEMail.VersionNumber; } set { _oEMail.VersionNumber = value; } }
        public long FileSize { get { return _oEMail.Size; } set { _oEMail.Size = value; } }
        public long DocumentNumber { get { return _oEMail.DocNum; } set { _oEMail.DocNum = value; } }

        /// <summary>
        /// Uses the subject, and falls back to the description when the subject is null.
        /// </summary>
        public override string Name { get { return _oEMail.Subject ?? _oEMail.Description; } }

        public override string ImageKey
        {
            get { return MapTypeToImageKey(_oEMail.Type); }
        }

        public override string Author { get { return _oEMail.Author; } }
        public override string Description { get { return _oEMail.Description; } }
        public override DateTime? CreatedDate { get { return _oEMail.CreateDate; } }
        public override DateTime ModifiedDate { get { return _oEMail.EditDate; } }

        public DateTime ReceivedDate { get { return _oEMail.ReceiveDate; } set { } }
        public DateTime SentDate { get { return _oEMail.SentDate; } set { } }

        public string From { get { return _oEMail.From; } set { } }
        public string To { get { return _oEMail.To; } set { } }
        public string CC { get { return _oEMail.CC; } set { } }
        public string BCC { get { return _oEMail.BCC; } set { } }
        /// <summary>
        /// A null workspace gives an empty string instead of throwing.
        /// </summary>
        public string WorkspaceId => _oEMail.Workspace?.ID ?? string.Empty;
        public string WorkspaceName => _oEMail.Workspace?.Name ?? string.Empty;
        public string Class => _oEMail.Class;
        public string SubClass => String.Empty;
        public DateTime EditProfileDate => _oEMail.EditProfileTime;
        /// <summary>
        /// Emails always report false for declared, archived and external, and the setters discard
        /// any value.
        /// </summary>
        public bool IsDeclared { get { return false; } set { } }
        public bool IsArchived { get { return false; } set { } }
        public bool IsExternal { get { return false; } set { } }
        public static string MapTypeToImageKey(string emailType)
        {
            // The comparison ignores case, so "eml" and "EML" both match. Any other value,
            // including null, gets the default key below.
            if (string.Equals(emailType, "EML", StringComparison.OrdinalIgnoreCase))
            {
                return "imEmlEmail";
            }
            return "imMsgEmail";
        }
        #endregion

        #region Email

        public string Subject { get { return _oEMail.Subject; } set { } }


        #endregion
    }

}
