/*
 * Implements a COM-visible client for a document server's REST API. Initialize stores the REST and
 * server URLs and the keys. AutoLogin or Relogin then get a token through WAppToken.GetToken, and
 * the login result replaces the base URL, domain, preferred library and API version. ParseApi
 * turns the login's API and user JSON into the customer id, the library lists and LoginUser, and
 * the Authenticated event is raised once that state is in place. Data methods such as
 * GetConfigurations and GetConfigFilesInfo check TokenExists, build a URL from the stored
 * endpoints plus a path constant, and read the data member of the JSON reply. Login, relogin and
 * silent authentication all take one lock, so they never overlap.
 */
namespace WeldaVo.Server.Rest.Service
{
    using Com.weldaVo.iwSingleton;
    using weldaVo.IWInterfaces;
    using weldaVo.Utilities;
    using weldaVo.iwObjects;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using System.Net.Security;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Text.RegularExpressions;
    using System.Diagnostics;

    /// <summary>
    /// This class defines the API on how to consume the weldaVo Work Server REST API.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("WeldaVo.Server.Rest.Service.iClientV2")]
    [Guid("0C5DC0C0-BDFB-46C3-B3F0-C1E1086BD5FB")]
    public partial class iClientV2 : IiClientV2
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="iClientV2"/> class.
        /// </summary>
        public iClientV2()
        {
            // Builds the fixed list of five history activity types this client treats as
            // supported; the field is readonly, so this list object is assigned only here.
            this._supportedHistoryActivity = new ArrayList
            {
                IWDocumentHistoryType.iwHistoryEdit, IWDocumentHistoryType.iwHistoryModify, IWDocumentHistoryType.iwHistoryNew,
                IWDocumentHistoryType.iwHistoryView, IWDocumentHistoryType.eHistActivityPrint
            };

            // ServicePointManager.SecurityProtocol is static, so constructing any instance resets
            // the protocol choice for every HTTP connection in the process to the value from
            // ReadRegCustom.GetSecurityProtocolType.
            ServicePointManager.SecurityProtocol = ReadRegCustom.GetSecurityProtocolType();
        }


        #region reset variables

        /// <summary>
        /// The path constants below carry no leading slash because the base URLs they are appended
        /// to are normalized to end with one.
        /// </summary>
        private const string REST_API_V2_ENDPOINT = @"api/v2/";
        private const string REST_OP_DELETE = @"DELETE";
        private const string REST_LOGOUT = @"session/logout";
        private const string REST_X_AUTH_TOKEN = @"X-Auth-Token";
        private const string REST_LIBRARIES = @"libraries";
        /// <summary>
        /// Constants holding {0}, {1} and so on are composite format strings and must pass through
        /// string.Format with enough arguments before use, as GetConfigFilesInfo does with
        /// REST_GET_CONFIG_FILES_INFO.
        /// </summary>
        private const string REST_GET_FOLDER = @"folders/{0}";
        private const string REST_GET_WORKSPACE = @"workspaces/{0}";
        private const string REST_FOLDERS_RECENT = @"recent-folders";
        private const string REST_FOLDERS_CHILDREN = @"folders/{0}/children?exclude_docs={1}";
        /// <summary>
        /// Example: string.Format with "42", 100 and "true" yields
        /// folders/42/children?limit=100&amp;exclude_docs=true.
        /// </summary>
        private const string REST_FOLDERS_CHILDREN_WITH_LIMIT = @"folders/{0}/children?limit={1}&exclude_docs={2}";
        private const string REST_FOLDERS_SEARCH = @"folders?";
        private const string REST_WORKSPACES_CHILD = @"workspaces/{0}/children";
        private const string REST_WORKSPACES_SEARCH = @"workspaces?";
        private const string REST_WORKSPACES_RECENT = @"recent-workspaces";
        private const string REST_GET_DEFAULT_EMAIL_FOLDER = @"workspaces/{0}/default-email-folder";
        private const string REST_FOLDERS_OP = @"folders/{0}/subfolders";
        private const string REST_GET_FOLDER_PATH = @"folders/{0}/path";
        private const string REST_GET_FOLDER_NAME_VALUE_PAIRS = @"folders/{0}/name-value-pairs";
        private const string REST_WORKSPACES_CHILD_WITH_LIMIT = @"workspaces/{0}/children?limit={1}";
        private const string REST_CREATE_FOLDER_IN_WORKSPACE = @"workspaces/{0}/folders";

