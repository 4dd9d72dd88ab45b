/*
 * Wraps one MAPI message and rewrites its filing properties to mark it as queued, filed or in
 * error, or to undo such a marking. Each Mark method first saves the current class and icon into
 * the FilingOriginal properties, but only if nothing is saved yet. It then sets class, status
 * text, status code, locations and folder, clears the icon, and calls SaveChanges. The Revert
 * methods read the saved values back. Locations arrive as LocationInfo lists, string arrays or
 * comma/semicolon-separated strings, and all of them are reduced to string arrays of monikers.
 * Most methods catch their own exceptions and report failure through a bool, or not at all.
 */
using dalveMex;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Collections.Generic;
using Interop.MIVONOR;

namespace seldeRel
{
    public class MapiMessageWrapper
    {
        #region Fields

        private readonly MAPIExMessage m_oMessage;

        #endregion

        #region Constructors

        protected MapiMessageWrapper(MAPIExMessage message)
        {
            m_oMessage = message;
        }

        #endregion

        #region Public Methods

        public static MapiMessageWrapper GetInstance(MAPIExMessage message)
        {
            return new MapiMessageWrapper(message);
        }

        /// <summary>
        /// Returns null instead of throwing when the entry ID is empty, the store is null or the
        /// open fails. Failures are published to the cloud log.
        /// </summary>
        public static MapiMessageWrapper GetInstance(IMAPIExStore oMXStore, string sEntryID)
        {
            MAPIExMessage store = null;
            try
            {
                store = (!string.IsNullOrEmpty(sEntryID)) ? oMXStore?.OpenMessage(sEntryID) : null; ;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "MapiMessageWrapper.GetInstance");
            }

            if (store == null) return null;
            return new MapiMessageWrapper(store);
        }

        private void SetFilingOriginalClass()
        {
            // Only the first marking records the class. Reverts don't clear it, so later markings
            // keep the class from before the first filing.
            if (string.IsNullOrEmpty(m_oMessage.FilingOriginalClass))
            {
                m_oMessage.FilingOriginalClass = m_oMessage.MessageClass;
            }
        }

        private void SetMessageClass(string sMessageClass)
        {
            try
            {
                // The class is changed only for supported classes whose content isn't S/MIME. Any
                // exception is swallowed, so the calling Mark method still writes its status
                // fields.
                if (EMMUtilities.IsMessageClassSupported(m_oMessage.MessageClass) && !m_oMessage.IsContentTypeSMIME())
                {
                    m_oMessage.MessageClass = sMessageClass;
                }
            }
            catch
            {
            }
        }

        private void SetFilingOriginalIcon()
        {
            // -1000 acts as the "nothing saved" marker. The current icon is stored only once, and
            // RevertFilingIcon restores only when the saved value differs from -1000.
            if (m_oMessage.FilingOriginalIcon == -1000)
            {
                m_oMessage.FilingOriginalIcon = m_oMessage.IconIndex;
            }
        }

        private void ClearIconIndex()
        {
            if (m_oMessage.IconIndex != -1)
            {
                m_oMessage.IconIndex = -1;
            }
        }

        private static string[] GetNewLocation(List<LocationInfo> listLocInfo)
        {
            var newLocations = new List<string>();
            // A null entry adds a null moniker. A null list throws NullReferenceException.
            foreach (LocationInfo locInfo in listLocInfo)
            {
                newLocations.Add(locInfo?.Moniker);
            }
            return newLocations.ToArray();
        }

        public virtual String GetFilingStatus()
        {
            return m_oMessage.FilingStatus;
        }

        public virtual int GetFilingStatusCode()
        {
            return m_oMessage.FilingStatusCode;
        }

        public virtual String MessageClass
        {
            get { return m_oMessage.MessageClass; }
        }

        public virtual String EntryID
        {
            get { return m_oMessage.EntryId; }
        }

        public void SaveChanges()
        {
            m_oMessage.SaveChanges();
        }

