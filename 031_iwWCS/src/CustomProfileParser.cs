/*
 * Turns a JSON string whose "profile" object holds keys custom1 to custom30 into a WProfile with
 * those custom attributes set. TryParse parses the text as a JSON object, takes its profile
 * property and hands it to TryParseProfile. TryParseProfile walks the fixed key-to-attribute map
 * and, for each key present, converts the value by the attribute's field type and stores it.
 * Failures at every stage are logged and swallowed: a bad whole document gives false, while a
 * single bad value only leaves that attribute unset.
 */
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace iwWCS
{
    /// <summary>
    /// Parses a JSON for a compatible custom profile
    /// </summary>
    public class CustomProfileParser
    {
        /// <summary>
        /// Identifies the various weldaVo Work DMS Field Types
        /// </summary>
        public enum WCustomAttributeFieldType
        {
            /// <summary>
            /// Text Field
            /// </summary>
            String = 0,
            /// <summary>
            /// Date Field
            /// </summary>
            DateTime = 1,
            /// <summary>
            /// Boolean Field
            /// </summary>
            Bool = 2,
            /// <summary>
            /// Integer value
            /// </summary>
            Long = 3,
        }
        /// <summary>
        /// Parses a string for Custom Profile data
        /// </summary>
        public static bool TryParse(string sCustomProfile, out IWEnumerableProfile oCustomProfile)
        {
            bool bResult = false;
            oCustomProfile = null;

            try
            {
                // Null, empty, unparsable or non-object text, and a document without a profile
                // property, all leave bResult false and oCustomProfile null.
                if (!String.IsNullOrEmpty(sCustomProfile) && TryGetJson(sCustomProfile, out JObject objJson))
                {
                    JToken objToken = GetProp(objJson, "profile");
                    if (objToken != null)
                    {
                        // True here even if the profile object has none of the custom keys; the
                        // result is then a WProfile with no custom attributes set.
                        bResult = TryParseProfile(objToken, out oCustomProfile);
                    }
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Fatal, oEx, oEx.Message);
            }            
            return bResult;
        }

        private static bool TryGetJson(string sJson, out JObject objJson)
        {
            objJson = null;
            try
            {
                // JObject.Parse throws on malformed JSON and on JSON whose root is not an object,
                // such as an array; the exception is logged, and the null left in objJson makes
                // the method return false.
                objJson = JObject.Parse(sJson);
            }
            catch(Exception oEx)
            {
                Log.PublishException(ExceptionType.Fatal, oEx, oEx.Message);
            }
            return objJson != null;
        }

        private static JToken GetProp(JToken objToken, string sPropertyName)
        {
            JToken oValue = null;
            try
            {
                // Indexing a JObject with a missing name gives null; any exception from indexing,
                // for example on a token that cannot be indexed by name, is swallowed, so callers
                // only ever see a token or null.
                oValue = objToken != null ? objToken[sPropertyName] : null;
            }
            catch { }
            return oValue;
        }

        /// <summary>
        /// Custom attributes 17 to 20 are numeric, 21 to 24 dates and 25 to 28 booleans; every
        /// other id, including 1 to 16, 29 and 30, falls to String.
        /// </summary>
        private static WCustomAttributeFieldType GetFieldType(WSProfileAttributeID nAttrId)
        {
            switch (nAttrId)
            {
                case WSProfileAttributeID.imProfileCustom17:
                case WSProfileAttributeID.imProfileCustom18:
                case WSProfileAttributeID.imProfileCustom19:
                case WSProfileAttributeID.imProfileCustom20:
                    return WCustomAttributeFieldType.Long;
                case WSProfileAttributeID.imProfileCustom21:
                case WSProfileAttributeID.imProfileCustom22:
                case WSProfileAttributeID.imProfileCustom23:
                case WSProfileAttributeID.imProfileCustom24:
                    return WCustomAttributeFieldType.DateTime;
                case WSProfileAttributeID.imProfileCustom25:
                case WSProfileAttributeID.imProfileCustom26:
                case WSProfileAttributeID.imProfileCustom27:
                case WSProfileAttributeID.imProfileCustom28:
                    return WCustomAttributeFieldType.Bool;
                default:
                    return WCustomAttributeFieldType.String;
            }
        }

        private static void SetAttributeById(JToken oProfile, IWEnumerableProfile oWorkProfile, string sProfileName, WSProfileAttributeID nAttrId)
        {
            try
            {
                // A missing key or a value that fails conversion leaves the attribute untouched;
                // the catch keeps one failing attribute from stopping the loop in TryParseProfile
                // over the rest.
                JToken oValue = GetProp(oProfile, sProfileName);
                if (oValue != null)
                {
                    var oCastedValue = GetValueByFieldType(oValue, nAttrId);
                    if (oCastedValue != null)
                    {
                        oWorkProfile.SetAttributeByID(nAttrId, oCastedValue);
                    }
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Fatal, oEx, oEx.Message);
            }
        }

        private static object GetValueByFieldType(object oValue, WSProfileAttributeID nAttrId)
        {            
            try
            {
                switch (GetFieldType(nAttrId))
                {
                    case WCustomAttributeFieldType.Long:
                        // Long fields go through Int32.Parse, so "12" becomes 12, while "1.5" or a
                        // number outside the Int32 range throws and the method returns null.
                        return Int32.Parse(oValue.ToString());
                    case WCustomAttributeFieldType.Bool:
                        // Boolean.Parse accepts only the words true or false, ignoring case and
                        // surrounding white space; "1" or "yes" throws and yields null.
                        return Boolean.Parse(oValue.ToString());
                    case WCustomAttributeFieldType.DateTime:
                        // A date with no offset is taken as UTC; one with an offset is converted
                        // to UTC, so a time written with +02:00 comes back two hours earlier with
                        // Kind Utc.
                        return DateTime.Parse(oValue.ToString(), null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    default:
                        return oValue.ToString();
                }
            }
            catch(Exception oEx)
            {
                Log.PublishException(ExceptionType.Fatal, oEx, oEx.Message);
            }
            return null;
        }

        /// <summary>
        /// Built afresh on each call; only these thirty keys are read, and any other property
        /// inside the profile object is ignored.
        /// </summary>
        private static Dictionary<string, WSProfileAttributeID> GetAttributeDictionary()
        {
            return new Dictionary<string, WSProfileAttributeID>()
            {
                { "custom1", WSProfileAttributeID.imProfileCustom1 },
                { "custom2", WSProfileAttributeID.imProfileCustom2 },
                { "custom3", WSProfileAttributeID.imProfileCustom3 },
                { "custom4", WSProfileAttributeID.imProfileCustom4 },
                { "custom5", WSProfileAttributeID.imProfileCustom5 },
                { "custom6", WSProfileAttributeID.imProfileCustom6 },
                { "custom7", WSProfileAttributeID.imProfileCustom7 },
                { "custom8", WSProfileAttributeID.imProfileCustom8 },
                { "custom9", WSProfileAttributeID.imProfileCustom9 },
                { "custom10", WSProfileAttributeID.imProfileCustom10 },
                { "custom11", WSProfileAttributeID.imProfileCustom11 },
                { "custom12", WSProfileAttributeID.imProfileCustom12 },
                { "custom13", WSProfileAttributeID.imProfileCustom13 },
                { "custom14", WSProfileAttributeID.imProfileCustom14 },
                { "custom15", WSProfileAttributeID.imProfileCustom15 },
                { "custom16", WSProfileAttributeID.imProfileCustom16 },
                { "custom17", WSProfileAttributeID.imProfileCustom17 },
                { "custom18", WSProfileAttributeID.imProfileCustom18 },
                { "custom19", WSProfileAttributeID.imProfileCustom19 },
                { "custom20", WSProfileAttributeID.imProfileCustom20 },
                { "custom21", WSProfileAttributeID.imProfileCustom21 },
                { "custom22", WSProfileAttributeID.imProfileCustom22 },
                { "custom23", WSProfileAttributeID.imProfileCustom23 },
                { "custom24", WSProfileAttributeID.imProfileCustom24 },
                { "custom25", WSProfileAttributeID.imProfileCustom25 },
                { "custom26", WSProfileAttributeID.imProfileCustom26 },
                { "custom27", WSProfileAttributeID.imProfileCustom27 },
                { "custom28", WSProfileAttributeID.imProfileCustom28 },
                { "custom29", WSProfileAttributeID.imProfileCustom29 },
                { "custom30", WSProfileAttributeID.imProfileCustom30 },
            };
        }

        private static bool TryParseProfile(JToken oProfile, out IWEnumerableProfile oCustomProfile)
        {
            oCustomProfile = null;
            try
            {
                if(oProfile != null)
                {
                    // The new WProfile is filled attribute by attribute and only then handed out
                    // through the out parameter, so an exception thrown before that point leaves
                    // oCustomProfile null.
                    IWEnumerableProfile oWorkProfile = new WProfile();
                    var dict = GetAttributeDictionary();
                    foreach (var attribute in dict)
                    {
                        SetAttributeById(oProfile, oWorkProfile, attribute.Key, attribute.Value);
                    }
                    oCustomProfile = oWorkProfile;
                }
            }
            catch (Exception oEx)
            {
                Log.PublishException(ExceptionType.Fatal, oEx, oEx.Message);
            }
            return oCustomProfile != null;
        }
    }
}