        private const string REST_DOCUMENT_OP = @"documents/{0}";
        private const string REST_RELATE_DOCUMENTS = @"documents/{0}/related-documents";
        private const string REST_DOCUMENT_GETPATH = @"documents/{0}/path";
        private const string REST_DOCUMENT_CHECKOUTINFO = @"documents/{0}/checkout";
        private const string REST_DOCUMENTS_RECENT = @"recent-documents";
        private const string REST_DOCUMENTS_MY_CHECKOUT = @"documents/my-checked-out";
        /// <summary>
        /// Holds the same path as REST_DOCUMENTS_RECENT, so both constants reach the same endpoint.
        /// </summary>
        private const string REST_DOCUMENTS_RECENTLYVIEWED = @"recent-documents";
        private const string REST_DOCUMENTS_UPLOAD = @"folders/{0}/documents";
        private const string REST_DOCUMENT_UPLOAD_VERSION = @"documents/{0}/versions";
        private const string REST_DOCUMENT_FILE = @"documents/{0}/file";
        private const string REST_DOCUMENT_DOWNLOAD = @"documents/{0}/download";
        private const string REST_DOCUMENT_RESERVE = @"documents/reserve";
        private const string REST_DOCUMENT_NEXT_VER = @"documents/{0}/versions/next";
        private const string REST_DOCUMENT_RENDITION = @"documents/{0}/rendition";
        private const string REST_DOCUMENT_HISTORY = @"documents/{0}/history";
        private const string REST_DOCUMENT_LOCK = @"documents/{0}/lock";
        private const string REST_DOCUMENT_OPERATIONS = @"documents/{0}/operations";
        /// <summary>
        /// Unlike the other document paths, this one carries its own customer and library segments
        /// and needs three format arguments in that order, the document id last.
        /// </summary>
        private const string REST_DOCUMENT_CHECKOUT = @"customers/{0}/libraries/{1}/documents/{2}/checkout";
        private const string REST_DOCUMENT_CREATE_COPY = @"documents/{0}/copy";

        private const string REST_EMAIL_RECENT = @"recent-email";
        private const string REST_EMAIL_FILING_REQUEST = @"email/filing-request";

        private const string REST_Q_PROFILE_CHECK = @"profile_check";
        private const string REST_Q_IS_LATEST = @"is_latest";

        private const string REST_CUSTOM_RECENT = @"custom{0}/recent";

        private const string REST_GET_USER = @"users/{0}";
        private const string REST_GET_ME = @"users/me";
        private const string REST_SEARCH_USER_BY_EMAIL = @"users?query={0}&email={1}";

        private const string REST_GET_CONFIGURATIONS = @"system/config";
        private const string REST_GET_CONFIG_FILES_INFO = @"config/{0}/files";
        private const string REST_DOWNLOAD_CONFIG_FILE = @"config/{0}/{1}";
        private const string REST_GET_APP_SETTINGS = @"settings/{0}";
        private const string REST_GET_TYPES = "types?limit={0}";
        private const string REST_GET_MYFAVORITES = "my-favorites/children";
        private const string REST_GET_MYMATTERS = "my-matters/children";

        private const string REST_GET_FILING_FOLDERS = "filing-folders";
        /// <summary>
        /// Same path as REST_GET_FILING_FOLDERS; no database name is part of this string.
        /// </summary>
        private const string REST_GET_FILING_FOLDERS_WITH_DATABASE = "filing-folders";
        private const string REST_GET_FILING_FOLDERS_WITH_MAILBOXOWNER = "filing-folders?mailbox_owner={0}";
        /// <summary>
        /// Only placeholder {1} appears, so string.Format must be given two arguments and the first
        /// is ignored; with one argument it throws FormatException.
        /// </summary>
        private const string REST_GET_FILING_FOLDERS_WITH_DATABASE_MAILBOXOWNER = "filing-folders?mailbox_owner={1}";
        private const string REST_INSERT_FILING_FOLDER = "filing-folders";
        private const string REST_UPDATE_FILING_FOLDER = "filing-folders/{0}";
        private const string REST_DELETE_FILING_FOLDER = "filing-folders/{0}";

        /// <summary>
        /// These singular filing-folder paths parallel the plural ones above and differ from them
        /// only in that path segment.
        /// </summary>
        private const string REST_GET_FILING_FOLDERS_DMS = "filing-folder";
        private const string REST_GET_FILING_FOLDERS_WITH_MAILBOXOWNER_DMS = "filing-folder?mailbox_owner={0}";
        private const string REST_INSERT_FILING_FOLDER_DMS = "filing-folder";
        private const string REST_UPDATE_FILING_FOLDER_DMS = "filing-folder/{0}";
        private const string REST_DELETE_FILING_FOLDER_DMS = "filing-folder/{0}";
        /// <summary>
        /// Holds status text rather than a path segment.
        /// </summary>
        private const string REST_API_NOT_FOUND = "404 Not Found";

        private const string REST_GET_AVAILABLE_SERVERS = "dmslist/available-servers";

        /// <summary>
        /// The table number goes right after the word custom, e.g. arguments 1 and ABC give
        /// customs/custom1?alias=ABC.
        /// </summary>
        private const string REST_GET_CUSTOM_TABLE_ENTRY = "customs/custom{0}?alias={1}";
        private const string REST_SEARCH_CUSTOM_TABLE_ENTRIES = "customs/custom{0}/search";

        /// <summary>
        /// Takes four arguments, e.g. 1, A, 2, B give custom1/A/custom2/B.
        /// </summary>
        private const string REST_GET_CHILD_CUSTOM_TABLE_ENTRY = "custom{0}/{1}/custom{2}/{3}";
        private const string REST_GET_CAPTIONS = @"captions";

        private const string REST_GET_API = @"weldavo/api";

        private const string REST_GET_VISIBLE_FIELDS = @"forms/visible-fields?form_type={0}";

        private const string REST_GET_EDITABLE_FIELDS = @"forms/edit_document";
        private const string REST_GET_WEB_APP_VERSION = @"work/web/version-info";
        /// <summary>
        /// 81920 bytes, which is 80 KiB.
        /// </summary>
        private const int BUFFER_SIZE = 81920;
        private const string CONTENT_TYPE_APPLICATION_JSON = "application/json; charset=utf8";

