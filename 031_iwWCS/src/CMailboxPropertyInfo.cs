/*
 * Holds who is asking (current user, time and ID) and, after Parse, the fields taken from a
 * shared-mailbox info string shaped like "ID:<id>UserEMail:<email>****Started:<time>", where
 * "****Completed:" can replace "****Started:". The constructor fills the current fields. Parse
 * fills ID, UserEmail, Status and RecordedTime by searching for those markers. Both time strings
 * are also kept as DateTime values, and a time that does not parse becomes DateTime.MinValue.
 */
using System;

namespace iwWCS
{
    public class CMailboxPropertyInfo
    {
        public string CurrentUser { get; set; }
        public string CurrentTime { get; set; }

        public DateTime _dtCurrentTime { get; set; }
        public string CurrentID { get; set; }

        public string ID { get; set; }
        public string UserEmail { get; set; }
        public SharedMailboxStatus Status { get; set; }

        public string RecordedTime { get; set; }

        public DateTime _dtRecordedTime { get; set; }

        public string _sSharedInfo;


        public CMailboxPropertyInfo(string sCurrentUser, string sCurrentTime, string sID)
        {
            CurrentUser = sCurrentUser;
            CurrentTime = sCurrentTime;
            _dtCurrentTime = ConvertToDateTime(sCurrentTime);
            CurrentID = sID;
        }

        /// <summary>
        /// A missing marker gives an empty string or Unknown rather than an error. Any exception is
        /// swallowed, so fields assigned before the failure keep their new values and later ones
        /// keep their old values. Examples are a null input, where IndexOf throws, or markers out
        /// of order, where Substring gets a negative length.
        /// </summary>
        public void Parse(string sSharedInfo)
        {
            try
            {
                ID = GetID(sSharedInfo);
                UserEmail = GetUserEmail(sSharedInfo);
                Status = GetStatus(sSharedInfo);
                RecordedTime = GetTime(sSharedInfo);

                _dtRecordedTime = ConvertToDateTime(RecordedTime);
            }
            catch (Exception)
            {
            }
        }

        private DateTime ConvertToDateTime(string sDateTime)
        {
            DateTime dt;
            if (!DateTime.TryParse(sDateTime, out dt))
            {
                dt = DateTime.MinValue;
            }

            return dt;
        }

        private string GetUserEmail(string sMailBoxInfo)
        {
            string sEMail = "";
            const string sToken = "UserEMail:";
            // Returns the untrimmed text between "UserEMail:" and the status marker, preferring
            // "****Started:" over "****Completed:". For example, "ID:7UserEMail:a@b****Started:x"
            // yields "a@b".
            int iIndex = sMailBoxInfo.IndexOf(sToken);
            if (iIndex != -1)
            {
                int iStartIndex = sMailBoxInfo.IndexOf("****Started:");
                if (iStartIndex == -1)
                {
                    iStartIndex = sMailBoxInfo.IndexOf("****Completed:");
                }

                if (iStartIndex != -1)
                {
                    iIndex += sToken.Length;
                    sEMail = sMailBoxInfo.Substring(iIndex, iStartIndex - iIndex);
                }
            }

            return sEMail;
        }

        private string GetID(string sMailBoxInfo)
        {
            string sID = "";
            const string sToken = "ID:";
            int iIndex = sMailBoxInfo.IndexOf(sToken);
            if (iIndex != -1)
            {
                // The ID ends where "UserEMail:" begins, so "ID:7UserEMail:..." yields "7". If
                // either marker is missing, the result is an empty string.
                int iEmailIndex = sMailBoxInfo.IndexOf("UserEMail:");
                if (iEmailIndex != -1)
                {
                    iIndex += sToken.Length;
                    sID = sMailBoxInfo.Substring(iIndex, iEmailIndex - iIndex);
                }
            }

            return sID;
        }

        private SharedMailboxStatus GetStatus(string sMailBoxInfo)
        {
            SharedMailboxStatus eStatus = SharedMailboxStatus.Unknown;
            // Started is checked first, so a string containing both markers counts as Started.
            if (sMailBoxInfo.IndexOf("****Started:") != -1)
            {
                eStatus = SharedMailboxStatus.Started;
            }
            else if (sMailBoxInfo.IndexOf("****Completed:") != -1)
            {
                eStatus = SharedMailboxStatus.Completed;
            }
            return eStatus;
        }

        private string GetTime(string sMailBoxInfo)
        {
            string sTime = "";
            int iIndex = sMailBoxInfo.IndexOf("****Started:");
            if (iIndex == -1)
            {
                iIndex = sMailBoxInfo.IndexOf("****Completed:");
                if (iIndex != -1)
                {
                    iIndex += "****Completed:".Length;
                }
            }
            else
            {
                iIndex += "****Started:".Length;
            }

            if (iIndex != -1)
            {
                // The time is everything after the marker to the end of the string, with no
                // trimming.
                sTime = sMailBoxInfo.Substring(iIndex);
            }
            return sTime;
        }

    }
}