        public virtual bool MarkAsQueued(List<LocationInfo> listLocInfo)
        {
            // GetNewLocation runs before MarkAsQueued's try block. A null list therefore throws to
            // the caller instead of returning false.
            return MarkAsQueued(GetNewLocation(listLocInfo));
        }

        public virtual bool MarkAsQueued(string[] sArrFilingLocations)
        {
            Log.TraceEnter();

            bool bSuccess = false;

            try
            {
                // The original class and icon must be saved before SetMessageClass and
                // ClearIconIndex overwrite them; otherwise a revert would have nothing to restore.
                SetFilingOriginalClass();

                SetMessageClass("IPM.Note.WorkSite.Ems.Queued");
                m_oMessage.FilingStatus = FilingStatus.Queued();
                // In these methods, status code 1 goes with the Queued status, 2 with Filed and -1
                // with Error.
                m_oMessage.FilingStatusCode = 1;
                m_oMessage.FilingDatabaseGUID = iwovEFSWrapper.DatabaseGUID;

                SetFilingOriginalIcon();
                ClearIconIndex();

                m_oMessage.AddFilingLocations(sArrFilingLocations);

                SaveChanges();

                bSuccess = true;
                Log.Info("Marked as Queued: " + m_oMessage.Subject);
            }
            catch (Exception ex)
            {
                Log.Warn("An exception catched. Ignore. " + ex.Message);
            }

            Log.TraceExit(string.Format("{0}", bSuccess));
            return bSuccess;
        }

        public virtual bool MarkAsQueued(string sFilingLocations)
        {
            return MarkAsQueued(SplitMonikers(sFilingLocations));
        }

