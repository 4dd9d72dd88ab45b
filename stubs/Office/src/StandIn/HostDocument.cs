// Stand-in helper (no Office counterpart): the file behind every host's document, and how interop arguments are read.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace OfficeStandIn
{
	/// <summary>
	/// A document kept as an XML tree in memory and written to its file on save. A file that is
	/// not such a tree is read as plain text.
	/// </summary>
	public abstract class HostDocument
	{
		/// <summary>HRESULT the hosts give when a file cannot be opened or written.</summary>
		public const int HostErrorCode = unchecked((int)0x800A03EC);
		private static readonly System.Collections.Generic.Dictionary<string, int> Untitled = new System.Collections.Generic.Dictionary<string, int>();
		protected XElement Root;
		protected bool IsReadOnly;

		protected HostDocument(string fullName, string untitledName, bool readOnly)
		{
			if (string.IsNullOrEmpty(fullName))
			{
				Untitled.TryGetValue(untitledName, out int count);
				FullName = untitledName + (Untitled[untitledName] = count + 1);
				Root = new XElement("document");
			}
			else
			{
				FullName = System.IO.Path.GetFullPath(fullName);
				if (!File.Exists(FullName))
					throw new COMException("The file could not be found: " + FullName, HostErrorCode);
				Root = Read(FullName);
				IsReadOnly = readOnly || (File.GetAttributes(FullName) & FileAttributes.ReadOnly) != 0;
			}
			Saved = true;
		}

		public string FullName { get; private set; }
		public string Name => System.IO.Path.GetFileName(FullName);
		public string Path => IsUntitled ? "" : System.IO.Path.GetDirectoryName(FullName);
		public bool Saved { get; set; }
		public bool IsUntitled => !System.IO.Path.IsPathRooted(FullName);

		/// <summary>Plain text of the document, as written to text formats and fixed-format exports.</summary>
		public virtual string[] TextLines => Root.Element("text")?.Value.Split('\n') ?? new string[0];

		internal static XElement Read(string path)
		{
			try
			{
				return XElement.Load(path);
			}
			catch (XmlException)
			{
				return new XElement("document", new XElement("text", File.ReadAllText(path)));
			}
		}

		/// <summary>Copies the in-memory model into Root before it is written.</summary>
		protected virtual void Store()
		{
		}

		/// <summary>Writes the document to path (its own file on Save), which becomes its name.</summary>
		internal void WriteTo(string path, bool asText = false)
		{
			if (string.IsNullOrEmpty(path) || !System.IO.Path.IsPathRooted(path))
				throw new COMException("The document has no file name: " + path, HostErrorCode);
			if (IsReadOnly && string.Equals(path, FullName, StringComparison.OrdinalIgnoreCase))
				throw new COMException("The file is read-only: " + path, HostErrorCode);
			Store();
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			if (asText)
				File.WriteAllText(path, string.Join(Environment.NewLine, TextLines));
			else
				Root.Save(path);
			FullName = System.IO.Path.GetFullPath(path);
			IsReadOnly = false;
			Saved = true;
		}

		/// <summary>
		/// Reads an optional interop argument: null and Type.Missing give the fallback, other
		/// values are converted (a bool or MsoTriState to bool, an int to an enum, ...).
		/// </summary>
		public static T Arg<T>(object value, T fallback)
		{
			if (value == null || value is Missing)
				return fallback;
			if (value is T t)
				return t;
			if (value is string name && typeof(T).IsEnum)
				return (T)Enum.Parse(typeof(T), name);
			Type type = typeof(T).IsEnum ? Enum.GetUnderlyingType(typeof(T)) : typeof(T);
			object converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			return typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), converted) : (T)converted;
		}
	}
}
