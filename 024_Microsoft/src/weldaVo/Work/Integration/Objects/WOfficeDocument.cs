using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// Base of the wrappers of one open Office document: document properties (single and
    /// multi-part), the mail properties kept in custom XML parts, and the release of the native
    /// object. Hosts without footers keep the footer members' defaults (nothing done).
    /// </summary>
    public abstract class WOfficeDocument : IWOfficeDocument
    {
        /// <summary>Outcome of writing a document property.</summary>
        public enum ECreateOrUpdateStatus
        {
            Failed,
            Added,
            Updated,
            NoChange
        }

        /// <summary>The custom property the repository footer field shows.</summary>
        public const string DOCPROP_NAME_FOOTER = "weldaVoFooter";
        /// <summary>The custom property (in parts) that holds the document's OLE link map.</summary>
        public const string DOCPROP_NAME_LINK_MAP = "weldaVoLinkMap";
        /// <summary>Office keeps at most 255 characters in a text property.</summary>
        protected const int MAX_PROPERTY_LENGTH = 255;
        /// <summary>Root element of a custom XML part that holds mail file properties.</summary>
        public const string MAIL_PROPERTIES_ELEMENT = "WMailFileProperties";

        /// <summary>Set on instances that own the native object and release it on dispose.</summary>
        public bool ReleaseComObjectOnDispose { get; protected set; }

        public abstract object NativeObject { get; }
        public abstract IWOfficeApplication OfficeApplication { get; }
        public abstract bool Saved { get; set; }
        public abstract bool IsReadOnly { get; }
        public abstract bool IsVisible { get; }
        public abstract void Activate();
        public abstract bool Close(bool closeHiddenFile);
        public abstract string GetFullName(bool nativeName);

        public string FullName => GetFullName(true);
        public virtual dynamic ActiveWindow => null;
        public virtual int ActiveWindowHwnd => 0;
        public virtual bool IsCompatibilityMode => false;
        protected virtual bool IsInProtectedViewMode => OfficeApplication?.IsFileProtected(FullName) ?? false;

        public virtual bool AutoFooter(string sFooter) => false;
        public virtual bool UpdateFooter(string sFooter) => false;
        public virtual bool InsertOrUpdateFooter(string sFooter, bool updateOnly, bool userAction = false) => false;
        public virtual void EditFooter() { }
        public virtual string GetWMailFileProperties(string matchingEmail) => string.Empty;
        public virtual string RemoveWMailFileProperties(string matchingEmail) => string.Empty;
        public virtual bool IsOperatingInsideOtherContainer() => false;

        /// <summary>A document shown inside another program (embedded) is not checked in after close.</summary>
        public virtual bool ShouldHandleAfterClose() => !IsOperatingInsideOtherContainer();

        /// <summary>Logs the native object a releasing instance now owns.</summary>
        protected void OnCreateComInstance() => ComUtil.Debug(NativeObject);

        protected static void DisposeComInstance(object o) => ComUtil.ComRelease(o);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #region document properties
        private static DocumentProperty FindProperty(DocumentProperties props, string name)
        {
            foreach (DocumentProperty p in props)
            {
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    return p;
            }
            return null;
        }

        private static MsoDocProperties PropertyTypeOf(object value)
        {
            switch (value)
            {
                case bool _: return MsoDocProperties.msoPropertyTypeBoolean;
                case int _: case long _: case short _: return MsoDocProperties.msoPropertyTypeNumber;
                case double _: case float _: case decimal _: return MsoDocProperties.msoPropertyTypeFloat;
                case DateTime _: return MsoDocProperties.msoPropertyTypeDate;
                default: return MsoDocProperties.msoPropertyTypeString;
            }
        }

        /// <summary>
        /// Adds the property or sets its value; with updateOnly a missing property is left out
        /// (NoChange). A value equal to the stored one is NoChange.
        /// </summary>
        protected static ECreateOrUpdateStatus CreateOrUpdateDocumentProperty(DocumentProperties props, string name, object value, bool updateOnly = false)
        {
            try
            {
                DocumentProperty p = FindProperty(props, name);
                if (p == null)
                {
                    if (updateOnly)
                        return ECreateOrUpdateStatus.NoChange;
                    props.Add(name, false, PropertyTypeOf(value), value);
                    return ECreateOrUpdateStatus.Added;
                }
                if (Equals(p.Value, value) || string.Equals(Convert.ToString(p.Value), Convert.ToString(value), StringComparison.Ordinal))
                    return ECreateOrUpdateStatus.NoChange;
                // A value of another type needs a property of that type.
                if (PropertyTypeOf(p.Value) != PropertyTypeOf(value))
                {
                    p.Delete();
                    props.Add(name, false, PropertyTypeOf(value), value);
                }
                else
                    p.Value = value;
                return ECreateOrUpdateStatus.Updated;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(CreateOrUpdateDocumentProperty) + " - " + name);
                return ECreateOrUpdateStatus.Failed;
            }
        }

        /// <summary>The value of a property, or null when it does not exist.</summary>
        protected static object ReadDocumentProperty(DocumentProperties props, string name)
        {
            try
            {
                return FindProperty(props, name)?.Value;
            }
            catch (Exception ex)
            {
                Log.Warn($"cannot read document property {name}: {ex.Message}");
                return null;
            }
        }

        protected static Tuple<string, object>[] ReadDocumentProperties(DocumentProperties props)
        {
            var result = new List<Tuple<string, object>>();
            foreach (DocumentProperty p in props)
                result.Add(Tuple.Create(p.Name, p.Value));
            return result.ToArray();
        }

        protected static bool RemoveDocumentProperty(DocumentProperties props, string name)
        {
            DocumentProperty p = FindProperty(props, name);
            if (p == null)
                return false;
            p.Delete();
            return true;
        }

        /// <summary>A long text kept as name, name_1, name_2, ... of at most 255 characters each; null when missing.</summary>
        protected static string ReadMultiPartDocumentProperty(DocumentProperties props, string name)
        {
            string text = ReadDocumentProperty(props, name) as string;
            if (text == null)
                return null;
            string part;
            for (int i = 1; (part = ReadDocumentProperty(props, name + "_" + i) as string) != null; i++)
                text += part;
            return text;
        }

        protected static void WriteMultiPartDocumentProperty(DocumentProperties props, string name, string value)
        {
            RemoveDocumentProperty(props, name);
            for (int i = 1; RemoveDocumentProperty(props, name + "_" + i); i++)
            {
            }
            value = value ?? string.Empty;
            for (int i = 0, at = 0; i == 0 || at < value.Length; i++, at += MAX_PROPERTY_LENGTH)
            {
                string part = value.Substring(at, Math.Min(MAX_PROPERTY_LENGTH, value.Length - at));
                props.Add(i == 0 ? name : name + "_" + i, false, MsoDocProperties.msoPropertyTypeString, part);
            }
        }
        #endregion

        #region mail file properties
        /// <summary>
        /// The custom XML parts that hold mail file properties
        /// (&lt;WMailFileProperties Email=".." Database=".." DocumentId=".."/&gt;) for the given
        /// user; any user's when matchingEmail is empty.
        /// </summary>
        private static IEnumerable<CustomXMLPart> MailParts(CustomXMLParts parts, string matchingEmail)
        {
            foreach (CustomXMLPart part in parts.Cast<CustomXMLPart>().ToList())
            {
                XElement root;
                try
                {
                    root = XElement.Parse(part.XML);
                }
                catch (System.Xml.XmlException)
                {
                    continue;
                }
                if (root.Name.LocalName == MAIL_PROPERTIES_ELEMENT
                    && (string.IsNullOrEmpty(matchingEmail) || string.Equals((string)root.Attribute("Email"), matchingEmail, StringComparison.OrdinalIgnoreCase)))
                    yield return part;
            }
        }

        /// <summary>The XML of the first matching mail properties part, or an empty string.</summary>
        public static string GetWMailFileProperties(CustomXMLParts parts, string matchingEmail)
        {
            return parts == null ? string.Empty : MailParts(parts, matchingEmail).FirstOrDefault()?.XML ?? string.Empty;
        }

        /// <summary>Deletes the matching mail properties parts; returns the XML of the last one removed.</summary>
        public static string RemoveWMailFileProperties(CustomXMLParts parts, string matchingEmail)
        {
            string removed = string.Empty;
            if (parts == null)
                return removed;
            foreach (CustomXMLPart part in MailParts(parts, matchingEmail).ToList())
            {
                removed = part.XML;
                part.Delete();
            }
            return removed;
        }
        #endregion
    }
}
