/*
 * Extension helpers around the MAPI message, store and session wrappers used by filing. They
 * detach COM objects while swallowing errors, read and write string custom properties in the
 * public-strings property set, map a message's verb to a filed message class, and check filing
 * tasks against the configured retry limit. The flag methods read a value through
 * SafeGetCustomProp and write through SafeSetCustomProp only when it holds the set value. Failures
 * in the Safe helpers are logged or ignored, so callers see them only as null or an unchanged
 * property.
 */
namespace seldeRel
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Detaches the store if there is one; any exception from Detach is discarded, so cleanup
        /// paths do not throw.
        /// </summary>
        public static void SafeDetach(this Interop.MIVONOR.IMAPIExStore store)
        {
            try
            {
                if (store != null)
                {
                    store.Detach();
                }
            }
            catch { }
        }

        public static void SafeDetach(this Interop.MIVONOR.MAPIExMessage oMessage)
        {
            try
            {
                if (oMessage != null)
                    oMessage.Detach();
            }
            catch { }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the queued SMIME message class.
        /// </summary>
        public static bool IsOriginallySMIME(this Interop.MIVONOR.MAPIExMessage oMessage)
        {
            return oMessage.MessageClass == "IPM.Note.WorkSite.Ems.Queued.SMIME";
        }

        /// <summary>
        /// Stops at the first task whose retry count has reached the limit; an empty task list
        /// gives false.
        /// </summary>
        public static bool AnyTasksExceededRetryCount(this iManEMMCommonObjects.FilingTasks filingTasks)
        {
            foreach (var task in filingTasks.GetTasks())
            {
                if (task.IsExpired())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A task counts as expired once its retry count reaches the configured limit. With a limit
        /// of 3, a task with RetryCount 3 is expired and one with 2 is not.
        /// </summary>
        public static bool IsExpired(this iManEMMCommonObjects.IFilingTask filingTask)
        {
            return filingTask.RetryCount >= dalveMex.ConfigFileReader.FilingRetryCount;
        }

        /// <summary>
        /// Verbs 102 and 103 map to the Re filed class, 104 maps to the Fw class, and any other
        /// value maps to the plain filed class.
        /// </summary>
        public static string GetFiledMessageClassFromVerb(this Interop.MIVONOR.MAPIExMessage oMessage)
        {
            int verb = dalveMex.ExtensionMethods.GetVerb(oMessage);
            switch (verb)
            {
                case 102:
                case 103:
                    return "IPM.Note.WorkSite.Ems.Filed.Re";
                case 104:
                    return "IPM.Note.WorkSite.Ems.Filed.Fw";
            }
            return "IPM.Note.WorkSite.Ems.Filed";
        }

        /// <summary>
        /// Walks two levels up from the default mailbox folder and returns that folder, which the
        /// caller must detach; the two intermediate folders are detached here. A null at any step
        /// yields null, and exceptions are logged.
        /// </summary>
        public static Interop.MIVONOR.IMAPIExFolder GetRootFolder(this Interop.MIVONOR.IMAPIExStore store)
        {
            Interop.MIVONOR.IMAPIExFolder folder = null;

            try
            {
                var mailbox = store?.GetDefaultFolder(Interop.MIVONOR.MAPIExDefaultFolders.MAPIEX_DEF_FOLDER_MAILBOX);
                var ipm = mailbox?.GetParentFolder();

                folder = ipm?.GetParentFolder();

                // If a Detach here throws, the catch logs it, but the folder already found is
                // still returned.
                mailbox?.Detach();
                ipm?.Detach();
            }
            catch (System.Exception ex)
            {
                weldaVo.Utilities.Log.PublishException(weldaVo.Utilities.ExceptionType.Error, ex, ex.Message);
            }

            return folder;
        }

        public static string[] GetFilingLocations(this Interop.MIVONOR.IMAPIExMessage oMsg)
        {
            return EmailPropertiesUtils.FilingLocationBuilder.GetFilingLocations(oMsg);
        }

        public static string[] GetFilingLocations(this Interop.MIVONOR.IMAPIExMessage oMsg, int nMaxCount)
        {
            return EmailPropertiesUtils.FilingLocationBuilder.GetFilingLocations(oMsg, nMaxCount);
        }

        /// <summary>
        /// Logs each moniker, then stores the array on the message. The read-back afterwards is
        /// only for debug logging, and its errors are ignored.
        /// </summary>
        public static void AddFilingLocations(this Interop.MIVONOR.IMAPIExMessage oMsg, string[] sArrMonikers)
        {
            foreach (string moniker in sArrMonikers)
                weldaVo.Utilities.Log.Debug(" Monikers: " + moniker);

            EmailPropertiesUtils.FilingLocationBuilder.SetFilingLocations(oMsg, sArrMonikers);
            try
            {
                weldaVo.Utilities.Log.Debug("filingLocation: " + oMsg.FilingLocation);
                weldaVo.Utilities.Log.Debug("filingLocations " + oMsg.FilingLocations);
            }
            catch { }

        }

        public static void SetFolderPath(this Interop.MIVONOR.MAPIExMessage oMsg, string sFolderPath)
        {
            oMsg.FilingFolder = EmailPropertiesUtils.FolderPathFormatter.GetFolderPath(oMsg, sFolderPath);
        }

        /// <summary>
        /// Writes "0" only when the flag currently reads "1", so a missing or unreadable property
        /// is left untouched.
        /// </summary>
        public static void ClearMessagePrintedFlag(this Interop.MIVONOR.MAPIExMessage oMessage)
        {
            if (oMessage.IsMessagePrinted())
            {
                oMessage.SafeSetCustomProp("MessagePrintedOnSend", "0");
            }
        }

        public static void SetMessagePrintedFlag(this Interop.MIVONOR.MAPIExMessage oMessage)
        {
            oMessage.SafeSetCustomProp("MessagePrintedOnSend", "1");
        }

        /// <summary>
        /// True only for the exact string "1"; a missing property, a failed read (null) or any
        /// other value gives false.
        /// </summary>
        public static bool IsMessagePrinted(this Interop.MIVONOR.IMAPIExMessage oMessage)
        {
            var sMessagePrintedOnSend = oMessage.SafeGetCustomProp("MessagePrintedOnSend") as string;
            return sMessagePrintedOnSend != null && sMessagePrintedOnSend == "1";
        }

        /// <summary>
        /// Failures are logged at debug level and swallowed, so callers cannot tell whether the
        /// property was written.
        /// </summary>
        static void SafeSetCustomProp(this Interop.MIVONOR.IMAPIExMessage oMessage, string sPropertyName, string sValue)
        {
            try
            {
                oMessage.SetCustomProp(sPropertyName, Interop.MIVONOR.PropertySetId.PropertySetId_PublicStrings, sValue);
            }
            catch (System.Exception e)
            {
                weldaVo.Utilities.Log.Debug("Failed to set message property " + sPropertyName + ": " + e.Message);
            }
        }

        /// <summary>
        /// Reads the property as PT_TSTRING and returns null when the read throws, as well as when
        /// no value comes back.
        /// </summary>
        static object SafeGetCustomProp(this Interop.MIVONOR.IMAPIExMessage oMessage, string sPropertyName)
        {
            try
            {
                object sValue = null;
                oMessage.GetCustomProp(sPropertyName, Interop.MIVONOR.PropertySetId.PropertySetId_PublicStrings, Interop.MIVONOR.MAPIExDataType.PT_TSTRING, ref sValue);
                return sValue;
            }
            catch (System.Exception e)
            {
                weldaVo.Utilities.Log.Debug("Failed to get message property " + sPropertyName + ": " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns null instead of throwing when the store cannot be opened, including when the
        /// session is null.
        /// </summary>
        public static Interop.MIVONOR.IMAPIExStore SafeOpenStore(this Interop.MIVONOR.IMAPIExSession oSession, string sStoreEntryId)
        {
            Interop.MIVONOR.IMAPIExStore oStore = null;
            try
            {
                oStore = oSession.OpenStore(sStoreEntryId);
            }
            catch { }
            return oStore;
        }

        /// <summary>
        /// Only an exact "TRUE" is changed to "FALSE"; other values, including "true", stay as they
        /// are.
        /// </summary>
        public static void ClearRetryFilingProperty(this Interop.MIVONOR.MAPIExMessage oMessage)
        {
            weldaVo.Utilities.Log.Debug("Clearing the RetryFiling property for message: " + oMessage.Subject);

            var sRetryFiling = oMessage.SafeGetCustomProp(dalveMex.CONSTANTS.sRetryFilingProperty) as string;
            if (sRetryFiling != null && sRetryFiling == "TRUE")
            {
                oMessage.SafeSetCustomProp(dalveMex.CONSTANTS.sRetryFilingProperty, "FALSE");
            }
        }

        public static void ClearRetryFilingMappedFolderProperty(this Interop.MIVONOR.MAPIExMessage oMessage)
        {
            var sRetryFilingMappedFolder = oMessage.SafeGetCustomProp(dalveMex.CONSTANTS.sRetryFilingMappedFolderProperty) as string;
            if (sRetryFilingMappedFolder != null && sRetryFilingMappedFolder == "TRUE")
            {
                oMessage.SafeSetCustomProp(dalveMex.CONSTANTS.sRetryFilingMappedFolderProperty, "FALSE");
            }
        }

    }
}