        private static string[] SplitMonikers(string sMonikerString)
        {
            if (string.IsNullOrEmpty(sMonikerString))
                return Array.Empty<string>();

            // Example: "a,,b;c" gives ["a","b","c"], because empty pieces are dropped. A null or
            // empty input gives an empty array.
            return sMonikerString.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
        public virtual bool MarkAsFiled()
        {
            // Re-applies the filing data already stored on the message. Locations are joined with
            // commas here, and the overload below splits them again with SplitMonikers. With no
            // locations, the empty string becomes an empty array. An empty FilingDocumentID makes
            // that overload throw.
            var locations = m_oMessage.GetFilingLocations();
            string sLocationMoniker = (locations != null && locations.Length > 0) ? string.Join(",", locations) : "";
            return MarkAsFiled(m_oMessage.FilingDocumentID, sLocationMoniker, m_oMessage.FilingFolder);
        }

        public virtual bool MarkAsFiled(string sDocId, string sLocationMoniker, string sFolderPath)
        {
            Log.TraceEnter();

            bool bSuccess = false;

            // This check sits outside the try block, so the ArgumentNullException reaches the
            // caller instead of turning into a false result.
            if (string.IsNullOrEmpty(sDocId))
            {
                Log.TraceExit("The docId is empty. Throw an exeption");
                throw new ArgumentNullException(nameof(sDocId));
            }
 
            try
            {
                SetFilingOriginalClass();

                SetMessageClass(ExtensionMethods.GetFiledMessageClassFromVerb(m_oMessage));
                m_oMessage.FilingDate = DateTime.UtcNow;
                m_oMessage.FilingStatus = FilingStatus.Filed();
                m_oMessage.FilingDocumentID = sDocId;
                m_oMessage.FilingStatusCode = 2;
                
                m_oMessage.AddFilingLocations(SplitMonikers(sLocationMoniker));
                m_oMessage.SetFolderPath(sFolderPath);

                SetFilingOriginalIcon();
                ClearIconIndex();

                SaveChanges();

                bSuccess = true;
                Log.Info("Marked as Filed: " + m_oMessage.Subject);
                Log.Debug($"Updated Fields - FilingDate: {m_oMessage.FilingDate}, FilingStatus: {m_oMessage.FilingStatus}, " +
                    $"FilingDocumentID: {m_oMessage.FilingDocumentID}, FilingStatusCode: {m_oMessage.FilingStatusCode}, " +
                    System.Environment.NewLine + new string(' ', 107) +
                    $"FolderPath: {m_oMessage.FilingFolder}, FilingLocations: {m_oMessage.FilingLocations}, " +
                    $"class {m_oMessage.MessageClass}, original classs {m_oMessage.FilingOriginalClass}");
            }
            catch (Exception ex)
            {
                Log.Warn("An exception catched. Ignore. " + ex.Message);
            }

            Log.TraceExit(string.Format("{0}", bSuccess));
            return bSuccess;
        }

        public virtual bool MarkAsFiled(ItemFiledInfo itemObj, List<LocationInfo> listLocInfo)
        {
            Log.TraceEnter();

            bool bSuccess = false;
            try
            {
                SetFilingOriginalClass();
                // Unlike the moniker overloads, the class and the status code both come from
                // itemObj, not from the verb-based class and a fixed code of 2.
                SetMessageClass(itemObj.MessageClass);

                m_oMessage.FilingDate = DateTime.UtcNow;
                m_oMessage.FilingStatus = FilingStatus.Filed();
                m_oMessage.FilingDocumentID = itemObj.DocumentId;
                m_oMessage.FilingStatusCode = itemObj.FilingStatusCode;

                SetFilingOriginalIcon();
                m_oMessage.AddFilingLocations(GetNewLocation(listLocInfo));

                // The first location's folder display path is used when that location exists.
                // Otherwise the item's own filing folder is used.
                string sFolderPath = (listLocInfo != null && listLocInfo.Count > 0 && listLocInfo[0] != null) ? listLocInfo[0].Folder.DisplayPath : itemObj.FilingFolder;
                m_oMessage.SetFolderPath(sFolderPath);
                ClearIconIndex();

                SaveChanges();

                bSuccess = true;

                Log.Info("Marked as Filed: " + m_oMessage.Subject);
                Log.Debug($"Updated data - FilingDate: {m_oMessage.FilingDate}, FilingStatus: {m_oMessage.FilingStatus}, " +
                    $"FilingDocumentID: {m_oMessage.FilingDocumentID}, FilingStatusCode: {m_oMessage.FilingStatusCode}, "
                    + System.Environment.NewLine + new string(' ', 108) +
                    $"FolderPath: {m_oMessage.FilingFolder}, FilingLocations: {m_oMessage.FilingLocations}, ");
            }
            catch (Exception ex)
            {
                Log.Warn("An exception catched. Ignore. " + ex.Message);
            }

            Log.TraceExit(string.Format("{0}", bSuccess));
            return bSuccess;
        }

        public virtual bool MarkAsFiled(ItemFiledInfo itemInfo, string sLocationMoniker)
        {
            Log.TraceEnter();

            bool bSuccess = false;
            try
            {
                SetFilingOriginalClass();
                SetFilingOriginalIcon();
                SetMessageClass(ExtensionMethods.GetFiledMessageClassFromVerb(m_oMessage));

                // The filing date comes from itemInfo rather than the current UTC time. The
                // moniker is added as a single entry without splitting, and only when it is
                // non-empty.
                m_oMessage.FilingDate = itemInfo.FilingDate;
                m_oMessage.FilingStatus = FilingStatus.Filed();
                m_oMessage.FilingStatusCode = 2;
                m_oMessage.FilingDocumentID = itemInfo.DocumentId;

                if (!string.IsNullOrEmpty(sLocationMoniker))
                {
                    m_oMessage.AddFilingLocations(new[] { sLocationMoniker });
                }

                m_oMessage.SetFolderPath(itemInfo.FilingFolder);
                ClearIconIndex();

                m_oMessage.SaveChanges();

                bSuccess = true;
                Log.Info("Marked as Filed: " + m_oMessage.Subject);
                Log.Debug($"FilingDate: {m_oMessage.FilingDate}, FilingStatus: {m_oMessage.FilingStatus}, " +
                   $"FilingDocumentID: {m_oMessage.FilingDocumentID}, FilingStatusCode: {m_oMessage.FilingStatusCode}, " +
                   $"FolderPath: {m_oMessage.FilingFolder}, FilingLocations: {m_oMessage.FilingLocations}, ");
            }
            catch (Exception ex)
            {
                // Failures in this overload are logged at Fatal level; the result is still false.
                Log.Fatal(ex.ToString());
            }

            Log.TraceExit(string.Format("{0}", bSuccess));
            return bSuccess;
        }

        public virtual void MarkAsError(List<LocationInfo> listLocInfo, string sErrorMessage)
        {
            MarkAsError(GetNewLocation(listLocInfo), sErrorMessage);
        }

        public virtual void MarkAsError(string[] sArrFilingLocations, string sErrorMessage)
        {
            Log.TraceEnter();

            try
            {
                // The entry ID and error message are logged before any property changes, so the
                // attempt is recorded even if the marking then fails.
                WProdCloudLog.Info("Marked as Error EntryID: " + m_oMessage.EntryId + ". " + sErrorMessage, true);
                SetFilingOriginalClass();

                SetMessageClass("IPM.Note.WorkSite.Ems.Error");

                // A null or empty message falls back to the default error status text.
                m_oMessage.FilingStatus = string.IsNullOrEmpty(sErrorMessage) ? FilingStatus.Error() : sErrorMessage;
                m_oMessage.FilingStatusCode = -1;

                SetFilingOriginalIcon();
                m_oMessage.AddFilingLocations(sArrFilingLocations);
                ClearIconIndex();

                SaveChanges();
            }
            catch (Exception ex)
            {
                // Exceptions are published rather than rethrown. Callers of these void overloads
                // can't tell whether the marking succeeded.
                Log.PublishException(ExceptionType.Error, ex, ex.Message);
            }

            Log.TraceExit();
        }
        public virtual void MarkAsError(string sFilingLocation, string sErrorMessage)
        {
            MarkAsError(SplitMonikers(sFilingLocation), sErrorMessage);
        }
        public virtual void MarkAsError(string sFilingLocation)
        {
            MarkAsError(SplitMonikers(sFilingLocation), "");
        }

        private void RevertMessageClass()
        {
            // Reverts only supported classes. Messages that are S/MIME, originally or by content
            // type, get an S/MIME class chosen by whether they are signed, instead of the saved
            // original class.
            if (EMMUtilities.IsMessageClassSupported(m_oMessage.MessageClass))
            {
                if (m_oMessage.IsOriginallySMIME() || m_oMessage.IsContentTypeSMIME())
                {
                    m_oMessage.MessageClass = m_oMessage.IsSigned() ? "IPM.Note.SMIME.MultipartSigned" : "IPM.Note.SMIME";
                }
                else
                {
                    var messageClass = m_oMessage.FilingOriginalClass;
                    if (!string.IsNullOrEmpty(messageClass) && (m_oMessage.MessageClass != messageClass))
                    {
                        m_oMessage.MessageClass = messageClass;
                    }
                }
            }
        }

        private void RevertFilingIcon()
        {
            int originalIconIndex = m_oMessage.FilingOriginalIcon;
            if (originalIconIndex != -1000)
            {
                m_oMessage.IconIndex = originalIconIndex;
            }
        }

        private void RevertFilingStatus(string sOriginalFilingStatus)
        {
            // A null or empty saved status becomes the NotFiled status.
            m_oMessage.FilingStatus = !string.IsNullOrEmpty(sOriginalFilingStatus) ? sOriginalFilingStatus : FilingStatus.NotFiled();
        }

        public virtual void RevertMessageIcon(String sOriginalFilingStatus)
        {
            // If any step throws, the remaining steps and the save are skipped, and nothing is
            // reported.
            try
            {
                RevertMessageClass();
                RevertFilingIcon();
                RevertFilingStatus(sOriginalFilingStatus);
                SaveChanges();
            }
            catch
            {
                // do nothing
            }
        }

        public virtual void SafeDetach()
        {
            try
            {
                // Detach errors are ignored, so this can be called from a finally block.
                m_oMessage.Detach();
            }
            catch
            {
            }
        }

        #endregion
    }
}
