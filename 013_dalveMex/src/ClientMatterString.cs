/*
 * Extension methods that build a client-matter label from profiles, folder objects, tag items and
 * location types. Each public overload reads a client value and a matter value and passes them to
 * the private formatter. That formatter returns an empty string when there is no client, the
 * client alone when there is no matter, and "client - matter" otherwise. The private static flag
 * switches the reads to description attributes instead of plain values. It starts false and is
 * never reassigned in this class, so the plain-value branch is the one taken.
 */
using weldaVo.IWInterfaces;

namespace dalveMex
{
	public static class ClientMatterString
	{
		#region General methods

		private static bool _showClientMatterDescription = false;

		/// <summary>
		/// For example, client "A1" with matter "M2" gives "A1 - M2", and client "A1" with a null
		/// matter gives "A1".
		/// </summary>
		private static string GetClientMatterString(string client, string matter)
		{
			if (string.IsNullOrEmpty(client))
			{
				return string.Empty;
			}

			if (string.IsNullOrEmpty(matter))
			{
				return $"{client}";
			}

			return $"{client} - {matter}";
		}

		public static  string GetClientMatterString(this TagItems tagItems)
		{
			// Profile takes precedence over ObjData. ObjData that is not an IWFolder becomes null,
			// and the IWObject overload then returns an empty string.
			if(tagItems.Profile!=null)
				return GetClientMatterString(tagItems.Profile);
			else if(tagItems.ObjData != null)
				return GetClientMatterString((IWObject)(tagItems.ObjData as IWFolder));
			else
				return string.Empty;
		}

		public static string GetClientMatterString(this IWProfile wp)
		{
			WSProfileAttributeID strField1 = _showClientMatterDescription ? ConfigFileReader.Custom1.GetCustomDescription() : ConfigFileReader.Custom1;
			WSProfileAttributeID strField2 = _showClientMatterDescription ? ConfigFileReader.Custom2.GetCustomDescription() : ConfigFileReader.Custom2;
			// A null profile or a missing attribute yields null, which is turned into an empty
			// string so the formatter returns empty.
			string client = (wp?.GetAttributeValueByID(strField1))?.ToString();
			string matter = (wp?.GetAttributeValueByID(strField2) )?.ToString();
			return GetClientMatterString(client: (client ?? "").ToString(), matter: (matter ?? "").ToString());
		}

		public static string GetClientMatterString(this ILocation loc)
		{
			var strClient = _showClientMatterDescription ? loc.ClientDescription : loc.Client;
			var strMatter = _showClientMatterDescription ? loc.MatterDescription : loc.Matter;
			return GetClientMatterString(client: strClient, matter: strMatter);
		}

		public static string GetClientMatterString(this HashTableParser hp)
		{
			// Casting to ILocation picks the ILocation overload, so this method does not call
			// itself.
			return GetClientMatterString((ILocation)hp);
		}

		public static string GetClientMatterString(this LocationInfo loc)
		{
			return GetClientMatterString((ILocation)loc);
		}


		public static string GetClientMatterString(this IWObject wObject)
		{
			var oFolder = wObject as IWFolder;
			WSProfileAttributeID strField1 = _showClientMatterDescription ? ConfigFileReader.Custom1.GetCustomDescription() : ConfigFileReader.Custom1;
			WSProfileAttributeID strField2 = _showClientMatterDescription ? ConfigFileReader.Custom2.GetCustomDescription() : ConfigFileReader.Custom2;
			object client = oFolder?.GetAttributeValueByID(strField1);
			object matter = oFolder?.GetAttributeValueByID(strField2);
			return GetClientMatterString(client: (client ?? "").ToString(), matter: (matter ?? "").ToString());
		}

		/// <summary>
		/// Returns one attribute, or its description counterpart when the flag is set, as a string.
		/// The result is empty when the object is not a folder or the value is null.
		/// </summary>
		public static string GetAliasOrDescription(this IWObject wObject, WSProfileAttributeID field)
		{
			var oFolder = wObject as IWFolder;
			WSProfileAttributeID strField = _showClientMatterDescription ? field.GetCustomDescription() : field;
			object strValue = oFolder?.GetAttributeValueByID(strField);
			if (strValue == null)
				strValue = string.Empty;
			return strValue.ToString();
		}		
		#endregion		
	}
}