        private const string JSON_FIELD_LABEL_DATA = @"data";
        private const string JSON_FIELD_LABEL_RELATED_DOCUMENTS_COMMENTS = @"comments";
        private const string JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID = @"id";
        private const string JSON_FIELD_FIXED_FORMAT_RELATION = @"FIXEDFORMAT";
        private const string V2_ONPREMISE_PLACEHOLDER_CUSTOMERID = @"OnPremiseDMS";

        /// <summary>
        /// Set back to true at the start of AutoLogin and silent authentication; nothing in this
        /// file sets it to false.
        /// </summary>
        private bool m_bNewAPISupported = true;
        /// <summary>
        /// Starts at 200 and is protected, so derived classes can read and update the last HTTP
        /// status.
        /// </summary>
        protected int m_iLastHttpReturnCode = 200;


        /// <summary>
        /// REST base URL, kept with a trailing slash whenever non-empty: Initialize sets it from
        /// the caller, and each successful login replaces it with the server-reported
        /// RestApiBaseUri.
        /// </summary>
        string m_strBaseUrl;
        string m_strApplicaitonkey;
        string m_strClientKey;
        /// <summary>
        /// Token stored as an object; Initialize sets it to null, AutoLogin and Relogin replace it,
        /// and Logout sends its text form.
        /// </summary>
        protected object m_strToken;
        /// <summary>
        /// Initialize resets it to DateTime.MinValue; no code in this file sets a later expiry.
        /// </summary>
        DateTime m_dtTokenExpires;
        protected string m_strDomain;
        /// <summary>
        /// Selects the LOGINTYPE sent to GetToken and is overwritten with the type the server
        /// reports after each successful login, so later relogins repeat that type.
        /// </summary>
        IWEnumLoginType _loginType;
        private readonly ArrayList _supportedHistoryActivity;
        int s_reloginCount;
        string m_lastError = System.String.Empty;
        int m_lastErrorCode;

        const int MAX_LIMIT = 500;

        //private setting created for BUG: - SYR-58238
        Exception _lastE;
        /// <summary>
        /// Defaults to "1" until ParseApi reads user.customer_id from an authenticated API reply;
        /// if that field is absent the value becomes null.
        /// </summary>
        string _customerID = "1";

        /// <summary>
        /// Specifies default database
        /// </summary>
        protected string m_strPreferredDatabase = "";

        #endregion

        #region private properties

        /// <summary>
        /// Keeps the REST URL given to Initialize, normalized with a trailing slash, while
        /// m_strBaseUrl later moves to the server-reported URL.
        /// </summary>
        string _baseurl = String.Empty;
        /// <summary>
        /// Cleared and refilled by ParseApi together with _aFarDatabases whenever the API reply
        /// lists libraries; every alias in _aFarDatabases is also in this list.
        /// </summary>
        private readonly ArrayList _aDatabases = new ArrayList();
        private readonly ArrayList _aFarDatabases = new ArrayList();
        private string _extensionID = string.Empty;
        string _customerRestEndPoint;
        string m_appUrl = string.Empty;
        /// <summary>
        /// Version text from the login result, parsed on each read of RestAPIVersion.
        /// </summary>
        string m_sRestApiVersion;
        private string m_strOpId = string.Empty;
        /// <summary>
        /// Shared by AutoLogin, SilentAuth and Relogin so only one login flow updates the token and
        /// URL fields at a time.
        /// </summary>
        private readonly object _lock = new object();
        #endregion private properties

        #region public methods

        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="resturl">REST endpoint URL.</param>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="appkey">Application key.</param>
        /// <param name="clientkey">The client key.</param>
        /// <returns>Return 0 if success, otherwise negative value it's failed.</returns>
        public int Initialize(string resturl, string serverUrl, string appkey, string clientkey)
        {
            ClearErrorInfo();

            if (!string.IsNullOrEmpty(resturl))
            {
                m_strBaseUrl = resturl.EndsWith(@"/") ? resturl : resturl + "/";
            }
            else
            {
                m_strBaseUrl = string.Empty;
            }

            _baseurl = m_strBaseUrl;

            if (!string.IsNullOrEmpty(serverUrl))
            {
                // ServerUrl is stored as given, with no slash normalization.
                ServerUrl = serverUrl;
            }
            else
            {
                ServerUrl = String.Empty;
            }

            try
            {
                if (!string.IsNullOrEmpty(m_strBaseUrl))
                {
                    // Parses the original resturl, not the normalized copy; a malformed URL throws
                    // UriFormatException, which the catch records, and the key and token
                    // assignments that follow are then skipped.
                    Uri uri = new Uri(resturl);
                    m_strDomain = uri.Host;
                }
                m_strApplicaitonkey = appkey;
                m_strClientKey = clientkey;
                m_strToken = null;
                m_dtTokenExpires = DateTime.MinValue;
            }
            catch (Exception e)
            {
                // Prefers a Win32Exception, either the exception itself or its inner exception, so
                // its Win32 ErrorCode is recorded; other exceptions record their HResult instead.
                Win32Exception w32Exception = e as Win32Exception;
                if (w32Exception == null) w32Exception = e.InnerException as Win32Exception;

                if (w32Exception != null)
                {
                    m_lastErrorCode = w32Exception.ErrorCode;
                    m_lastError = w32Exception.Message;
                }
                else
                {
                    m_lastError = e.Message;
                    m_lastErrorCode = e.HResult;
                }
            }

            // Returns 0 on every path; a failed URL parse shows only in the last-error fields.
            return 0;
        }
        #endregion public methods

