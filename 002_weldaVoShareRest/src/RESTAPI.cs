using System.Runtime.Serialization.Json;

namespace weldaVo.Share.Rest
{
    /// <summary>
    /// Holds only constants; paths use {0}/{1} placeholders for string.Format and are relative, so
    /// a base service address must be prepended before a request is sent. Upload paths take the
    /// byte count as a query value, so the number sent must match the body length, e.g. a 2048-byte
    /// file gives "documents/{id}?collision=rename&amp;fileSize=2048".
    /// </summary>
    public class RESTAPI
    {
        /// <summary>
        /// <para>Download Document Operation.</para>
        /// <para>Method: GET.</para>
        /// <para>Description: To download latest document content.</para>
        /// <para>Request Params: documentId. Format: customerId!documentId</para>
        /// </summary>
        public const string API_DOWNLOAD_DOCUMENT = "documents/{0}/content/latest";

        /// <summary>
        /// <para>Download Document Operation.</para>
        /// <para>Method: GET.</para>
        /// <para>Description: To download attachment content.</para>
        /// <para>Request Params: emailId, attachmentId.</para>
        /// </summary>
        public const string API_DOWNLOAD_ATTACHMENT = "email-attachments/{0}/{1}/content";

        /// <summary>
        /// <para>Upload Document Operation.</para>
        /// <para>Method: POST.</para>
        /// <para>Description: To upload document on customer.</para>
        /// <para>Request Params: customerId, fileSize.</para>
        /// <para>Request Body: fileData.</para>
        /// </summary>
        public const string API_UPLOAD_DOCUMENT = "documents/{0}?collision=rename&fileSize={1}";

        /// <summary>
        /// <para>Document Operation.</para>
        /// <para>Method: PATCH.</para>
        /// <para>Description: To update document on customer.</para>
        /// <para>Request Params: documentId. Format: customerId!documentId</para>
        /// <para>Request Body: fileData.</para>
        /// </summary>
        public const string API_DOCUMENT_OPERATION = "documents/{0}";

        /// <summary>
        /// <para>Upload Document Operation.</para>
        /// <para>Method: PUT.</para>
        /// <para>Description: To upload attachment on email.</para>
        /// <para>Request Params: email, fileSize.</para>
        /// <para>Request Body: fileData.</para>
        /// </summary>
        public const string API_UPLOAD_ATTACHMENT = "emails/{0}/attachment?fileSize={1}";

        /// <summary>
        /// <para>Create Email Operation.</para>
        /// <para>Method: PUT.</para>
        /// <para>Description: To create email content.</para>
        /// <para>Request Params: email.</para>
        /// <para>Request Body: fileData.</para>
        /// </summary>
        public const string API_CREATE_EMAIL = "emails/{0}/content";

        /// <summary>
        /// <para>Email Attachment Operation.</para>
        /// <para>Method: DELETE.</para>
        /// <para>Description: To delete email attachment.</para>
        /// <para>Request Params: emailDocId, attachmentId.</para>
        /// </summary>
        public const string API_EMAIL_ATTACHMENT = "email-attachments/{0}/{1}";

        /// <summary>
        /// <para>Share Capability of Session Operation.</para>
        /// <para>Method: GET.</para>
        /// <para>Description: To get the capability of Current session.</para>
        /// </summary>
        public const string API_WATERMARK_ALLOWED = "session/manageWatermarkAllowed";

        /// <summary>
        /// X-Client-Id; A unique ID identifying the client app consuming the Worksite APIs. 
        /// This ID is provided by the Share team during onboarding. 
        /// Upon invoking the /api/sessions API, an additional response header called X-Client-Id will also be returned.
        /// </summary>
        public const string X_CLIENT_ID_NAME = "X-Client-Id";

        /// <summary>
        /// X-SSO-Token; You can authenticate the client using a single signed-on token. 
        /// This SSO token can be used to generate X-Auth-Tokens (session IDs) programmatically.
        /// </summary>
        public const string X_SSO_TOKEN_NAME = "X-SSO-Token";

        /// <summary>
        /// X-Auth-Token; The X-Auth-Token is the weldaVo Share session ID. This token needs to be included in the HTTP header for all subsequent requests.
        /// </summary>
        public const string X_AUTH_TOKEN_NAME = "X-Auth-Token";

        /// <summary>
        /// Sharing max expiry time value
        /// </summary>
        public const string KEY_MAX_SHARE_EXPIRY_TIME = "maxSharingExpiryTime";

        /// <summary>
        /// Key to check the sharing restrictions
        /// </summary>
        public const string KEY_ENFORCE_SHARING_RESTRICTED = "enforceSharingRestricted";

        /// <summary>
        /// Protected constructor keeps callers from creating instances while still allowing
        /// subclasses, which could add further path constants; all members here are const, so no
        /// instance is ever needed. Placeholder values such as customerId!documentId contain '!',
        /// so any change to how arguments are escaped before formatting alters the resulting path.
        /// Header name constants must be sent exactly as spelled, and the setting keys are read
        /// from service responses by these exact names.
        /// </summary>
        protected RESTAPI() { }
    }
}
