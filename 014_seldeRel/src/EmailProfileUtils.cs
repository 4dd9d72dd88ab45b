/*
 * Builds the description and the author that go with an email being filed. For the description,
 * text from the filing task comes first. If there is none, the code reads a custom message
 * property that holds Base64-encoded UTF-16 text, and after that it falls back to the message
 * subject. The chosen description is cut to MAX_SUBJECT_LENGTH. For the author, the cached owner
 * of the message's store is used, falling back to the user part of the REST service login ID.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using weldaVo.IWInterfaces;
using iManService;
using Interop.MIVONOR;
using dalveMex;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace seldeRel
{
    public static class EmailProfileUtils
    {
        public static class EmailDescription
        {
            public static string GetEmailDescription(IMAPIExMessage oMessage, string sDescriptionFromFilingTask)
            {
                string sDesc = CalculateDescriptionValue(oMessage, sDescriptionFromFilingTask);
                // Truncation keeps the result at exactly the limit: with a limit of 10 and a
                // 15-character description, 7 characters plus "..." are returned.
                if (!string.IsNullOrEmpty(sDesc) && sDesc.Length > dalveMex.CONSTANTS.MAX_SUBJECT_LENGTH)
                {
                    sDesc = sDesc.Substring(0, dalveMex.CONSTANTS.MAX_SUBJECT_LENGTH - 3) + "...";
                }
                return sDesc;
            }

            private static string CalculateDescriptionValue(IMAPIExMessage oMessage, string sDescriptionFromFilingTask)
            {
                // Use the description from the filing task if it is available
                if (!string.IsNullOrEmpty(sDescriptionFromFilingTask))
                {
                    // Filing-task text wins even when the message carries its own description
                    // property.
                    return sDescriptionFromFilingTask;
                }
                // Use description from Message
                string sDesc = GetDescriptionFromMessage(oMessage);
                if (!string.IsNullOrEmpty(sDesc))
                {
                    return sDesc;
                }

                // By default, use Subject
                return oMessage?.Subject;
            }

            private static string GetDescriptionFromMessage(IMAPIExMessage oMessage)
            {
                object oDescription = null;
                try
                {
                    if (oMessage != null)
                    {
                        // The property value is Base64 text whose decoded bytes are read as UTF-16
                        // little-endian, the default of UnicodeEncoding.
                        oMessage.GetCustomProp("EmailDescription", PropertySetId.MAPI, MAPIExDataType.PT_TSTRING, ref oDescription);
                        if (oDescription != null)
                        {
                            byte[] strByte = Convert.FromBase64String(oDescription.ToString());
                            UnicodeEncoding enc = new UnicodeEncoding();
                            return enc.GetString(strByte);
                        }
                    }
                }
                catch { }
                // Any failure, such as a missing property or invalid Base64, ends here with an
                // empty string, so the caller falls back to the subject.
                return string.Empty;
            }
        }

        public static class EmailAuthor
        {
            public static string GetEmailAuthor(MAPIExMessage m, IWFolder destinationFolder)
            {
                var oRestService = destinationFolder?.Server?.RestService;

                // Null-conditional access passes nulls through to the cache lookup when the
                // message, its store or the folder's server is missing.
                var sOwner = StoreOwnerCache.GetStoreOwner(m?.Store?.EntryId, oRestService, m?.Session, destinationFolder?.Database);
                var sUserID = oRestService != null ? GetUserIDFromLoginID(oRestService.UserID) : string.Empty;
                if (string.IsNullOrEmpty(sOwner))
                {
                    return sUserID;
                }
                return sOwner;

            }

            private static string GetUserIDFromLoginID(string sLoginID)
            {
                if (string.IsNullOrEmpty(sLoginID))
                {
                    return null;
                }
                return Regex.Replace(sLoginID, @".*\\(.*)", "$1");
            }

        }
    }
}
