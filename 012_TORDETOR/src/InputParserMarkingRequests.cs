using System;
using System.Collections;
using System.Globalization;

namespace TORDETOR
{
    /// <summary>
    /// Read-only view over a marking request as the filing service hands it in: the keys are the
    /// FILING_REQUESTS columns. Missing text reads as empty, missing numbers as 0.
    /// </summary>
    public class InputParserMarkingRequests
    {
        private readonly Hashtable _inputParams;

        public InputParserMarkingRequests(Hashtable inputParams)
        {
            _inputParams = inputParams;
        }

        public string StoreEntryId => InputParser.GetValueByName(_inputParams, "StoreEntryId");
        public string FolderEntryId => InputParser.GetValueByName(_inputParams, "FolderEntryId");
        public string MessageEntryId => InputParser.GetValueByName(_inputParams, "MessageEntryId");
        public string WorkServerName => InputParser.GetValueByName(_inputParams, "WorkServerName");
        public string WorkDatabaseName => InputParser.GetValueByName(_inputParams, "WorkDatabaseName");
        public string WorkFolderId => InputParser.GetValueByName(_inputParams, "WorkFolderId");
        public string DocumentId => InputParser.GetValueByName(_inputParams, "DocumentId");
        public string FilingOptions => InputParser.GetValueByName(_inputParams, "FilingOptions");
        public string FilingLocation => InputParser.GetValueByName(_inputParams, "FilingLocation");
        public string FilingFolder => InputParser.GetValueByName(_inputParams, "FilingFolder");
        public string FilingStatus => InputParser.GetValueByName(_inputParams, "FilingStatus");

        /// <summary>
        /// A date is kept as invariant UTC text; any other value as its text.
        /// </summary>
        public string FilingDate => _inputParams["FilingDate"] is DateTime dtFiled
            ? dtFiled.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            : InputParser.GetValueByName(_inputParams, "FilingDate");

        public int FilingStatusCode => ToInt("FilingStatusCode");
        public int DeleteAfterFiling => ToInt("DeleteAfterFiling");

        /// <summary>
        /// The status enum of the filing service, as its number.
        /// </summary>
        public int RequestStatus => ToInt("RequestStatus");

        /// <summary>
        /// A request names its message, folder, store, server and database, and its numbers are
        /// numbers.
        /// </summary>
        public bool Validate()
        {
            return !string.IsNullOrEmpty(StoreEntryId) && !string.IsNullOrEmpty(FolderEntryId) && !string.IsNullOrEmpty(MessageEntryId)
                && !string.IsNullOrEmpty(WorkServerName) && !string.IsNullOrEmpty(WorkDatabaseName)
                && IsNumber("FilingStatusCode") && IsNumber("DeleteAfterFiling") && IsNumber("RequestStatus");
        }

        private bool IsNumber(string sName)
        {
            object oValue = _inputParams[sName];
            return oValue == null || oValue is Enum || int.TryParse(Convert.ToString(oValue, CultureInfo.InvariantCulture), out _);
        }

        private int ToInt(string sName)
        {
            return _inputParams[sName] == null ? 0 : Convert.ToInt32(_inputParams[sName], CultureInfo.InvariantCulture);
        }
    }
}
