// Stand-in helper: the Office core pieces every host shares (COM add-ins, command bars, document properties, custom XML parts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
	/// <summary>A COM add-in registered with a host; Object is what the add-in hands out for automation.</summary>
	public class AddIn : COMAddIn
	{
		public AddIn(string progId, string description, string guid)
		{
			ProgId = progId;
			Description = description;
			Guid = guid;
		}

		public string Description { get; set; }
		public string Guid { get; }
		public object Object { get; set; }
		public string ProgId { get; }
	}

	/// <summary>The host's list of COM add-ins; a host program adds the add-ins it loads.</summary>
	public class AddInList : List<COMAddIn>, COMAddIns
	{
	}

	/// <summary>Runs built-in commands by their idMso through the handler the host gives.</summary>
	public class CommandBarSet : CommandBars
	{
		private readonly Action<string> _run;

		public CommandBarSet(Action<string> run)
		{
			_run = run;
		}

		public void ExecuteMso(string idMso)
		{
			_run(idMso);
		}
	}

	/// <summary>
	/// Custom or built-in document properties kept in the document's XML, so they are saved with
	/// it. An index is a name, a 1-based position, or a built-in property enum value.
	/// </summary>
	public class PropertyList : DocumentProperties
	{
		private readonly XElement _list;
		private readonly IDictionary<string, string> _enumNames;

		public PropertyList(XElement list, IDictionary<string, string> enumNames = null)
		{
			_list = list;
			_enumNames = enumNames ?? new Dictionary<string, string>();
		}

		public DocumentProperty this[object Index]
		{
			get
			{
				string name = Index is Enum && _enumNames.TryGetValue(Index.ToString(), out string mapped) ? mapped : Index as string;
				XElement item = name != null
					? _list.Elements("property").FirstOrDefault(e => string.Equals((string)e.Attribute("name"), name, StringComparison.OrdinalIgnoreCase))
					: _list.Elements("property").ElementAtOrDefault(HostDocument.Arg(Index, 0) - 1);
				if (item == null)
					throw new COMException("Invalid procedure call or argument: " + Index, unchecked((int)0x80070057));
				return new Property(item);
			}
		}

		public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
		{
			var item = new XElement("property", new XAttribute("name", Name),
				new XAttribute("type", HostDocument.Arg(Type, MsoDocProperties.msoPropertyTypeString)));
			_list.Add(item);
			var property = new Property(item);
			property.Value = Value;
			return property;
		}

		/// <summary>Sets a property the host itself keeps up to date (such as the last save time).</summary>
		public void Set(string name, MsoDocProperties type, object value)
		{
			_list.Elements("property").Where(e => (string)e.Attribute("name") == name).Remove();
			Add(name, false, type, value);
		}

		public IEnumerator GetEnumerator()
		{
			return _list.Elements("property").Select(e => new Property(e)).ToList().GetEnumerator();
		}

		public class Property : DocumentProperty
		{
			private readonly XElement _item;

			internal Property(XElement item)
			{
				_item = item;
			}

			public string Name => (string)_item.Attribute("name");

			public object Value
			{
				get
				{
					string text = _item.Value;
					switch ((MsoDocProperties)Enum.Parse(typeof(MsoDocProperties), (string)_item.Attribute("type")))
					{
						case MsoDocProperties.msoPropertyTypeNumber: return int.Parse(text, CultureInfo.InvariantCulture);
						case MsoDocProperties.msoPropertyTypeBoolean: return bool.Parse(text);
						case MsoDocProperties.msoPropertyTypeDate: return DateTime.Parse(text, CultureInfo.InvariantCulture);
						case MsoDocProperties.msoPropertyTypeFloat: return double.Parse(text, CultureInfo.InvariantCulture);
						default: return text;
					}
				}
				set
				{
					_item.Value = value is DateTime date ? date.ToString("o") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
				}
			}

			public void Delete()
			{
				_item.Remove();
			}
		}
	}

	/// <summary>The custom XML parts kept in a document's XML.</summary>
	public class XmlPartList : CustomXMLParts
	{
		private readonly XElement _list;

		public XmlPartList(XElement list)
		{
			_list = list;
		}

		public int Count => _list.Elements("part").Count();

		public CustomXMLPart Add(string XML = "")
		{
			var item = new XElement("part", XML);
			_list.Add(item);
			return new Part(item);
		}

		public IEnumerator GetEnumerator()
		{
			return _list.Elements("part").Select(e => (CustomXMLPart)new Part(e)).ToList().GetEnumerator();
		}

		public class Part : CustomXMLPart
		{
			private readonly XElement _item;

			internal Part(XElement item)
			{
				_item = item;
			}

			public string XML => _item.Value;

			public void Delete()
			{
				_item.Remove();
			}
		}
	}
}
