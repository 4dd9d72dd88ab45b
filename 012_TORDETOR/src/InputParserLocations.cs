/*
 * Wraps one input Hashtable and exposes filing-location and profile values as properties. Most
 * string getters go through InputParser.GetValueByName, so their values come back trimmed, never
 * null, and empty on failure. ClientDescription, MatterDescription and WorkspaceID instead read
 * the raw value, which may be null or untrimmed. Nothing is cached, so every property read goes
 * back to the table. Owner, OwnerDescription and DefaultSecurity read attributes of the Profile
 * object stored under the Profile key.
 */
using weldaVo.IWInterfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{
    public class InputParserLocations
    {
        private readonly Hashtable _inputParams;

        #region Ctor & setters

        public InputParserLocations(Hashtable inputParams)
        {
            // The table is kept by reference, so later changes to it show up in the getters.
            _inputParams = inputParams;
        }

        #endregion Ctor & setters

        #region Getters

        public string Database
        {
            get
            {
                string sDatabase = InputParser.GetValueByName(_inputParams, "Database");
                return sDatabase;
            }
        }

        public string FolderID
        {
            get
            {
                string sFolderID = InputParser.GetValueByName(_inputParams, "FolderID");
                return sFolderID;
            }
        }

        public int FolderIDAsInt
        {
            get
            {
                // Empty, non-numeric or out-of-range FolderID values give 0, which cannot be told
                // apart from a real 0.
                return int.TryParse(FolderID, out var iVal) ? iVal : 0;
            }
        }

        public string FolderPath
        {
            get
            {
                string sFolderPath = InputParser.GetValueByName(_inputParams, "FolderPath");
                return sFolderPath;
            }
        }

        public string FolderName
        {
            get
            {
                string sFolderName = InputParser.GetValueByName(_inputParams, "FolderName");
                return sFolderName;
            }
        }

        public string WorkspaceName
        {
            get
            {
                string sWorkspaceName = InputParser.GetValueByName(_inputParams, "WorkspaceName");
                return sWorkspaceName;
            }
        }

        public string Client
        {
            get
            {
                string sClient = InputParser.GetValueByName(_inputParams, "Client");
                return sClient;
            }
        }

        public string Matter
        {
            get
            {
                string sMatter = InputParser.GetValueByName(_inputParams, "Matter");
                return sMatter;
            }
        }

        public string Moniker
        {
            get
            {
                string sMoniker = InputParser.GetValueByName(_inputParams, "Moniker");
                return sMoniker;
            }
        }

        public string ConversationThread
        {
            get
            {
                string sConversationThread = InputParser.GetValueByName(_inputParams, "ConversationThread");
                return sConversationThread;
            }
        }

        public string Subject
        {
            get
            {
                string sEmailSubject = InputParser.GetValueByName(_inputParams, "Subject");
                return sEmailSubject;
            }
        }

        public string Actors
        {
            get
            {
                string sEmailActors = InputParser.GetValueByName(_inputParams, "Actors");
                return sEmailActors;
            }
        }

        public List<string> GetActors()
        {
            // Splits on bar, semicolon and space with empty pieces removed: "a|b; c" gives a, b
            // and c. Actors is read twice, each time from the table.
            return string.IsNullOrEmpty(Actors) ? new List<string>() : new List<string>(Actors.Split(new[] { '|', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public string LuggageTag
        {
            get
            {
                string sLuggageTag = FixLuggageTag(InputParser.GetValueByName(_inputParams, "LuggageTag"));
                // Uppercasing before the replacement makes it case-insensitive: "fidx12" gives
                // "FID12", and a missing tag gives an empty string.
                return sLuggageTag.ToUpperInvariant();
            }
        }

        public string ClientDescription
        {
            get
            {
                string sClientDesc = GetProperty("ClientDescription");
                return sClientDesc;
            }
        }

        public string MatterDescription
        {
            get
            {
                string sMatterDesc = GetProperty("MatterDescription");
                return sMatterDesc;
            }
        }

        public string WorkspaceID
        {
            get
            {
                string sFolderInfoAttribute = GetProperty("WorkspaceID");
                return sFolderInfoAttribute;
            }
        }

        /// <summary>
        /// Null when the key is missing or the value does not implement IWProfile.
        /// </summary>
        public IWProfile Profile => _inputParams["Profile"] as IWProfile;

        /// <summary>
        /// The text of the profile's default-security attribute is mapped by DefaultSecurityParser,
        /// so "view" becomes "V". No profile, no attribute, or an unmapped value such as "share"
        /// gives null.
        /// </summary>
        public string DefaultSecurity => DefaultSecurityParser.ConvertToNVarChar(Profile?.GetAttributeValueByID(WSProfileAttributeID.imProfileDefaultSecurity)?.ToString());

        #endregion Getters

        #region helper

        private string GetProperty(string propertyName)
        {
            // Unlike GetValueByName, this returns null for a missing key and does not trim.
            return _inputParams[propertyName]?.ToString();
        }

        private static string FixLuggageTag(string inputString)
        {
            if (string.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }
            else
            {
                return inputString.ToUpperInvariant().Replace("FIDX", "FID");
            }
        }

        #endregion helper

        public string FiledTime
        {
            get
            {
                // Built from the current UTC time on every read, not from a stored value.
                DateTime time = DateTime.Now.ToUniversalTime();
                string value = InputParser.GetValueByName(_inputParams, "FilingTime");

                // Only the text "false", in any letter case, moves the time back three months; any
                // other value, including empty, uses the current time. AddMonths keeps the same
                // day where the target month has it and otherwise uses that month's last day.
                if (!string.IsNullOrEmpty(value) && string.Compare(value, "false", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    time = time.AddMonths(-3);
                }
                // Zero-padded as year-month-day hour:minute:second.milliseconds, with four digits
                // for the year, three for milliseconds and two for the rest, in 24-hour time.
                return $"{time.Year:D4}-{time.Month:D2}-{time.Day:D2} {time.Hour:D2}:{time.Minute:D2}:{time.Second:D2}.{time.Millisecond:D3}";
            }
        }

        /// <summary>
        /// Null when there is no profile or the author attribute is null.
        /// </summary>
        public string Owner => Profile?.GetAttributeValueByID(WSProfileAttributeID.imProfileAuthor)?.ToString();

        public string OwnerDescription => Profile?.GetAttributeValueByID(WSProfileAttributeID.imProfileAuthorDescription)?.ToString();
    }
}
