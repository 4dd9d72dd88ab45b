/*
 * Holds request-side helpers for the portable document service. Small wrapper classes shape
 * responses. iwDocFilters turns query parameters, an optional type cookie and the host process
 * name into a document predicate plus a cache key. Two comparers order documents and workspaces
 * newest first, and iwPaging reads offset and limit. Cached filter results are keyed by FilterUID,
 * so filters with equal keys are treated as giving equal results; offset, limit and exclude_docs
 * are not part of the key.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Linq;
using weldaVo.Utilities;

namespace iwPortable
{
    public class iwDataWrapper
    {
        public object data;
        public long total_count;
    }
    public class iwResultsWrapper
    {
        public object results;
    }
    public class iwDataWorkspaceWrapper
    {
        public iwPortableWorkspace data;
    }

    public class iwDataFolderWrapper
    {
        public iwPortableWorkspaceFolder data;
    }

    public class iwDataDocumentWrapper
    {
        public iwPortableDocument data;
        public iwDataDocumentWrapper(iwPortableDocument d)
        {
            data = d;
        }
    }

    public class iwDocFilters : IPaging
    {
        private Boolean _hasTypeFilter = false;
        private String[] _fileExtFilter = new String[] { };
        private Boolean _hasFileExtFilter = false;
        private String[] _types;
        private String _nameFilter;
        private Boolean _hasNameFilter = false;
        private String _authorFilter;
        private String _anywhereFilter;
        private String _docnumFilter;
        private Boolean _hasDocNumberFilter = false;
        private Boolean _hasAuthorFilter = false;
        private Boolean _hasAnywhereFilter = false;
        private String _filter_uid;
        private string _appname;
        private Boolean _exclude_docs = false;

        /// <summary>
        /// Only the query-parameter constructor sets this; the type-and-name constructor leaves it
        /// null.
        /// </summary>
        private iwPaging paging;

        /// <summary>
        /// Builds a filter from a comma-separated type list and a name, leaving the author,
        /// anywhere and document-number filters off. A name of only spaces turns the name filter
        /// off. A type string such as "doc, email" becomes the trimmed list ["doc", "email"].
        /// </summary>
        public iwDocFilters(String typeFilter, String nameFilter)
        {
            _hasNameFilter = string.Empty != nameFilter.Trim();
            _hasTypeFilter = string.Empty != typeFilter.Trim();
            _types = trimTypeFilters(typeFilter.Split(new Char[] { ',' }));
            _nameFilter = nameFilter.ToLower();
            SetFileExtFilter();
            SetFilterUID(typeFilter);
        }

        /// <summary>
        /// Concatenates a tagged part for each active filter in a fixed order. For types
        /// "doc,email" and name "Plan" in WINWORD the key is "t:doc,emailn:planf:WINWORD". The type
        /// part uses the raw string, so "doc,email" and "doc, email" give different keys.
        /// </summary>
        private void SetFilterUID(string types)
        {
            _filter_uid = (_hasTypeFilter ? "t:" + types : string.Empty)
                          + (_hasNameFilter ? "n:" + _nameFilter : string.Empty)
                          + (_hasAuthorFilter ? "a:" + _authorFilter : string.Empty)
                          + (_hasDocNumberFilter ? "d:" + _docnumFilter : string.Empty)
                          + (_hasAnywhereFilter ? "y:" + _anywhereFilter : string.Empty)
                          + (_hasFileExtFilter ? "f:" + _appname : string.Empty);
        }

        public string FilterUID {
            get
            {
                return _filter_uid;
            }
        }

        private void SetFileExtFilter()
        {
            // The host executable name, upper-cased and without its extension, picks the extension
            // list. An unrecognized host falls back to the Word list, so each construction ends
            // with the extension filter on.
            string appname = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName).ToUpperInvariant();
            _appname = appname;
            switch (appname)
            {
                case "WINWORD":
                    SetWordFileExtFilter();
                    break;
                case "EXCEL":
                    SetExcelFileExtFilter();
                    break;
                case "POWERPNT":
                    SetPowerPointFileExtFilter();
                    break;
                case "ACROBAT":
                case "ACRORD32":
                    SetAcrobatFileExtFilter();
                    break;
                case "VISIO":
                    SetVisioFileExtFilter();
                    break;
                case "WINPROJ":
                    SetProjectFileExtFilter();
                    break;
                default:
                    SetWordFileExtFilter();
                    break;
            }
        }

        private void SetWordFileExtFilter()
        {
            _fileExtFilter = new String[]
            {
                "doc",
                "docm",
                "docx",
                "dot",
                "dotm",
                "dotx",
                "htm",
                "html",
                "mht",
                "mhtml",
                "odt",
                "txt",
                "rtf",
                "xml"
            };
            _hasFileExtFilter = true;
        }

        private void SetExcelFileExtFilter()
        {
            _fileExtFilter = new String[]
            {
                "csv",
                "dif",
                "html",
                "mhtml",
                "prn",
                "slk",
                "txt",
                "xla",
                "xlam",
                "xls",
                "xlsx",
                "xlsm",
                "xlsb",
                "xls",
                "xlt",
                "xltm",
                "xltx"
            };
            _hasFileExtFilter = true;
        }

        private void SetPowerPointFileExtFilter()
        {
            _fileExtFilter = new String[]
            {
                "htm",
                "html",
                "mht",
                "mhtml",
                "pot",
                "potm",
                "potx",
                "pps",
                "ppsm",
                "ppsx",
                "ppt",
                "pptm",
                "pptx",
                "xml"
            };
            _hasFileExtFilter = true;
        }

        private void SetAcrobatFileExtFilter()
        {
            _fileExtFilter = new String[]
            {
                "pdf"
            };
            _hasFileExtFilter = true;
        }

        private void SetVisioFileExtFilter()
        {
            _fileExtFilter = new String[]
            {
                "vdw",
                "vdx",
                "vsd",
                "vsdm",
                "vsdx",
                "vss",
                "vssm",
                "vssx",
                "vst",
                "vstm",
                "vstx",
                "vsw",
                "vsx",
                "vtx"
            };
            _hasFileExtFilter = true;
        }

        private void SetProjectFileExtFilter()
        {
            _fileExtFilter = new String[]
            {
                "mpp",
                "mpt"
            };
            _hasFileExtFilter = true;
        }

        /// <summary>
        /// Returns the URL-decoded value of the named cookie. It returns an empty string, never
        /// null, when there are no cookies or when any step throws, such as when the cookie is
        /// absent.
        /// </summary>
        private String getCookie(CookieCollection cookies, String name)
        {
            if (cookies != null)
            {
                try
                {
                    return (WebUtility.UrlDecode(getValueFromCookie(cookies[name].ToString())));
                }
                catch (Exception)
                {
                }

            }
            return string.Empty;
        }

        /// <summary>
        /// Splits the cookie's name=value text on '=' and takes the second piece, so
        /// "DefaultTypeFilter=doc" gives "doc".
        /// </summary>
        private String getValueFromCookie(String value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                String[] split_value = value.Split(new Char[] { '=' });
                return (split_value.Length == 0) ? string.Empty : split_value[1];
            }
            return string.Empty;
        }

        /// <summary>
        /// Trims each entry in place and returns the same array.
        /// </summary>
        private String[] trimTypeFilters(String[] types)
        {
            for (Int32 i = 0; i < types.Length; i++)
            {
                types[i] = types[i].Trim();
            }
            return types;
        }

        /// <summary>
        /// Text filters are lower-cased for case-insensitive substring matching, except
        /// document_number, which is matched as given. A type query parameter, even an empty one,
        /// takes precedence over the DefaultTypeFilter cookie. Without it the cookie value is used,
        /// possibly empty.
        /// </summary>
        public iwDocFilters(NameValueCollection queryParameters, CookieCollection cookies = null)
        {
            _nameFilter = (queryParameters.Get("name") ?? string.Empty).ToLower();
            _authorFilter = (queryParameters.Get("owner") ?? string.Empty).ToLower();
            _anywhereFilter = (queryParameters.Get("anywhere") ?? string.Empty).ToLower();
            _docnumFilter = queryParameters.Get("document_number") ?? string.Empty;
            _hasNameFilter = string.Empty != nameFilter.Trim();
            _hasAuthorFilter = string.Empty != _authorFilter;
            _hasAnywhereFilter = string.Empty != _anywhereFilter;
            _hasDocNumberFilter = string.Empty != _docnumFilter;
            var defaultTypeFilter = getCookie(cookies, @"DefaultTypeFilter");
            String type_filter_string = queryParameters.Get("type") ?? defaultTypeFilter ?? String.Empty;
            Log.Info("defaultTypeFilter=" + defaultTypeFilter + "type=" + type_filter_string);
            _exclude_docs = ConvertToBool(queryParameters.Get("exclude_docs"));
            _hasTypeFilter = string.Empty != type_filter_string.Trim();
            _types = trimTypeFilters(type_filter_string.Split(new Char[] { ',' }));
            paging = new iwPaging(queryParameters);
            SetFileExtFilter();
            SetFilterUID(type_filter_string);
        }

        /// <summary>
        /// Only "true", in any case and with surrounding spaces allowed, yields true; null, empty
        /// or any other text gives false.
        /// </summary>
        private Boolean ConvertToBool(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }
            return "true" == value.ToLower().Trim();
        }

        private Int32 ConvertToInt(String value, Int32 default_value)
        {
            Int32 returnVal;
            return (Int32.TryParse(value, out returnVal)) ? returnVal : default_value;
        }

        public String docnumFilter
        {
            get { return _docnumFilter; }
        }

        public String authorFilter
        {
            get { return _authorFilter; }
        }

        public String anywhereFilter
        {
            get { return _anywhereFilter; }
        }

        public String nameFilter
        {
            get { return _nameFilter; }
        }
        public String[] typeFilters
        {
            get { return _types; }
        }
        public Boolean hasTypeFilter
        {
            get { return _hasTypeFilter; }
        }
        public Boolean hasNameFilter
        {
            get { return _hasNameFilter; }
        }
        /// <summary>
        /// Checks run in order, and the type filter can reject at once. A document with an empty
        /// type passes the type filter and is then checked against the host's extension list, while
        /// a typed document skips the extension check. The rest are case-insensitive substring
        /// tests, except document number, which tests the number's text; anywhere searches only the
        /// name. Example: with types ["doc"], an "email" document fails at once, and in WINWORD an
        /// untyped file whose extension is not on the Word list fails.
        /// </summary>
        public Boolean passesFilter(iwPortableDocument doc)
        {
            bool passesTypeFilter = (!hasTypeFilter || string.IsNullOrEmpty(doc.type) || typeFilters.Contains(doc.type, StringComparer.OrdinalIgnoreCase));
            if (!passesTypeFilter)
            {
                return false;
            }
            bool passesExtFilter = (!hasFileExtensionFilter || !string.IsNullOrEmpty(doc.type) || FileExtensionFilter.Contains(doc.extension, StringComparer.OrdinalIgnoreCase));
            bool passesNameFilter = (!hasNameFilter || doc.name.ToLower().Contains(nameFilter));
            bool passesAuthorFilter = (!hasAuthorFilter || doc.author.ToLower().Contains(_authorFilter));
            bool passesAnywhereFilter = (!hasAnywhereFilter || doc.name.ToLower().Contains(_anywhereFilter));
            bool passesDocumentNumberFilter = (!hasDocumentNumberFilter || doc.document_number.ToString().Contains(_docnumFilter));
            return passesExtFilter && passesNameFilter && passesAuthorFilter && passesAnywhereFilter && passesDocumentNumberFilter;
        }

        /// <summary>
        /// Read from the exclude_docs parameter; it does not feed passesFilter or the cache key.
        /// </summary>
        public virtual Boolean exclude_docs { get { return _exclude_docs; }  }

        public Boolean hasAuthorFilter {
            get { return _hasAuthorFilter; }
        }

        public Boolean hasAnywhereFilter {
            get { return _hasAnywhereFilter; }
        }

        public Boolean hasDocumentNumberFilter {
            get { return _hasDocNumberFilter; }
        }

        public Boolean hasFileExtensionFilter {
            get { return _hasFileExtFilter; }
        }

        /// <summary>
        /// The entries are bare extensions without a leading dot.
        /// </summary>
        public String[] FileExtensionFilter {
            get { return _fileExtFilter; }
        }

        public int offset
        {
            get { return paging.offset; }
        }

        public int limit
        {
            get { return paging.limit; }
        }
    }

    /// <summary>
    /// Compares d2 to d1, which reverses the natural order so that the newest edit_date sorts
    /// first.
    /// </summary>
    public class iwDocumentSorter : Comparer<iwPortableDocument>
    {
        public override int Compare(iwPortableDocument d1, iwPortableDocument d2)
        {
            var temp = d1;
            return d2.edit_date.CompareTo(temp.edit_date);
        }
    }

    /// <summary>
    /// Applies the same reversal to activity_date, putting the most recently active workspace
    /// first.
    /// </summary>
    public class iwWorkspaceSorter : Comparer<iwPortableWorkspace>
    {
        public override int Compare(iwPortableWorkspace w1, iwPortableWorkspace w2)
        {
            var temp = w1;
            return w2.activity_date.CompareTo(temp.activity_date);
        }
    }

    /// <summary>
    /// Each value falls back to its default when the parameter is absent or not an integer: offset
    /// 0, limit 1000. Zero or negative numbers are kept as given.
    /// </summary>
    public class iwPaging : IPaging
    {
        private int _offset;
        private int _limit = 1000;
        public iwPaging(NameValueCollection queryParameters)
        {
            _offset = ConvertToInt(queryParameters.Get("offset") ?? "0", 0);
            _limit = ConvertToInt(queryParameters.Get("limit") ?? "1000", 1000);
        }
        private int ConvertToInt(String value, int default_value)
        {
            int returnVal;
            return (Int32.TryParse(value, out returnVal)) ? returnVal : default_value;
        }

        public int offset
        {
            get { return _offset; }
        }

        public int limit
        {
            get { return _limit; }
        }
    }
}