        #region auth methods

        /// <summary>
        /// Authentication event handler.
        /// </summary>
        public event EventHandler Authenticated;

        /// <summary>
        /// This method initiates logon.
        /// </summary>
        /// <param name="bSilentLogin"></param>
        /// <returns>Returns 0 if successful, otherwise non-zero if login failed.</returns>
        public int AutoLogin(bool bSilentLogin = false)
        {
            int iRet = -1;
            // Holding _lock keeps this login from running alongside Relogin or SilentAuth, which
            // take the same lock.
            lock (_lock)
            {
                iRet = InternalAutoLogin(bSilentLogin);
            }
            return iRet;
        }

        /// <summary>
        /// This method initiates logon.
        /// </summary>
        /// <param name="bSilentLogin"></param>
        /// <returns>if success, otherwise negative value.</returns>
        private int InternalAutoLogin(bool bSilentLogin)
        {
            Log.TraceEnter();

            // Without a base URL from Initialize no token request is made and -1 is returned.
            if (String.IsNullOrEmpty(m_strBaseUrl))
            {
                Log.TraceExit();
                return -1;
            }

            m_bNewAPISupported = true;
            DateTime timeStart = System.DateTime.Now;

            // Maps the stored login type onto the request; any value not listed keeps
            // LOGINTYPE.Undefined.
            LoginInput loginInput = new LoginInput();
            loginInput.LoginType = LOGINTYPE.Undefined;
            if(this._loginType == IWEnumLoginType.iwLoginTypeAuto)
            {
                loginInput.LoginType = LOGINTYPE.Auto;
            }
            else if(this._loginType == IWEnumLoginType.iwLoginTypeKerberos)
            {
                loginInput.LoginType = LOGINTYPE.Kerberos;
            }
            else if (this._loginType == IWEnumLoginType.iwLoginTypeNetwork)
            {
                loginInput.LoginType = LOGINTYPE.Network;
            }
            else if (this._loginType == IWEnumLoginType.iwLoginTypeSaml)
            {
                loginInput.LoginType = LOGINTYPE.Saml;
            }
            else if (this._loginType == IWEnumLoginType.iwLoginTypeVirtual)
            {
                loginInput.LoginType = LOGINTYPE.Virtual;
            }
            else if (this._loginType == IWEnumLoginType.iwLoginTypeOAuth2)
            {
                loginInput.LoginType = LOGINTYPE.OAuth2;
            }

            // Runs before ExtensionID is copied into the request, as in the other two login paths.
            VerifyExtensionID();
            loginInput.SilentLogin = bSilentLogin;
            loginInput.RegisteredExtensionID = this.ExtensionID;
            loginInput.HostUrl = this.ServerUrl;

            // GetToken performs the authentication; its result carries the token, error details,
            // cancel flag and the endpoints copied below.
            LoginResult loginResult = WAppToken.GetToken(loginInput);
            // Error fields are copied before the outcome is checked, so a cancel or failure leaves
            // its reason in the last-error fields.
            m_lastErrorCode = loginResult.LastErrorCode;
            m_lastError = loginResult.LastError;
            // Return codes: 1 when the login was cancelled, -1 when no token came back, 0 on
            // success.
            if (loginResult.LoginCancelled)
            {
                Log.TraceExit(string.Format("Login : {0} canceled, time : {1} ms.", ServerUrl, (DateTime.Now - timeStart).TotalMilliseconds));
                return 1;
            }
            else if (String.IsNullOrEmpty(loginResult.Token))
            {
                double mSecs = (DateTime.Now - timeStart).TotalMilliseconds;
                WProdCloudLog.Error($"Login to {ServerUrl} failed, error code: {m_lastErrorCode}, " +
                     $"description: {m_lastError}, time elapsed: {mSecs} ms.", true);

                Log.TraceExit();
                return -1;
            }

            // In case of a previous error condition, e.g. network error, reset the error info
            m_lastErrorCode = 0;
            m_lastError = string.Empty;

            // The user may be logged into another instance of WorkSite using a different user account.
            // The application may have made a call to log in to a specific instance of WorkSite using
            // WArch, explicitly specifying the type of user account to log in with.
            // we should honor that, see SYR-3117
            if (loginResult.LoginType == LOGINTYPE.Kerberos)
            {
                _loginType = IWEnumLoginType.iwLoginTypeKerberos;
            }
            else if (loginResult.LoginType == LOGINTYPE.Saml)
            {
                _loginType = IWEnumLoginType.iwLoginTypeSaml;
            }
            else if (loginResult.LoginType == LOGINTYPE.Network)
            {
                _loginType = IWEnumLoginType.iwLoginTypeNetwork;
            }
            else if (loginResult.LoginType == LOGINTYPE.OAuth2)
            {
                _loginType = IWEnumLoginType.iwLoginTypeOAuth2;
            }
            else if (loginResult.LoginType == LOGINTYPE.Virtual)
            {
                _loginType = IWEnumLoginType.iwLoginTypeVirtual;
            }
            else
            {
                // Any other reported type, including Auto or Undefined, is stored as OAuth2 here.
                _loginType = IWEnumLoginType.iwLoginTypeOAuth2;
            }

            // The token is stored only after the cancel and empty-token checks, so a failed
            // AutoLogin keeps the previous token.
            m_strToken = loginResult.Token;

            m_strBaseUrl = loginResult.RestApiBaseUri.TrimEnd(new char[] { '/' }) + "/";
            m_strPreferredDatabase = loginResult.PreferredLibrary;

            CustomerRestEndPoint = loginResult.CustomerRestEndPoint;
            m_sRestApiVersion = loginResult.RestApiVersion;
            m_appUrl = loginResult.AppBaseUri;

            // The domain now follows the server-reported base URL's host, replacing the one
            // Initialize took from resturl.
            m_strDomain = new Uri(m_strBaseUrl).Host;

            RestApiJsonData = loginResult.RestApiJsonData;

            // ParseApi runs only for the first login or when the user id or preferred library
            // differ, compared case-insensitively; logging in again as the same user with the same
            // library keeps LoginUser and the library lists as they are.
            if (LoginUser == null || string.Compare(LoginUser.id, loginResult.UserId, StringComparison.OrdinalIgnoreCase) != 0
                || string.Compare(LoginUser.preferred_database, loginResult.PreferredLibrary, StringComparison.OrdinalIgnoreCase) != 0)
            {
                ParseApi(loginResult.RestApiJsonData, loginResult.RestUserMeJsonData);
            }

            // A new operation id per successful AutoLogin; trace lines in Logout and the data
            // methods include it.
            m_strOpId = CreateOpId();

            // Logged after the state refresh, so the values shown are the post-login ones.
            Log.Debug("user_id: " + this.UserID + ", server_url: " + this.ServerUrl + ", rest_url: " + this.RestUrl
                + ", rest_host_url: " + this.RestHostUrl + ", domain: " + this.Domain + ", customer_id: " + this.CustomerID);

            // Raised last, after token, URLs and user data are in place, so handlers see the new
            // session.
            NotifyLogin();

            Log.TraceExit(string.Format("Login : time : {0} ms, op-id : {1}.", (DateTime.Now - timeStart).TotalMilliseconds, this.m_strOpId));
            return 0;
        }

