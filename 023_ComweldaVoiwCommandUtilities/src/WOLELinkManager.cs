using System;
using System.IO;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Jaldenex.Worksite.Common.OLELink;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Reads and writes the link stream that lists the partial documents embedded in an Office
    /// file. It uses OLE structured storage for compound files and the link stream of the package
    /// for OpenXML files.
    /// </summary>
    public class WOLELinkManager : IWOLELinkManager
    {
        /// <summary>
        /// This is the name of the storage stream that holds the link string in compound files.
        /// Reading and writing must use the same name, or existing links are not found.
        /// </summary>
        private const string IMFile_LINKS = "weldaVo_FileLinks";

        readonly IWDocument _wDoc;
        readonly string _filePath;

        public WOLELinkManager(string strFileName)
        {
            _wDoc = WDocumentManager.GetWObjectFromPath(strFileName);
            _filePath = strFileName;
        }

        /// <summary>
        /// When no path is given, the document's own path is used. If the document has no path
        /// either, its checkout path fills both, so later file checks have a path to work with.
        /// </summary>
        public WOLELinkManager(IWDocument doc, string strFileName = null)
        {
            _wDoc = doc;
            _filePath = strFileName;

            //
            // Check errors
            //
            if (string.IsNullOrEmpty(_filePath))
            {
                _filePath = _wDoc.FilePath;
            }

            // This copies the resolved path back into the document only when the document had
            // none, so an existing document path is never overwritten here.
            if (string.IsNullOrEmpty(_wDoc.FilePath))
            {
                // This covers the case where neither path is known but a checkout path exists. It
                // returns early so the empty path below is not written over the checkout path.
                if (string.IsNullOrEmpty(_filePath) && !string.IsNullOrEmpty(_wDoc.checkout_path))
                {
                    _wDoc.FilePath = _wDoc.checkout_path;
                    _filePath = _wDoc.FilePath;
                    return;
                }

                _wDoc.FilePath = _filePath;
            }
        }

        public IWDocument MainDocument
        {
            get { return _wDoc; }
        }

        /// <summary>
        /// Read weldaVo Link from a specified file in Unicode encoding
        /// weldaVo link is a string that describes a collection of partial
        /// documents
        /// </summary>
        /// <returns></returns>
        public string GetLinksFromFile()
        {
            // Compound files and OpenXML packages store the link in different places, so each
            // needs its own reader.
            if (_wDoc.IsCompoundFile)
            {
                return GetLinkFromCompoundFile(false);
            }
            else
            {
                var lFile = FileFormat.Auto;
                var lnk = GetOpenXMLDocFileValues(out lFile);

                // Auto means the package was not opened as OpenXML or the read failed. In either
                // case an empty string is returned, never a partial value.
                if (lFile != FileFormat.Auto && !String.IsNullOrEmpty(lnk))
                {
                    return lnk;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The Opened variants read files that an Office application may still hold open. So the
        /// compound file is opened with shared, transacted access, and the OpenXML file through a
        /// stream that allows other writers.
        /// </summary>
        public string GetLinksFromOpenedWordFile()
        {
            if (_wDoc.IsCompoundFile)
            {
                return GetLinkFromCompoundFile(true);
            }
            return GetOpenedXMLDocFileValues(FileFormat.Word);
        }

        public string GetLinksFromOpenedExcelFile()
        {
            if (_wDoc.IsCompoundFile)
            {
                return GetLinkFromCompoundFile(true);
            }
            return GetOpenedXMLDocFileValues(FileFormat.Excel);
        }

        public string GetLinksFromOpenedPowerPointFile()
        {
            if (_wDoc.IsCompoundFile)
            {
                return GetLinkFromCompoundFile(true);
            }
            return GetOpenedXMLDocFileValues(FileFormat.PPoint);
        }

        /// <summary>
        /// Get a list of partial documents and their file paths
        /// </summary>
        /// <param name="links">weldaVo Links Data Structure</param>
        /// <returns></returns>
        public IWObjects GetLinkedPartialDocuments(out string links)
        {
            // The raw link string is always returned through the out parameter. An empty link
            // gives null rather than an empty collection.
            links = GetLinksFromFile();
            if (string.IsNullOrEmpty(links))
            {
                return null;
            }
            return ParseLinks(links);
        }

        /// <summary>
        /// Write iWLink string to the file
        /// </summary>
        /// <returns></returns>
        public bool ShouldUpdateLinks()
        {
            // Each check returns false without touching the file: no path, no link property, the
            // file is missing, or it is read-only.
            if (string.IsNullOrEmpty(_filePath))
            {
                return false;
            }

            if (_wDoc.AdditionalProperties?.ItemByName("weldaVoLink")?.Value == null)
            {
                return false;
            }

            if (FileUtil.FileExists(_filePath) != 1)
            {
                return false;
            }

            if (FileUtil.IsReadOnly(_filePath))
            {
                return false;
            }

            // The writer is chosen by container type, the same way GetLinksFromFile chooses its
            // reader.
            if (_wDoc.IsCompoundFile)
            {
                return WriteWeldaVoStreamToCompoundFile();
            }
            return ModifyOpenXMLFile();
        }

        /// <summary>
        /// This must be operational in the interop process, not external process
        /// </summary>
        /// <returns></returns>
        private string GetOpenXMLDocFileValues(out FileFormat lFileFormat)
        {
            bool isOpen = false;
            WSCompoundDocument nwDoc = null;
            lFileFormat = FileFormat.Auto;
            try
            {
                nwDoc = new WSCompoundDocument();

                // The file is opened read-only. isOpen is set only after Open succeeds, so the
                // finally block closes only a document that was actually opened.
                nwDoc.Open(_filePath, false);
                isOpen = true;

                // Using BFileName in the CustomXMLPart in the OpenXML package is a
                // a little more efficient.  However, that requires the document being closed since
                // to get more info, it relies on zip classes which will tax opening this
                // document unnecessarily. If the document is open in the WordProcessingDocument, the open file
                // format will be used.  When we use the open API, the actual file format won't be used.
                if (!nwDoc.OpenXMLPackage)
                {
                    nwDoc.Close();
                    isOpen = false;
                    return string.Empty;
                }

                lFileFormat = nwDoc.FileFormat;
                string link = ((IWSLinkStream)nwDoc)?.Stream;
                // Only strings that contain the NetRight marker are treated as weldaVo links. Any
                // other string gives an empty result.
                if (!String.IsNullOrEmpty(link) && link.IndexOf("NetRight") > 0)
                {
                    return link;
                }
            }
            catch (Exception ex)
            {
                // write to send ErrLog
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex,
                    nameof(ModifyOpenXMLFile));
            }
            finally
            {
                if (isOpen) nwDoc?.Close();
            }

            return string.Empty;
        }

        private string GetOpenedXMLDocFileValues(FileFormat lFileFormat)
        {
            string strOutput = string.Empty;
            bool isOpen = false;

            WSCompoundDocument nwDoc = null;
            try
            {
                // FileShare.ReadWrite lets the file be read while an Office application still has
                // it open for writing.
                using (Stream inputStream = new FileStream(
                    _filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    nwDoc = new WSCompoundDocument();

                    nwDoc.Open(inputStream, false, lFileFormat);

                    isOpen = true;
                    strOutput = ((IWSLinkStream)nwDoc)?.Stream;

                    // NetRight should appear ONLY for weldaVo link. For ECM link, the string will be "NetiWare".
                    if (!String.IsNullOrEmpty(strOutput) && strOutput.IndexOf("NetRight", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        return strOutput;
                    }
                }
            }
            catch (Exception ex)
            {
                // write to send ErrLog
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex,
                    nameof(ModifyOpenXMLFile));
            }
            finally
            {
                if (isOpen) nwDoc?.Close();
            }

            return string.Empty;
        }

        private bool ModifyOpenXMLFile()
        {
            bool retVal = false;
            bool isOpen = false;
            WSCompoundDocument nwDoc = null;
            try
            {
                nwDoc = new WSCompoundDocument();

                // The package is opened for writing. The link is stored by setting the Stream
                // property.
                nwDoc.Open(_filePath, true);
                isOpen = true;

                //Using BFileName in the CustomXMLPart in the OpenXML package is a
                //a little more efficient.  HOwever, that requires the document being closed since
                //to get more info, it relies on zip classes which will tax opening this
                //document unnecessarily. If the document is open in the WordProcessingDocument, the open file
                //format will be used.  When we use the open API, the actual file format won't be used.
                if (!nwDoc.OpenXMLPackage)
                {
                    nwDoc.Close();
                    isOpen = false;
                    return false;
                }

                ((IWSLinkStream)nwDoc).Stream = _wDoc.AdditionalProperties?.ItemByName("weldaVoLink")?.Value;
                retVal = true;
            }
            catch (Exception ex)
            {
                // write to send ErrLog
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex,
                    nameof(ModifyOpenXMLFile));
            }
            finally
            {
                if (isOpen) nwDoc?.Close();
            }
            return retVal;
        }

        /// <summary>
        /// To convert the string of
        /// server_name?partialdocnumber of partialdoc?ALWAYS_LATEST_VERSIONDOCNUM=Y*
        /// to  a list of partial documents IWPartialDocument
        /// </summary>
        /// <returns>
        /// properties of a partial document: weldaVoLink
        /// </returns>
        private static IWObjects ParseLinks(string linkSources)
        {
            IWObjects parts = new WObjects();
            if (string.IsNullOrEmpty(linkSources))
            {
                return parts;
            }

            // Example: "x?!session:srv:!database:db:!document:12,3:?Y*" splits on '*' into link
            // entries. Each entry splits on '?' into [label, iwl, always-latest flag].
            var links = linkSources.Split('*');
            foreach (var curLink in links)
            {
                if (string.IsNullOrEmpty(curLink))
                {
                    continue;
                }

                var values = curLink.Split('?');
                // Entries with fewer than three '?' fields, or whose iwl yields no id, are skipped
                // silently.
                if (values.Length < 3)
                {
                    continue;
                }

                var iwl = values[1];
                var alwaysLatest = values[2];

                string serverName;
                string id;
                ParsingIWL(iwl, out serverName, out id);

                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                IWPartialDocument partialDoc = new WPartialDocument(id, null, serverName);
                // Only "Y", in any case, sets AlwaysLatest. Any other value leaves the default.
                if (string.Compare(alwaysLatest, "Y", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    partialDoc.AlwaysLatest = true;
                }

                parts.AddItem(partialDoc);
            }

            return parts;
        }

        /// <summary>
        /// Given an iwl with session, database and document parameters,
        /// return the serverName and id
        /// </summary>
        /// <param name="iwl">iwl string</param>
        /// <param name="ServerName"></param>
        /// <param name="id">databaseName!DocNum.vNum</param>
        private static void ParsingIWL(string iwl, out string ServerName, out string id)
        {
            // Both outputs start empty, so every early return leaves an empty id, which the caller
            // uses to skip the entry.
            ServerName = string.Empty;
            id = string.Empty;

            if (string.IsNullOrEmpty(iwl))
            {
                return;
            }

            string DatabaseName = string.Empty;

            Match iwlMatch = null;

            // Find the Server parameter
            try
            {
                // The lazy match stops at the first ':' after the key. Example:
                // "!session:srv:!database:db:!document:12,3:" gives server "srv", database "db"
                // and document "12,3", so id is "db!12.3". The two-second timeout bounds the cost
                // of very long inputs.
                iwlMatch = Regex.Match(iwl, @"!session:(.+?)\:", RegexOptions.None, TimeSpan.FromSeconds(2));
                if (!iwlMatch.Success)
                {
                    // The session parameter is required. Without it, no id is produced even if a
                    // document parameter exists.
                    return;
                }

                ServerName = iwlMatch.Groups[iwlMatch.Groups.Count - 1].Value;
            }
            catch (RegexMatchTimeoutException ex)
            {
                Log.Warn("WOLELinkManager.ParsingIWL: Regex timeout on session", ex);
                return;
            }

            // Find the Database parameter
            try
            {
                // The database parameter is optional. If it is missing, the id starts with "!".
                iwlMatch = Regex.Match(iwl, @"!database:(.+?)\:", RegexOptions.None, TimeSpan.FromSeconds(2));
                if (iwlMatch.Success)
                {
                    DatabaseName = iwlMatch.Groups[iwlMatch.Groups.Count - 1].Value;
                }
            }
            catch (RegexMatchTimeoutException ex)
            {
                Log.Warn("WOLELinkManager.ParsingIWL: Regex timeout on database", ex);
            }

            // Find the Document parameter
            try
            {
                iwlMatch = Regex.Match(iwl, @"!document:(.+?)\:", RegexOptions.None, TimeSpan.FromSeconds(2));
                if (iwlMatch.Success)
                {
                    //split docNumber and version on the comma
                    string[] values = iwlMatch.Groups[iwlMatch.Groups.Count - 1].Value.Split(',');
                    id = DatabaseName + "!" + values[0] + "." + values[1];
                }
            }
            catch (RegexMatchTimeoutException ex)
            {
                Log.Warn("WOLELinkManager.ParsingIWL: Regex timeout on document", ex);
            }
        }

        /// <summary>
        /// When blockNone is true, the file is opened shared and transacted so that a file held by
        /// Office can still be read. When it is false, exclusive access is required, and opening
        /// fails if the file is in use.
        /// </summary>
        private string GetLinkFromCompoundFile(bool blockNone)
        {
            try
            {
                if (_wDoc == null || string.IsNullOrEmpty(_wDoc.FilePath))
                {
                    return string.Empty;
                }

                if (FileUtil.FileExists(_filePath) != 1)
                {
                    return string.Empty;
                }

                // This is the read-only mode used for the whole storage. Neither mode writes to
                // the file.
                NativeMethods.STGM stgm = blockNone ? NativeMethods.STGM.READ | NativeMethods.STGM.SHARE_DENY_NONE | NativeMethods.STGM.TRANSACTED
                                        : NativeMethods.STGM.READ | NativeMethods.STGM.SHARE_EXCLUSIVE;
                NativeMethods.StgOpenStorage(_filePath, null, stgm, IntPtr.Zero, 0, out IStorage storage);
                if (storage != null)
                {
                    ComTypes.IStream stream = null;
                    try
                    {
                        // A file without the link stream makes OpenStream throw. That case is
                        // logged and treated as having no link.
                        storage.OpenStream(IMFile_LINKS, IntPtr.Zero, (uint)(NativeMethods.STGM.READ | NativeMethods.STGM.SHARE_EXCLUSIVE), 0, out stream);
                    }
                    catch
                    {
                        Log.Debug(_filePath + " does not contain any classic link.");
                    }
                    string link = string.Empty;

                    if (stream != null)
                    {
                        long offset = 0;
                        stream.Seek(offset, 0, IntPtr.Zero);
                        stream.Stat(out ComTypes.STATSTG stats, 1);

                        // Only the low 32 bits of the stream size are used. Example: a size of 20
                        // gives lowPart 20 and a 20-byte buffer, which is decoded as UTF-16.
                        long results = stats.cbSize;
                        long highPart = (results >> 32) << 32;
                        int lowPart = (int)(results - highPart);
                        IntPtr finalResults = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)));
                        int size = lowPart;
                        byte[] contents = new byte[size];
                        stream.Read(contents, contents.Length, finalResults);
                        link = System.Text.Encoding.Unicode.GetString(contents);
                    }

                    // The stream and storage are released before returning, so the file is not
                    // left locked.
                    ComUtil.ComRelease(stream);
                    ComUtil.ComRelease(storage);
                    return link;
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex, "GetLinkFromCompoundFile");
            }

            return string.Empty;
        }


        private bool WriteWeldaVoStreamToCompoundFile()
        {
            if (!_wDoc.HasWorkSiteLink)
            {
                return false;
            }

            bool retVal = false;
            try
            {
                string linkString = _wDoc.AdditionalProperties.ItemByName("weldaVoLink").Value;
                if (string.IsNullOrEmpty(linkString))
                {
                    return false;
                }

                Log.TraceEnter();

                IStorage storage = null;
                // Opening the storage for exclusive read and write fails while another process has
                // the file open. That failure leaves storage null and returns false.
                NativeMethods.StgOpenStorage(_filePath, null,
                    NativeMethods.STGM.READWRITE | NativeMethods.STGM.SHARE_EXCLUSIVE, IntPtr.Zero, 0, out storage);

                if (storage != null)
                {
                    ComTypes.IStream imunfile = null;
                    try
                    {
                        storage.OpenStream(IMFile_LINKS, IntPtr.Zero, (uint)(NativeMethods.STGM.READWRITE | NativeMethods.STGM.SHARE_EXCLUSIVE), 0, out imunfile);
                    }
                    catch
                    {
                    }

                    //
                    // No weldavo_filelink stream exists in the Object
                    // Create weldavo_filelink stream with weldaVo Link string
                    //
                    if (imunfile == null)
                    {
                        storage.CreateStream(IMFile_LINKS,
                            (uint)(NativeMethods.STGM.READWRITE | NativeMethods.STGM.SHARE_EXCLUSIVE),
                            0, 0, out imunfile);
                    }

                    // Save weldaVoLink in Unicode encoding, over the old link of an existing stream
                    if (imunfile != null)
                    {
                        byte[] buffer2 = System.Text.Encoding.Unicode.GetBytes(linkString);
                        imunfile.SetSize(buffer2.Length);
                        imunfile.Write(buffer2, buffer2.Length, IntPtr.Zero);
                    }

                    //
                    // Commit changes:
                    // Modification made to the storage object can be committed from time to time via the Commit method. 
                    // Although most changes are transacted, there are exceptions. For example, for conventional files 
                    // opened using STGM_DIRECT, writes can occur directly to the file without transactions.
                    //
                    // factor: 0 -> STGC
                    //
                    storage.Commit(0);

                    ComUtil.ComRelease(imunfile);
                    ComUtil.ComRelease(storage);

                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex, "WriteWeldaVoStreamToCompoundFile");
            }

            Log.TraceExit();
            return retVal;
        }
    }

}
