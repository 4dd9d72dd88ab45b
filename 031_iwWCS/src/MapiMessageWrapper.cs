/*
 * Wraps one MAPI message with the ID of its store, giving lazily read message data, an upload
 * entry point, and methods that write filing status back to the message. Each Mark* method sets
 * properties on the wrapped message and persists them with SaveChanges. OpenMessageUsingOnline may
 * swap the wrapped message for a copy opened through the Scheduler's inbox filer folder. Disposing
 * detaches whichever message is wrapped at that time, once.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using weldaVo.iwObjects;
using weldaVo.Utilities;

using dalveMex;
using weldaVo.IWInterfaces;
using Interop.MIVONOR;
using System.Linq;

namespace iwWCS
{
  public class MapiMessageWrapper : BaseDisposable, IMapiMessageWrapper, IDisposable
  {
    /// <summary>
    /// Property tag used by SentTimeAsLocalTime to read the client submit time.
    /// </summary>
    private const uint PR_CLIENT_SUBMIT_TIME = 3735616;
    private MAPIExMessage m_oMapiMessage;
    private readonly string m_sStoreId;
        private string m_sSubject;

    public MapiMessageWrapper(MAPIExMessage message, string sStoreId)
    {
      this.m_oMapiMessage = message;
      this.m_sStoreId = sStoreId;
    }

    public static IMapiMessageWrapper GetInstance(MAPIExMessage message, string sStoreId) => new MapiMessageWrapper(message, sStoreId);

    /// <summary>
    /// Processes a message when its sent time is unknown or is at least OutlookSyncWaitInterval
    /// minutes old. With an interval of 10 and a current time of 12:00, the cutoff is 11:50: a
    /// message sent at 11:45 is processed, and one sent at 11:55 is not.
    /// </summary>
    public bool ShouldProcessBasedOnSentTime()
    {
      DateTime? sentTimeAsLocalTime = this.SentTimeAsLocalTime;
      if (!sentTimeAsLocalTime.HasValue)
        return true;
      DateTime dateTime1 = sentTimeAsLocalTime.Value;
      DateTime dateTime2 = DateTime.Now;
      dateTime2 = dateTime2.AddMinutes((double) (-ConfigFileReader.OutlookSyncWaitInterval));
      int num = DateTime.Compare(dateTime2, dateTime1);
      if (num >= 0)
        Log.Debug(string.Format("Email is not synched from last {0} mins, it will be processed :  ", ConfigFileReader.OutlookSyncWaitInterval) + this.Subject, 0);
      return num >= 0;
    }

    public MAPIExMessage MXMessage
    {
      get => this.m_oMapiMessage;
      set => this.m_oMapiMessage = value;
    }

    public ItemFilingInfo GetItemFilingInfo() => new ItemFilingInfo()
    {
      EntryId = ((IMAPIExMessage) this.m_oMapiMessage).EntryId,
      StoreId = this.m_sStoreId,
      FolderId = ((IMAPIExFolder) ((IMAPIExMessage) this.m_oMapiMessage).Parent).EntryId
    };

    /// <summary>
    /// Returns null when the CustomProfile property is absent or empty. Otherwise the result is
    /// whatever TryParse sets in its out value. Exceptions are logged.
    /// </summary>
    public IWEnumerableProfile GetCustomProfile()
    {
            IWEnumerableProfile result = null;
      try
      {
        string customProfileJsonString = this.GetCustomProfileJsonString();
                  if (!string.IsNullOrEmpty(customProfileJsonString))
                    {
                    CustomProfileParser.TryParse(customProfileJsonString, out result);
                    }
            }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
      }
      return result;
    }

    /// <summary>
    /// Any failure reading the property is swallowed and treated as no profile.
    /// </summary>
    protected string GetCustomProfileJsonString()
    {
      object mvData = null;
      try
      {
        ((IMAPIExMessage) this.m_oMapiMessage).GetCustomProp("CustomProfile", (PropertySetId) 1, (MAPIExDataType) 12, ref mvData);
      }
      catch
      {
      }
      return mvData == null ? null : mvData.ToString();
    }

    /// <summary>
    /// Copies the current icon and message class into FilingOriginalIcon and FilingOriginalClass
    /// before overwriting them with the error class and icon -1. It then sets the status, sets
    /// ProcessInboxFiler to "FALSE" and saves. SetMessageClass leaves the class unchanged for
    /// S/MIME or unsupported classes. Failures are logged and rethrown.
    /// </summary>
    public void MarkAsError(string sError)
    {
      Log.TraceEnter(0);
      WProdCloudLog.Info("Marked as Error EntryID: " + ((IMAPIExMessage) this.m_oMapiMessage).EntryId, true);
      try
      {
        ((IMAPIExMessage) this.m_oMapiMessage).FilingStatusCode = -1;
        ((IMAPIExMessage) this.m_oMapiMessage).FilingOriginalIcon = ((IMAPIExMessage) this.m_oMapiMessage).IconIndex;
        ((IMAPIExMessage) this.m_oMapiMessage).FilingOriginalClass = ((IMAPIExMessage) this.m_oMapiMessage).MessageClass;
        ((IMAPIExMessage) this.m_oMapiMessage).SetMessageClass("IPM.Note.WorkSite.Ems.Error");
        ((IMAPIExMessage) this.m_oMapiMessage).IconIndex = -1;
        ((IMAPIExMessage) this.m_oMapiMessage).FilingStatus = sError;
        ((IMAPIExMessage) this.m_oMapiMessage).ProcessInboxFiler = "FALSE";
        ((IMAPIExMessage) this.m_oMapiMessage).SaveChanges();
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
        throw;
      }
      Log.TraceExit(0);
    }

    public void MarkAsErrorInsufficientPrivilege()
    {
      Log.TraceEnter(0);
      try
      {
        // Messages without a transport header get the error class and icon. Messages with one are
        // only excluded from inbox filing. Both get the status text and are saved, and exceptions
        // are logged and rethrown.
        if (!((IMAPIExMessage) this.m_oMapiMessage).IsTransportHeaderExist())
        {
          WProdCloudLog.Info("Marked as Error ", true);
          ((IMAPIExMessage) this.m_oMapiMessage).FilingStatusCode = -1;
          ((IMAPIExMessage) this.m_oMapiMessage).FilingOriginalIcon = ((IMAPIExMessage) this.m_oMapiMessage).IconIndex;
          ((IMAPIExMessage) this.m_oMapiMessage).FilingOriginalClass = ((IMAPIExMessage) this.m_oMapiMessage).MessageClass;
          ((IMAPIExMessage) this.m_oMapiMessage).SetMessageClass("IPM.Note.WorkSite.Ems.Error");
          ((IMAPIExMessage) this.m_oMapiMessage).IconIndex = -1;
        }
        else
          ((IMAPIExMessage) this.m_oMapiMessage).ProcessInboxFiler = "FALSE";
        ((IMAPIExMessage) this.m_oMapiMessage).FilingStatus = "Insufficient Permission";
        ((IMAPIExMessage) this.m_oMapiMessage).SaveChanges();
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
        throw;
      }
      Log.TraceExit(0);
    }

    public void MarkAsLocationNotFound()
    {
      Log.TraceEnter(0);
      ((IMAPIExMessage) this.m_oMapiMessage).FilingStatus = "Filing Location not found";
      // The status set above is persisted only by the SaveChanges inside MarkAsDoNotProcess, so it
      // must be assigned before this call.
      this.MarkAsDoNotProcess();
      Log.Debug("Marked as LocationNotFound " + ((IMAPIExMessage) this.m_oMapiMessage).Subject + ": EntryID: " + ((IMAPIExMessage) this.m_oMapiMessage).EntryId, 0);
      Log.TraceExit(0);
    }

    /// <summary>
    /// Save errors are swallowed, so callers get no sign that the mark failed.
    /// </summary>
    public void MarkAsDoNotProcess()
    {
      Log.TraceEnter(0);
      try
      {
        ((IMAPIExMessage) this.m_oMapiMessage).ProcessInboxFiler = "FALSE";
        ((IMAPIExMessage) this.m_oMapiMessage).SaveChanges();
        Log.Debug("Marked as DoNotProcess " + ((IMAPIExMessage) this.m_oMapiMessage).Subject + ": EntryID: " + ((IMAPIExMessage) this.m_oMapiMessage).EntryId, 0);
      }
      catch
      {
      }
      Log.TraceExit(0);
    }

    /// <summary>
    /// Returns null when the time property cannot be read, which makes ShouldProcessBasedOnSentTime
    /// treat the message as ready.
    /// </summary>
    private DateTime? SentTimeAsLocalTime
    {
      get
      {
        DateTime? nullable;
        try
        {
          nullable = new DateTime?(((IMAPIExMessage) this.m_oMapiMessage).GetTimeProp(PR_CLIENT_SUBMIT_TIME));
        }
        catch
        {
          nullable = new DateTime?();
        }
        if (!nullable.HasValue)
          return new DateTime?();
        DateTime dateTime = nullable.Value;
        return new DateTime?(dateTime.ToLocalTime());
      }
    }

    public IRecipients Recipients => (IRecipients) new Recipients(this.GetRecipientsAsList());

    /// <summary>
    /// Returns null, not an empty list, when GetRecipients throws or returns null, and that null is
    /// passed as is to the Recipients constructor. The foreach casts each array element to
    /// MAPIExRecipient.
    /// </summary>
    private List<MAPIExRecipient> GetRecipientsAsList()
    {
      List<MAPIExRecipient> recipientsAsList = (List<MAPIExRecipient>) null;
      object message = null;
      try
      {
        message = ((IMAPIExMessage) this.m_oMapiMessage).GetRecipients();
      }
      catch
      {
      }
      if (message != null)
      {
        Array array = message as Array;
        recipientsAsList = new List<MAPIExRecipient>();
        foreach (MAPIExRecipient mapiExRecipient in array)
          recipientsAsList.Add(mapiExRecipient);
      }
      else
        Log.Warn("Could not retrieve recipients for [" + this.Subject + "]");
      return recipientsAsList;
    }

    public string Subject
    {
      get
      {
        // The subject is cached after the first non-null read. A null or failed read leaves the
        // cache empty, so it is retried on the next access.
        if (this.m_sSubject == null)
        {
          try
          {
            this.m_sSubject = ((IMAPIExMessage) this.m_oMapiMessage)?.Subject;
          }
          catch (Exception ex)
          {
            WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
          }
        }
        return this.m_sSubject ?? "";
      }
    }

    public string StoreId => this.m_sStoreId;

    public void Upload(List<string> listSubdomains, out bool bNetWorkError) => MessageUploader.DoMessageUpload(this, listSubdomains, out bNetWorkError);

    /// <summary>
    /// Reopens the message by entry ID from the store of the Scheduler's inbox filer folder. The
    /// copy is kept only if it reports HasReadAllProperties; it then gets that folder as its parent
    /// and replaces the wrapped message. Otherwise the copy is detached and the current wrapped
    /// message is returned.
    /// </summary>
    public MAPIExMessage OpenMessageUsingOnline()
    {
      MAPIExMessage mxMessage = null;
      try
      {
        Scheduler scheduler = Scheduler.Instance;
        MAPIExMessage messageFromOnline;
        if (scheduler == null)
        {
          messageFromOnline = null;
        }
        else
        {
          MAPIExFolder inboxFilerFolder = scheduler.m_MXInboxFilerFolder;
          if (inboxFilerFolder == null)
          {
            messageFromOnline = null;
          }
          else
          {
            MAPIExStore store = ((IMAPIExFolder) inboxFilerFolder).Store;
            messageFromOnline = store == null ? (MAPIExMessage) null : ((IMAPIExStore) store).SafeOpenMessageFromOnline(((IMAPIExMessage) this.MXMessage).EntryId);
          }
        }
        mxMessage = messageFromOnline;
        if (mxMessage != null && ((IMAPIExMessage) mxMessage).HasReadAllProperties)
        {
          Log.Debug("TryGetMessage - Got this Email from online. MsgID = " + ((IMAPIExMessage) mxMessage).MessageId, 0);
          ((IMAPIExMessage) mxMessage).Parent = Scheduler.Instance?.m_MXInboxFilerFolder;
          this.MXMessage = mxMessage;
        }
        else
        {
          if (mxMessage != null)
            ((IMAPIExMessage) mxMessage).Detach();
          mxMessage = this.MXMessage;
          Log.Debug("TryGetMessage - failed to get this Email from online", 0);
        }
      }
      catch (Exception ex)
      {
        // After an exception, the method returns whatever mxMessage held at that point, which may
        // be null.
        WProdCloudLog.PublishException(ExceptionType.Error, ex, "TryGetMessage");
      }
      return mxMessage;
    }

    public virtual bool FileAsPrivate => ((IMAPIExMessage) this.m_oMapiMessage)?.FileAsPrivate ?? false;

    public bool Sent => ((IMAPIExMessage) this.m_oMapiMessage)?.Sent ?? false;

    /// <summary>
    /// Runs at most once and only through Dispose(). SafeMessageDetach swallows any detach errors.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!disposing || this.bDisposed)
        return;
      this.SafeMessageDetach(this.m_oMapiMessage);
      this.bDisposed = true;
    }

    private void SafeMessageDetach(MAPIExMessage oMessage)
    {
      try
      {
        ((IMAPIExMessage) oMessage)?.Detach();
      }
      catch
      {
      }
    }
  }
}