        /// <summary>
        /// This method initiates silent login, the auth URL specified to silent login will be the REST API URL + 'login/silent_auth'
        /// </summary>
        public void SilentAuth()
        {
            // Takes the same lock as AutoLogin and Relogin.
            lock (_lock)
            {
                InternalSilentAuth();
            }
        }

        /// <summary>
        /// This method initiates silent login, the auth URL specified to silent login will be the REST API URL + 'login/silent_auth'
        /// </summary>
        private void InternalSilentAuth()
        {
            Log.TraceEnter();

            // Silent authentication also needs a base URL; without one it only traces and returns.
            if (String.IsNullOrEmpty(m_strBaseUrl))
            {
                Log.TraceExit("missing base url");
                return;
            }

            m_bNewAPISupported = true;
            DateTime timeStart = DateTime.Now;

            // Unlike AutoLogin, an unmatched login type reaches LOGINTYPE.Undefined through the
            // final else.
            LoginInput loginInput = new LoginInput();

            if (_loginType == IWEnumLoginType.iwLoginTypeAuto)
            {
                loginInput.LoginType = LOGINTYPE.Auto;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeKerberos)
            {
                loginInput.LoginType = LOGINTYPE.Kerberos;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeNetwork)
            {
                loginInput.LoginType = LOGINTYPE.Network;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeSaml)
            {
                loginInput.LoginType = LOGINTYPE.Saml;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeVirtual)
            {
                loginInput.LoginType = LOGINTYPE.Virtual;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeOAuth2)
            {
                loginInput.LoginType = LOGINTYPE.OAuth2;
            }
            else
            {
                loginInput.LoginType = LOGINTYPE.Undefined;
            }

            VerifyExtensionID();
            // SilentAuth is set here, where AutoLogin sets SilentLogin.
            loginInput.SilentAuth = true;
            loginInput.RegisteredExtensionID = this.ExtensionID;
            loginInput.HostUrl = this.ServerUrl;

            // Only the error fields are taken from the result; token, URLs and login type stay
            // unchanged and no Authenticated event is raised.
            LoginResult loginResult = WAppToken.GetToken(loginInput);
            m_lastErrorCode = loginResult.LastErrorCode;
            m_lastError = loginResult.LastError;

            Log.TraceExit($"time : {(DateTime.Now - timeStart).TotalMilliseconds} ms");
        }

