/*
 * Wraps one server document record (IWDocument) and exposes its state, checkout and check-in
 * operations, co-authoring paths, security conversion and activity history through the document
 * interface. Most properties read fields of the wrapped record at call time, while operations go
 * through Server.RestAgency.DocumentAgent and UserAgent. New wrappers are built through the
 * settable CreateInstance factory. Both check-in paths require the local file to exist and not be
 * locked, and the record to be checked out. History entries collect in a private list through
 * LoadModifyHistory and LoadViewHistory, and CommitLoadedHistories sends them in one request and
 * then empties the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using WeldaVoWork.Extension.CoAuthor;

namespace Com.weldaVo.iwCommandUtilities
{
    public class VelveMexDocument : VelveMexObject, IfVelveMexDocument, IfCoAuthoringHistory
    {
        /// <summary>
        /// The wrapped record, set once by the public constructor; with the private constructor it
        /// stays null, and then IsOK and CanView report false.
        /// </summary>
        private readonly IWDocument _wdoc;
        /// <summary>
        /// Cache for CoAuthorOneDriveCheckoutPath: once set it persists across calls, so the
        /// timestamped fallback name is built only on the first call unless a checkout URL later
        /// overwrites it.
        /// </summary>
        private string _partialCheckoutPath;

        private VelveMexDocument() { }

        public VelveMexDocument(IWDocument document, IWWeldaVoServer server)
            : base(server)
        {
            _wdoc = document;
        }

        public bool CanCheckout
        {
            // Checkout is allowed exactly when the server allows the edit operation on this
            // record.
            get { return CanEdit; }
        }

        public bool CanEdit
        {
            get
            {
                return _wdoc.IsOperationAllowed(IWEnumFileOperation.FILEOP_EDIT);
            }
        }

        public bool CanView
        {
            get
            {
                // Only checks that a record is wrapped; no server permission is asked here.
                return _wdoc != null;
            }
        }

        public string CheckedoutPath
        {
            get
            {
                // Unlike CheckoutPath, which returns the stored value regardless, this yields a
                // path only while the record says it is checked out.
                return IsCheckedOut ? CheckoutPath : string.Empty;
            }
        }

        public string CheckoutPath
        {
            get { return _wdoc.checkout_path; }
        }

        public DateTime CheckoutTime
        {
            get { return _wdoc.checkout_date; }
        }

        public string CoAuthorCheckoutFileName
        {
            get { return Path.GetFileName(CoAuthorCheckoutPath); }
        }

        public string CoAuthorCheckoutPath
        {
            get
            {
                string desc = _wdoc.Description;
                // The description is capped at 100 characters before cleaning, so the file name
                // part stays bounded.
                if (desc.Length > 100)
                {
                    desc = desc.Substring(0, 100);
                }

                // The character class holds every invalid file-name character plus comma and
                // underscore, each replaced by a space, so in the file-name part the only
                // underscore is the one placed before the document number.
                Regex rgx = new Regex(string.Format("[{0},_]", Regex.Escape(new string(Path.GetInvalidFileNameChars()))));
                desc = rgx.Replace(desc, " ");
                string fName = string.Format(@"{0}\{1}\{2}_{3}.{4}", _wdoc.Database, Server.LoginUser.id, desc, _wdoc.DocNum, _wdoc.DocExtension);
                Log.Debug("VelveMexDocument.CoAuthorCheckoutPath = " + fName);
                return fName;
            }
        }

        public string CoAuthorOneDriveCheckoutPath
        {
            get
            {
                // Only a non-empty checkout path that parses as a URL is mined for the
                // Database/UserId/ prefix.
                if (!string.IsNullOrEmpty(_wdoc.checkout_path) && UrlUtil.IsValidURL(_wdoc.checkout_path))
                {
                    // The URL is decoded first so encoded characters in the prefix or file name
                    // can match and appear literally.
                    string chkOpUrl = WebUtility.UrlDecode(_wdoc.checkout_path);
                    string tranSitUrlPrefix = _wdoc.Database + @"/" + Server.LoginUser.id + @"/";
                    int? prefixLoif = chkOpUrl?.IndexOf(tranSitUrlPrefix, StringComparison.OrdinalIgnoreCase);
                    // IndexOf returns -1 when the prefix is absent, so the null test only guards a
                    // null decoded string; the > 0 test decides whether the URL is used.
                    if (prefixLoif != null)
                    {
                        if (prefixLoif.Value > 0)
                        {
                            _partialCheckoutPath = chkOpUrl.Substring(prefixLoif.Value)?.Replace('/', '\\');
                        }
                    }
                }

                if  (string.IsNullOrEmpty(_partialCheckoutPath))
                {

                    string desc = _wdoc.Description;
                    if (desc.Length > 88)
                    {
                        desc = desc.Substring(0, 88);
                    }

                    Regex rgx = new Regex(string.Format("[{0},_]", Regex.Escape(new string(Path.GetInvalidFileNameChars()))));
                    desc = rgx.Replace(desc, " ");
                    _partialCheckoutPath = string.Format(@"{0}\{1}\{2}_{3}({4}).{5}", _wdoc.Database, Server.LoginUser.id, desc,
                        _wdoc.DocNum, MiscUtility.ToUnixTime(DateTime.Now), _wdoc.DocExtension);
                }
                Log.Debug(_partialCheckoutPath ?? "");
                return _partialCheckoutPath;
            }
        }

        public IfVelveMexDocument CoAuthoredVersion
        {
            get
            {
                // Stays null when no matching checkout is found or when any call throws.
                IfVelveMexDocument checkoutVersion = null;

                try
                {
                    bool isPartialList;
                    // Queries documents with this number that are in use by the current login
                    // user.
                    var lst = Server.RestAgency.DocumentAgent.GetDocuments(_wdoc.Database, new WRestQuery().Add("document_number", _wdoc.DocNum.ToString()).Add("in_use_by", Server.LoginUser.id), out isPartialList);
                    if ((lst != null) && (lst.Any()))
                    {
                        foreach (var doc in lst)
                        {
                            IWCheckoutInfo chkoutInfo = Server.RestAgency.DocumentAgent.GetDocumentCheckoutInfo(doc);
                            if (!string.IsNullOrEmpty(chkoutInfo?.checkout_path))
                            {
                                // The first checkout path that resolves to an object ends the
                                // search.
                                IWObject wobj = WCoauthoredDocument.GetWObjectFromPath(chkoutInfo.checkout_path);
                                if (wobj != null)
                                {
                                    // The returned wrapper is for the object the checkout path
                                    // points to, built from its ID, not for the queried document.
                                    checkoutVersion = CreateInstance(WDocumentManager.GetPartialDocumentInfoFromID(wobj.ID), Server);
                                    break;
                                }
                            }
                        }
                    }

                }

                catch (Exception e)
                {

                    // Errors are logged and swallowed, so callers see null instead of an
                    // exception.
                    WProdCloudLog.PublishException(ExceptionType.Error, e, "CoAuthoredVersion");
                }

                return checkoutVersion;
            }
        }

        public IfVelveMexUser CoAuthoringOwner
        {
            get
            {
                // Null unless the record is checked out with a co-authoring checkout path.
                if (!IsCoAuthorCheckedOut)
                    return null;
                // The owner is the in_use_by user, looked up in the document's own database; null
                // if lookup fails.
                IWUser user = Server.RestAgency.UserAgent.GetUser(_wdoc.in_use_by, _wdoc.Database);
                if (user == null)
                    return null;
                return VelveMexUser.CreateInstance(user, Server);
            }
        }

        public string Description
        {
            get { return _wdoc.Description; }
        }

        public IfVelveMexDocumentLink DocumentLink
        {
            // A new link object is created on every access.
            get { return VelveMexDocumentLink.CreateInstance(this); }
        }

        public object DocumentObject
        {
            // Exposes the wrapped IWDocument itself, not a copy made here.
            get { return _wdoc; }
        }

        public string FileExtension
        {
            get { return _wdoc.DocExtension; }
        }

        public string IntegratedCheckoutFileName
        {
            get { return Path.GetFileName(IntegratedCheckoutPath); }
        }

        public string IntegratedCheckoutPath
        {
            get
            {
                string fName = string.Format(@"{0}\{1}\{2}_{3}.{4}", _wdoc.Database, Server.LoginUser.id, _wdoc.DocNum, _wdoc.VersionNumber, _wdoc.DocExtension);
                Log.Debug(string.Format("VelveMexDocument.IntegratedCheckoutPath = {0}", fName));
                return fName;
            }
        }

        public bool IsCheckedOut
        {
            get { return _wdoc.IsCheckedOut; }
        }

        public bool IsCheckedOutByMe
        {
            get
            {
                // User ids are compared case-insensitively, and only while the record is checked
                // out.
                return IsCheckedOut && String.Compare(_wdoc.in_use_by, Server.LoginUser.id, true) == 0;
            }
        }

        public bool IsCoAuthorCheckedOut
        {
            // A checkout counts as co-authoring only when its path is recognised by
            // WCoauthoredDocument.
            get { return IsCheckedOut && WCoauthoredDocument.IsCoauthoredDocument(CheckoutPath); }
        }

        public bool IsLatestVersion
        {
            // Only the value 1 means latest; any other value reads as not latest.
            get { return (_wdoc.IsLatest == 1); }
        }

        /// <summary>
        /// Parses a co-authoring URL into database, document number and user, then finds the
        /// checked-out document whose checkout path resolves to the same object ID. Returns null
        /// for an invalid URL, an unknown database, no match or any exception (logged).
        /// </summary>
        public static IWDocument GetCoauthoredDocument(string docUrl, IWWeldaVoServer server, string m)
        {
            IWDocument document = null;
            try
            {
                var coauthoredDoc = new WCoauthoredDocument(docUrl);
                if (!coauthoredDoc.IsValid)
                {
                    Log.TraceExit();
                    return null;
                }

                if (!server.DatabaseExists(coauthoredDoc.DatabaseName))
                {
                    Log.TraceExit();
                    return null;
                }

                bool isPartialList;
                // Only documents with that number in use by the URL's user are candidates.
                var lst = server.RestAgency.DocumentAgent.GetDocuments(coauthoredDoc.DatabaseName, new WRestQuery().Add("document_number", coauthoredDoc.DocNumber).Add("in_use_by", coauthoredDoc.UserId), out isPartialList);

                // The object parsed from the URL; it serves as the comparison target and is
                // replaced by the matching entry.
                var wsdoc = coauthoredDoc.GetWObject();

                bool found = false;
                if ((lst != null) && (lst.Any()))
                {
                    foreach (var doc in lst)
                    {
                        IWCheckoutInfo chkoutInfo = server.RestAgency.DocumentAgent.GetDocumentCheckoutInfo(doc);
                        if (!string.IsNullOrEmpty(chkoutInfo?.checkout_path))
                        {
                            IWObject wobj = WCoauthoredDocument.GetWObjectFromPath(chkoutInfo.checkout_path);
                            if (wobj != null)
                            {
                                // Object IDs are compared case-insensitively.
                                if (String.Compare(wobj.ID, wsdoc.ID, true) == 0)
                                {
                                    // The match's own database and ID are used for the final
                                    // fetch, not the values parsed from the URL.
                                    wsdoc = new WObject(doc.Database, doc.ID);
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!found)
                {
                    Log.TraceExit();
                    return null;
                }

                document = server.RestAgency.DocumentAgent.GetDocument(wsdoc);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, "GetCoauthoredDocument");
            }

            Log.TraceExit();
            return document;
        }

        public IfVelveMexDocument LatestVersion
        {
            get
            {
                // A record already marked latest returns this same wrapper without a server call.
                if (_wdoc.IsLatest == 1)
                    return this;
                // Otherwise wraps whatever the agent returns for this record, or null when it
                // returns nothing.
                IWDocument doc = Server.RestAgency.DocumentAgent.GetDocument(_wdoc);
                if (doc == null)
                    return null;
                return CreateInstance(doc, Server);
            }
        }

        public IfVelveMexLibrary Library
        {
            get { return VelveMexLibrary.CreateInstance(Server, _wdoc.Database); }
        }

        public long Number
        {
            get { return _wdoc.DocNum; }
        }

        public long Size
        {
            get { return _wdoc.Size; }
        }

        public long Version
        {
            get { return _wdoc.VersionNumber; }
        }

        public object WhereUsed
        {
            get { throw new NotImplementedException(); }
        }

        public string WhereUsedDescription
        {
            get { return _wdoc.workspace_name; }
        }

        public override bool IsOK
        {
            get { return (_wdoc != null); }
        }

        public override string ObjectID
        {
            // E.g. display name "S1", database "DB", number 42, version 3 give
            // "!nrtdms:0:!session:S1:!database:DB:!document:42,3:" followed by a newline, which is
            // part of the value.
            get { return String.Format("!nrtdms:0:!session:{0}:!database:{1}:!document:{2},{3}:\n", Server.Display_name, _wdoc.Database, _wdoc.DocNum, _wdoc.VersionNumber); }
        }

        /// <summary>
        /// Settable factory, so callers can swap in another implementation of IfVelveMexDocument.
        /// </summary>
        public static Func<IWDocument, IWWeldaVoServer, IfVelveMexDocument> CreateInstance { get; set; } =
            (IWDocument document, IWWeldaVoServer server) => { return new VelveMexDocument(document, server); };

        public IfVelveMexDocument CheckinAsNewVersionFrom(string checkinFilePath)
        {
            // Defaults to an empty comment.
            return CheckinAsNewVersionFrom(checkinFilePath, "");
        }

        public IfVelveMexDocument CheckinAsNewVersionFrom(string checkinFilePath, string checkinComment)
        {
            // Defaults to not keeping the document checked out.
            return CheckinAsNewVersionFrom(checkinFilePath, checkinComment, false);
        }

        /// <summary>
        /// Checks, in order, that the file exists, that it is not locked and that the record is
        /// checked out, throwing on the first failure; then creates the new version and returns a
        /// wrapper for it, or null if creation failed.
        /// </summary>
        public IfVelveMexDocument CheckinAsNewVersionFrom(string checkinFilePath, string checkinComment, bool keepCheckedOut)
        {
            Log.TraceEnter();

            if (!VelveMexFile.Exists(checkinFilePath))
            {
                throw new ArgumentException("check-in file does not exist.");
            }

            if (FileInUse(checkinFilePath))
            {
                throw new ArgumentException("check-in file is in use.");
            }

            if (!IsCheckedOut)
            {
                throw new InvalidDataException("document not checked out");
            }

            IWDocument checkin = Server.RestAgency.DocumentAgent.CreateNewVersion(_wdoc, checkinFilePath, checkinComment, keepCheckedOut);
            if (checkin != null)
            {
                // Unlock acts on the record this wrapper holds, which was loaded before the
                // check-in, and runs only when the new version was created.
                Unlock();
            }

            Log.TraceExit();
            return checkin == null ? null : CreateInstance(checkin, Server);
        }

        /// <summary>
        /// Probes for a lock by opening the file for exclusive read-write; only an IOException
        /// counts as in use, and any other exception from the open reaches the caller.
        /// </summary>
        private static bool FileInUse(string filePath)
        {
            IfVelveMexFileStream stream = null;
            try
            {
                stream = VelveMexFileStream.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                // The probe stream is closed in every case so the check itself does not leave the
                // file locked.
                stream?.Close();
            }

            return false;
        }

        public IfVelveMexDocument CheckinReplaceOriginalFrom(string checkinFilePath)
        {
            // Defaults to an empty comment.
            return CheckinReplaceOriginalFrom(checkinFilePath, "");
        }

        public IfVelveMexDocument CheckinReplaceOriginalFrom(string checkinFilePath, string checkinComment)
        {
            // Defaults to not keeping the document checked out.
            return CheckinReplaceOriginalFrom(checkinFilePath, checkinComment, false);
        }

        /// <summary>
        /// Same checks and order as CheckinAsNewVersionFrom, but replaces the current version and
        /// does not call Unlock.
        /// </summary>
        public IfVelveMexDocument CheckinReplaceOriginalFrom(string checkinFilePath, string checkinComment, bool keepCheckedOut)
        {
            Log.TraceEnter();

            if (!VelveMexFile.Exists(checkinFilePath))
            {
                throw new ArgumentException("check-in file does not exist.");
            }

            if (FileInUse(checkinFilePath))
            {
                throw new ArgumentException("check-in file is in use.");
            }

            if (!IsCheckedOut)
            {
                throw new InvalidDataException("document not checked out");
            }

            IWDocument checkin = Server.RestAgency.DocumentAgent.CheckinDocument(_wdoc, checkinFilePath, checkinComment, keepCheckedOut);

            Log.TraceExit();
            return checkin == null ? null : CreateInstance(checkin, Server);
        }

        public void CheckoutTo(string localCheckoutPath)
        {
            // Defaults to an empty comment.
            CheckoutTo(localCheckoutPath, "");
        }

        public void CheckoutTo(string localCheckoutPath, string checkoutComment)
        {
            // Passes default(DateTime) as the due date.
            CheckoutTo(localCheckoutPath, checkoutComment, default(DateTime));
        }

        /// <summary>
        /// If the record is already checked out, by anyone, the existing checkout file is copied to
        /// the local path; otherwise the document is checked out with the local path and comment
        /// recorded, then downloaded there.
        /// </summary>
        public void CheckoutTo(string localCheckoutPath, string checkoutComment, DateTime dueDate)
        {
            Log.TraceEnter();

            if (IsCheckedOut)
            {
                // The copy needs the stored checkout file to be reachable from this machine.
                if (!VelveMexFile.Exists(CheckoutPath))
                {
                    throw new InvalidDataException("checked out path does not exist");
                }

                LocalCopy(CheckoutPath, localCheckoutPath);
            }
            else
            {
                IWCheckoutInfo chkOutInfo = new WCheckoutInfo { checkout_path = localCheckoutPath, checkout_comment = checkoutComment };

                if (!Server.RestAgency.DocumentAgent.CheckoutDocument(_wdoc, chkOutInfo))
                {
                    throw new InvalidDataException(string.Format("failed to check out document {0}", _wdoc.ID));
                }

                // The download runs only after the checkout succeeded, so this exception follows a
                // checkout that already took place.
                if (!Server.RestAgency.DocumentAgent.DownloadDocument(_wdoc, localCheckoutPath))
                {
                    throw new InvalidDataException(string.Format("failed to download document {0}", _wdoc.ID));
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Throws if the source is missing or the destination folder cannot be made; an existing
        /// destination file is overwritten.
        /// </summary>
        private static void LocalCopy(string srcFilePath, string destFilePath)
        {
            if (!VelveMexFile.Exists(srcFilePath))
            {
                throw new ArgumentOutOfRangeException("srcFilePath", "source file does not exist");
            }

            if (!EnsureFolderExistence(destFilePath, false, false))
            {
                throw new ArgumentOutOfRangeException("destFilePath", "cannot create destination folder path");
            }

            VelveMexFile.Copy(srcFilePath, destFilePath, true);
        }

        /// <summary>
        /// Derives the folder from a file path unless isFolderPath is set; with forceRecreate an
        /// existing folder is deleted with its contents first. Exceptions are logged and reported
        /// as false.
        /// </summary>
        private static bool EnsureFolderExistence(string fullName, bool isFolderPath, bool forceRecreate)
        {
            try
            {
                string dirName = isFolderPath ? fullName : Path.GetDirectoryName(fullName);

                bool isDir = VelveMexDirectory.Exists(dirName);
                if (isDir && forceRecreate)
                {
                    // Delete existing folder.
                    VelveMexDirectory.RecursiveDelete(dirName);
                    isDir = false;
                }
                if (!isDir)
                {
                    VelveMexDirectory.CreateDirectory(dirName);
                }

                return true;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "EnsureFolderExistence");
            }

            return false;
        }

        public void CleanupPortable()
        {
        }

        public void CoAuthorAddVersionHistory(string comment)
        {
            // Commits right away, so any entries loaded earlier and not yet committed are sent in
            // the same request.
            LoadModifyHistory(comment, null);
            CommitLoadedHistories();
        }

        public void CoAuthorAddViewHistory(string comment)
        {
            // Commits right away, together with any earlier uncommitted entries.
            LoadViewHistory(comment);
            CommitLoadedHistories();
        }

        /// <summary>
        /// Rebuilds the permission set from the document's security: default public or view access
        /// sets a flag, each resolvable user ACL becomes an email entry, and the author is added
        /// with read-write. If security cannot be fetched, the set is left empty.
        /// </summary>
        public void ConvertSecurityToPermissions(IfVelveMexUserPermissions permissions)
        {
            Log.TraceEnter();

            // Cleared first so stale entries never mix with the result, even when the security
            // lookup fails.
            permissions.Clear();

            IWSecurity security = Server.RestAgency.DocumentAgent.GetDocumentSecurity(_wdoc);
            if (security == null)
            {
                Log.Error("failed to get document security, id: " + _wdoc.ID);
                Log.TraceExit();
                return;
            }

            // Any other default security type sets neither flag.
            switch (security.DefaultSecurity)
            {
                case WSecurityType.kWSecurityTypePublic:
                    permissions.PublicPermission = true;
                    break;

                case WSecurityType.kWSecurityTypeView:
                    permissions.ViewPermission = true;
                    break;
            }

            foreach (IWACL acl in security.ACLs)
            {
                switch (acl.type)
                {
                    case "group":
                        // The continue statements skip the error log below, so only unrecognised
                        // ACL types reach it.
                        continue;

                    case "user":
                        IWUser userFromAcl = Server.RestAgency.UserAgent.GetUser(acl.id);
                        if (userFromAcl == null)
                        {
                            Log.Error("failed to resolve user " + acl.id + ", ignored");
                            continue;
                        }

                        // An access value the mapping does not know becomes CO_NONE.
                        VelveMexAccessRight right = ConvertAccessRights(acl.access);
                        permissions.Add(userFromAcl.email, right);
                        continue;
                }

                Log.Error("unsupported document security type " + acl.type);
            }

            // The author is added last, after any ACL entry for the same email, always with
            // read-write.
            IWUser author = Server.RestAgency.UserAgent.GetUser(_wdoc.Author);
            if (author != null)
            {
                permissions.Add(author.email, VelveMexAccessRight.CO_READ_WRITE);
            }

            Log.TraceExit();
        }

        private static VelveMexAccessRight ConvertAccessRights(WSAccessRights access)
        {
            // Stays CO_NONE for any access value not listed below.
            VelveMexAccessRight right = VelveMexAccessRight.CO_NONE;
            switch (access)
            {
                case WSAccessRights.read_write:
                    right = VelveMexAccessRight.CO_READ_WRITE;
                    break;

                case WSAccessRights.read:
                    right = VelveMexAccessRight.CO_READ;
                    break;

                case WSAccessRights.no_access:
                    right = VelveMexAccessRight.CO_NO_ACCESS;
                    break;
            }

            return right;
        }

        public object GetProfileValueByID(int profileID)
        {
            // The integer is cast straight to the attribute enum; no range check is made here.
            return _wdoc.GetAttributeValueByID((WSProfileAttributeID) profileID);
        }

        public void Refresh()
        {
        }

        public bool Unlock()
        {
            Log.TraceEnter();

            // Decided from the loaded record; no server call is made when it says not checked out.
            if (!IsCheckedOut)
            {
                Log.TraceExit("false; document not checked out, nothing to unlock");
                return false;
            }

            bool unlocked = Server.RestAgency.DocumentAgent.UnlockDocument(_wdoc);
            Log.TraceExit(string.Format("{0}", unlocked));
            return unlocked;
        }

        /// <summary>
        /// Tries the server's update API; a 405 reply means it is unsupported, and then the record
        /// is unlocked and checked out again with the new path. Any other failure is only logged,
        /// not thrown.
        /// </summary>
        public void UpdateCheckoutPath(string newCheckoutPath)
        {
            Log.TraceEnter();

            if (!IsCheckedOut)
            {
                throw new InvalidDataException("document not checked out");
            }

            if (!Server.RestAgency.DocumentAgent.UpdateDocumentCheckoutPath(_wdoc, newCheckoutPath))
            {
                if ((Server.RestAgency.DocumentAgent as IWRestAgentStatus).LastReturnCode == 405) // not supported
                {
                    Log.Debug("server does not support API to update checkout path, fallback");

                    // If unlocking fails, the method returns quietly and the old checkout path
                    // stays.
                    if (!Unlock())
                    {
                        Log.TraceExit("abort, unlock failed");
                        return;
                    }

                    // The new checkout carries only the path; no comment is put in the new
                    // checkout info.
                    IWCheckoutInfo ckinfo = new WCheckoutInfo { checkout_path = newCheckoutPath };
                    if (!Server.RestAgency.DocumentAgent.CheckoutDocument(_wdoc, ckinfo))
                    {
                        throw new InvalidDataException(string.Format("failed to update checkout path for document {0}", _wdoc.ID));
                    }
                }
                else
                {
                    Log.Error(string.Format("failed to update document {0} checkout path to {1}", _wdoc.ID, newCheckoutPath));
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Pending history entries, created on first load and emptied by each commit.
        /// </summary>
        private List<IWDocumentHistory> HistoryRequest { get; set; }

        public void LoadModifyHistory(string comments, string userEmail)
        {
            if (HistoryRequest == null)
            {
                HistoryRequest = new List<IWDocumentHistory>();
            }

            string userId = null;
            // The email becomes a user id only when the lookup returns exactly one user; with no
            // match, several matches or a blank email the user stays null.
            if (!string.IsNullOrWhiteSpace(userEmail))
            {
                IWUser[] users = Server.RestAgency.UserAgent.LookupUsers(new WRestQuery().Add("email", userEmail));
                if (users != null && users.Length == 1)
                {
                    userId = users[0].id;
                }
            }

            HistoryRequest.Add(new WDocumentHistory
            {
                activity_code = IWDocumentHistoryType.iwHistoryModify,
                comments = comments,
                application = VelveMexProcess.GetCurrentProcess().ProcessName,
                location = Environment.MachineName,
                user = userId,
                pages_printed = -1,
                duration = -1
            });
        }

        public void LoadViewHistory(string comments)
        {
            if (HistoryRequest == null)
            {
                HistoryRequest = new List<IWDocumentHistory>();
            }

            // Unlike the modify entry, no user field is set here.
            HistoryRequest.Add(new WDocumentHistory
            {
                activity_code = IWDocumentHistoryType.iwHistoryView,
                comments = comments,
                application = VelveMexProcess.GetCurrentProcess().ProcessName,
                location = Environment.MachineName,
                pages_printed = -1,
                duration = -1
            });
        }

        /// <summary>
        /// Returns 0 when nothing was ever loaded; otherwise the status code of the agent's last
        /// request.
        /// </summary>
        public int CommitLoadedHistories()
        {
            if (HistoryRequest == null)
            {
                return 0; // nothing committed
            }

            // The list is cleared after sending, so a later commit sends only new entries.
            if (!Server.RestAgency.DocumentAgent.UpdateDocumentHistory(_wdoc, HistoryRequest.ToArray()))
            {
                Log.Error(string.Format("failed to log activities on document {0}", _wdoc.ID));
            }
            // Entries are dropped even when the update failed, so they are never retried; a list
            // already emptied by an earlier commit is still sent as an empty array.
            HistoryRequest.Clear();

            return (Server.RestAgency.DocumentAgent as IWRestAgentStatus).LastReturnCode;
        }
    }
}