        /// <summary>
        /// Exceptions thrown by Authenticated handlers are logged and swallowed, so a failing
        /// subscriber cannot turn a successful login into a failure.
        /// </summary>
        private void NotifyLogin()
        {
            try
            {
                this.Authenticated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e);
            }
        }

        /// <summary>
        /// This method initiates logon.
        /// </summary>
        /// <returns>if success, otherwise negative value.</returns>
        protected virtual int Relogin()
        {
            // Virtual so derived classes can replace the relogin flow; the base version serializes
            // with the other login paths through _lock.
            int iRet = -1;
            lock (_lock)
            {
                iRet = InternalRelogin();
            }
            return iRet;
        }

        /// <summary>
        /// This method initiates logon.
        /// </summary>
        /// <returns>if success, otherwise negative value.</returns>
        private int InternalRelogin()
        {
            Log.TraceEnter();
            DateTime timeStart = DateTime.Now;

            // There is no base URL check here and m_bNewAPISupported is left as is; the request is
            // built directly.
            LoginInput loginInput = new LoginInput();
            loginInput.LoginType = LOGINTYPE.Undefined;

            if (_loginType == IWEnumLoginType.iwLoginTypeAuto)
            {
                loginInput.LoginType = LOGINTYPE.Auto;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeKerberos)
            {
                loginInput.LoginType = LOGINTYPE.Kerberos;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeNetwork)
            {
                loginInput.LoginType = LOGINTYPE.Network;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeSaml)
            {
                loginInput.LoginType = LOGINTYPE.Saml;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeVirtual)
            {
                loginInput.LoginType = LOGINTYPE.Virtual;
            }
            else if (_loginType == IWEnumLoginType.iwLoginTypeOAuth2)
            {
                loginInput.LoginType = LOGINTYPE.OAuth2;
            }

            VerifyExtensionID();
            loginInput.HostUrl = this.ServerUrl;
            loginInput.RegisteredExtensionID = this.ExtensionID;

            LoginResult loginResult = WAppToken.GetToken(loginInput);

            // The token is stored before the result is checked, so a cancelled or failed relogin
            // replaces the previous token with whatever the result carried.
            m_strToken = loginResult.Token;
            m_lastErrorCode = loginResult.LastErrorCode;
            m_lastError = loginResult.LastError;
            if (loginResult.LoginCancelled)
            {
                Log.TraceExit(string.Format("Login : {0} canceled, time : {1} ms.", m_strBaseUrl, (DateTime.Now - timeStart).TotalMilliseconds));
                // Same return codes as AutoLogin: 1 cancelled, -1 no token, 0 success.
                return 1;
            }
            if (String.IsNullOrEmpty(loginResult.Token))
            {
                Log.TraceExit(string.Format("Login : {0} failed, time : {1} ms.", this.ServerUrl, (DateTime.Now - timeStart).TotalMilliseconds));
                return -1;
            }

            if (loginResult.LoginType == LOGINTYPE.Kerberos)
            {
                _loginType = IWEnumLoginType.iwLoginTypeKerberos;
            }
            else if (loginResult.LoginType == LOGINTYPE.Saml)
            {
                _loginType = IWEnumLoginType.iwLoginTypeSaml;
            }
            else if (loginResult.LoginType == LOGINTYPE.Network)
            {
                _loginType = IWEnumLoginType.iwLoginTypeNetwork;
            }
            else if (loginResult.LoginType == LOGINTYPE.OAuth2)
            {
                _loginType = IWEnumLoginType.iwLoginTypeOAuth2;
            }
            else
            {
                // Here any unlisted reported type, including Auto, becomes Virtual, whereas
                // AutoLogin maps it to OAuth2.
                _loginType = IWEnumLoginType.iwLoginTypeVirtual;
            }

            // Same normalization and state refresh as AutoLogin, but no new operation id is
            // created, so m_strOpId keeps its earlier value.
            m_strBaseUrl = loginResult.RestApiBaseUri.TrimEnd(new char[] { '/' }) + @"/";
            m_strPreferredDatabase = loginResult.PreferredLibrary;

            CustomerRestEndPoint = loginResult.CustomerRestEndPoint;
            m_sRestApiVersion = loginResult.RestApiVersion;
            m_appUrl = loginResult.AppBaseUri;

            m_strDomain = new Uri(m_strBaseUrl).Host;

            RestApiJsonData = loginResult.RestApiJsonData;

            if (LoginUser == null || string.Compare(LoginUser.id, loginResult.UserId, StringComparison.OrdinalIgnoreCase) != 0
                || string.Compare(LoginUser.preferred_database, loginResult.PreferredLibrary, StringComparison.OrdinalIgnoreCase) != 0)
            {
                ParseApi(loginResult.RestApiJsonData, loginResult.RestUserMeJsonData);
            }

            Log.Debug("user_id: " + this.UserID + ", server_url: " + this.ServerUrl + ", rest_url: " + this.RestUrl
                + ", rest_host_url: " + this.RestHostUrl + ", domain: " + this.Domain + ", customer_id: " + this.CustomerID);

            NotifyLogin();

            Log.TraceExit(string.Format("ReLogin : time : {0} ms.", (DateTime.Now - timeStart).TotalMilliseconds));
            return 0;
        }
        #endregion auth methods

        /// <summary>
        /// Gets the REST API version of the REST API Server.
        /// For example of the REST API version string: {"data":{"version":"1.1"}}
        /// </summary>
        /// <value>The REST API version.</value>
        public Version RestAPIVersion { get { return GetVersionFromString(this.m_sRestApiVersion); } }
        /// <summary>
        /// Gets the application URL
        /// </summary>
        /// <value>
        /// The application URL.
        /// </value>
        public string AppUrl { get { return this.m_appUrl; } }

        /// <summary>
        /// Gets the version from string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Version object</returns>
        private Version GetVersionFromString(string value)
        {
            Version oVersion;
            // Version.TryParse needs two to four numeric parts, so "1.1" gives 1.1 while null, "1"
            // or "v1.1" give null, which RestAPIVersion then returns.
            if(!Version.TryParse(value, out oVersion))
            {
                oVersion = null;
            }
            return oVersion;
        }

        /// <summary>
        /// Parses the api.
        /// </summary>
        /// <param name="apiJsonData">api data</param>
        /// <param name="meJsonData">me data</param>
        /// <returns>if success, otherwise negative value.</returns>
        protected int ParseApi(string apiJsonData, string meJsonData)
        {
            Log.TraceEnter();

            // Both JSON strings are required; if either is empty, -1 is returned and the customer
            // id, library lists and LoginUser stay untouched.
            if (string.IsNullOrEmpty(apiJsonData) || string.IsNullOrEmpty(meJsonData))
            {
                Log.TraceExit("return: -1");
                return -1;
            }

            int iRet = -1;
            // JObject.Parse throws on malformed JSON and nothing here catches it.
            JObject jsonObj = JObject.Parse(apiJsonData);
            if (jsonObj != null && jsonObj.HasValues)
            {
                JToken dataToken = jsonObj[JSON_FIELD_LABEL_DATA];
                // The API reply counts as success only when data.auth_status equals authenticated,
                // and only then is the customer id read.
                if (dataToken?[@"auth_status"].ToString() == "authenticated")
                {
                    this._customerID = dataToken?[@"user"]?[@"customer_id"]?.ToString();
                    iRet = 0;
                }

                // Library lists are rebuilt from data.work.libraries even when auth_status is not
                // authenticated, and only when that array has entries, so an absent or empty array
                // keeps the previous contents.
                JToken workToken = dataToken?.SelectToken("work");
                if (workToken != null && workToken.HasValues)
                {
                    JToken itemToken = workToken.SelectToken(REST_LIBRARIES);
                    if (itemToken != null && itemToken.HasValues)
                    {
                        this._aDatabases.Clear();
                        this._aFarDatabases.Clear();

                        foreach (JToken item in itemToken.Children())
                        {
                            // Entries without an alias are skipped; each alias goes into
                            // _aDatabases, and also into _aFarDatabases when both type and region
                            // match the literals below, case-insensitively.
                            string strDatabase = item.SelectToken("alias")?.ToString();
                            if (!string.IsNullOrEmpty(strDatabase))
                            {
                                this._aDatabases.Add(strDatabase);
                                if (string.Compare(item.SelectToken("type")?.ToString(), "worksite", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    if (string.Compare(item.SelectToken("region")?.ToString(), "far", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        this._aFarDatabases.Add(strDatabase);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (iRet == 0)
            {
                // iRet returns to -1 so that a user reply without values fails the call even
                // though the API reply succeeded.
                iRet = -1;
                jsonObj = JObject.Parse(meJsonData);
                if (jsonObj != null && jsonObj.HasValues)
                {
                    UserResData data = WJsonResData.FromJson<UserResData>(jsonObj[JSON_FIELD_LABEL_DATA] as JObject);
                    // Falls back to user_id when id is empty; the chosen value fills both id and
                    // user_id of LoginUser.
                    string id = data.id;
                    if (string.IsNullOrEmpty(id))
                    {
                        id = data.user_id;
                    }

                    // A new WUser replaces any earlier LoginUser rather than updating it.
                    LoginUser = new WUser()
                    {
                        distinguished_name = data.distinguished_name,
                        email = data.email,
                        full_name = data.full_name,
                        id = id,
                        is_external = data.is_external,
                        location = data.location,
                        phone = data.phone,
                        preferred_database = data.preferred_database,
                        sync_id = data.sync_id,
                        user_domain = data.user_domain,
                        user_id = id,
                        user_nos = data.user_nos,
                        share_jwt = data.share_jwt,
                        ssid = data.ssid
                    };

                    // A user without a preferred database takes the preferred library from the
                    // login result, stored in m_strPreferredDatabase before ParseApi runs.
                    if (string.IsNullOrEmpty(LoginUser.preferred_database))
                    {
                        LoginUser.preferred_database = m_strPreferredDatabase;
                    }
                    iRet = 0;
                }
            }

            Log.TraceExit($"return: {iRet}");
            return iRet;
        }

        #region client data methods
        /// <summary>
        /// Gets the WebApp version.
        /// </summary>
        /// <param name="version">WebApp version</param>
        /// <returns>Return 0 if success, otherwise negative value if failed.</returns>
        public int GetWebAppVersion(out Version version)
        {
            Log.TraceEnter();

            DateTime timeStart = DateTime.Now;
            version = null;
            // Without a token no request is sent and -1 is returned with version left null.
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection");
                return -1;
            }

            string json = string.Empty;
            int iRet = -1;
            // Built from ServerUrl, not the REST base URL, by plain concatenation, so ServerUrl
            // needs a trailing slash for the path to join correctly.
            var requestUrl = this.ServerUrl + REST_GET_WEB_APP_VERSION;
            var jsonObj = this.ExecuteHttpGetRequest(requestUrl, ref json);

            if (jsonObj != null && jsonObj.HasValues)
            {
                //api response : { "data": { "version": "10.5.0000\nBETA"} }
                var versionStr = jsonObj[JSON_FIELD_LABEL_DATA][@"version"]?.ToString() ?? string.Empty;
                // remove \n and other special chars
                var v = Regex.Replace(versionStr, @"[^0-9/.]", "");
                // The regex above keeps only digits, dots and slashes, e.g. 10.5.0000\nBETA
                // becomes 10.5.0000, parsed as major 10, minor 5, build 0; a leftover slash makes
                // TryParse fail and the method returns -1.
                if (Version.TryParse(v, out version))
                {
                    iRet = 0;
                }
            }

            Log.TraceExit($"{((iRet == 0) ? "succeed" : "failed")} : requestUrl : {requestUrl}, time : {(DateTime.Now - timeStart).TotalMilliseconds} ms.");
            return iRet;
        }

        /// <summary>
        /// Initiates the logout procedure in the authentication flow.
        /// </summary>
        public void Logout()
        {
            Log.TraceEnter();

            DateTime timeStart = DateTime.Now;
            // Uses the current m_strBaseUrl, which after login is the server-reported REST URL,
            // and the token as text, or null if none was obtained.
            LogoutInput logoutInput = new LogoutInput
            {
                HostUrl = m_strBaseUrl,
                RegisteredExtensionID = this.ExtensionID,
                AppToken = this.m_strToken?.ToString()
            };

            // The result of the logout call is not used; the local token and URLs are not changed
            // here.
            WAppToken.LogoutAppAsync(logoutInput);

            Log.TraceExit($"m_strBaseUrl : {m_strBaseUrl}, time : {(DateTime.Now - timeStart).TotalMilliseconds} ms, op-id : {this.m_strOpId}.");
        }

        /// <summary>
        /// Gets the configurations.
        /// </summary>
        /// <param name="configurations">On output, configurations available.</param>
        /// <param name="strjson">The reult of JSON string</param>
        /// <returns>Return 0 if success, otherwise negative value if failed.</returns>
        public int GetConfigurations(out Dictionary<string, string> configurations, out string strjson)
        {
            Log.TraceEnter();
            DateTime timeStart = DateTime.Now;

            configurations = null;
            strjson = string.Empty;
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason: no connection");
                return -1;
            }

            // Configurations come from CustomerRestEndPoint, set at login, rather than from
            // GetV2URL, which the library-scoped call below uses.
            var urlString = this.CustomerRestEndPoint;

            JObject jsonObj = ExecuteHttpGetRequest(urlString + REST_GET_CONFIGURATIONS, ref strjson);

            if (jsonObj != null && jsonObj.HasValues)
            {
                JToken dataToken = jsonObj[JSON_FIELD_LABEL_DATA];
                if (dataToken != null && dataToken.HasValues)
                {
                    configurations = new Dictionary<string, string>();
                    // Each child of the data object is cast to JProperty and becomes one name and
                    // value-text pair; a nested object's value is stored as its JSON text.
                    foreach (JToken item in dataToken)
                    {
                        JProperty jp = (JProperty)item;
                        configurations.Add(jp.Name, jp.Value.ToString());
                    }
                }
            }

            Log.TraceExit($"requestUrl : {urlString + REST_GET_CONFIGURATIONS}, time : {(DateTime.Now - timeStart).TotalMilliseconds} ms, op-id : {this.m_strOpId}.");

            // Returns 0 even when the reply has no data; callers tell that case by configurations
            // being null.
            return 0;
        }

        /// <summary>
        /// Gets the configuration files information.
        /// </summary>
        /// <param name="appname">The app name.</param>
        /// <param name="database">Workspace alias.</param>
        /// <param name="fileinfos">The file infos.</param>
        /// <param name="strjson">The reult of JSON string</param>
        /// <returns>Return 0 if success, otherwise negative value if failed.</returns>
        public int GetConfigFilesInfo(string appname, string database, out IWConfigFileInfos fileinfos, ref string strjson)
        {
            fileinfos = null;
            Log.TraceEnter();
            DateTime timeStart = DateTime.Now;

            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason: no connection");
                return -1;
            }

            if (string.IsNullOrEmpty(database))
            {
                // An empty library name falls back to the preferred library from login.
                database = m_strPreferredDatabase;
            }

            // The app name fills {0} in REST_GET_CONFIG_FILES_INFO, e.g. appname X gives
            // config/X/files appended to this base.
            var urlString = GetV2URL(database);

            JObject jsonObj = ExecuteHttpGetRequest(urlString + string.Format(REST_GET_CONFIG_FILES_INFO, appname), ref strjson);

            if (jsonObj != null && jsonObj.HasValues)
            {
                JToken dataToken = jsonObj[JSON_FIELD_LABEL_DATA];
                if (dataToken != null && dataToken.HasValues)
                {
                    fileinfos = new WConfigFileInfos();
                    foreach (JToken item in dataToken.Children())
                    {
                        // Entries that CreateConfigFileInfoFromToken returns as null are skipped.
                        IWConfigFileInfo fileinfo = CreateConfigFileInfoFromToken(item);
                        if (fileinfo != null)
                        {
                            fileinfos.AddItem(fileinfo);
                        }
                    }
                }
            }

            Log.TraceExit($"requestUrl : {urlString + string.Format(REST_GET_CONFIG_FILES_INFO, appname)}, time : {(DateTime.Now - timeStart).TotalMilliseconds} ms, op-id : {this.m_strOpId}.");

            // As in GetConfigurations, 0 is returned even when no data arrived, leaving fileinfos
            // null.
            return 0;
        }

        #endregion

    }
}
