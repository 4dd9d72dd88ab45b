/*
 * Extension helpers over the MAPI message, folder, store and session wrappers and the
 * document-server objects. Most Safe* methods wrap one call in a try/catch, log the exception and
 * return null, false or an empty string, so callers check results instead of catching.
 * SafeGetMapiFolder and SafeGetDefaultFolder chain SafeGetStore, SafeGetDefaultStore and the
 * *FromStore helpers to fall back from a named store to the session's default store. The session
 * SafeOpenMessage falls back between stores in the same way for messages. The rest are small
 * predicates and formatters over filing tasks, folders, server configuration and dates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using dalveMex;
using iManEMMCommonObjects;
using seldeRel;
using Interop.TORDETORLib;
using Interop.MIVONOR;
using Newtonsoft.Json;

namespace iwWCS
{
  public static class ExtensionMethods
  {
    /// <summary>
    /// The class is changed only when it is non-empty, EMMUtilities reports it as supported, and
    /// the message is not S/MIME content. Otherwise the existing class is silently kept.
    /// </summary>
    public static void SetMessageClass(this IMAPIExMessage oMessage, string sMessageClass)
    {
      if (!string.IsNullOrEmpty(sMessageClass) && EMMUtilities.IsMessageClassSupported(sMessageClass) && !oMessage.IsContentTypeSMIME())
        oMessage.MessageClass = sMessageClass;
    }

    public static bool IsConnectedAndReachable(this IWWeldaVoServer server) => server.Connected && server.IsReachable;

    /// <summary>
    /// Returns true only for store type values 3 and 4. A failing StoreType read is logged and
    /// treated as not an Exchange store.
    /// </summary>
    public static bool IsExchangeStore(this MAPIExStore store)
    {
      try
      {
        MXStoreTypes storeType = ((IMAPIExStore) store).StoreType;
        if (storeType == (MXStoreTypes) 4 || storeType == (MXStoreTypes) 3)
          return true;
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, "Requesting MAPIExStore type threw exception: " + ex.Message);
      }
      return false;
    }

    /// <summary>
    /// Stops at the first task that is neither expired nor done, so an empty task list yields true.
    /// </summary>
    public static bool AllTasksCompletedOrExpired(this IFilingTasks filingTasks)
    {
      foreach (IFilingTask task in filingTasks.GetTasks())
      {
        if (!task.IsExpired() && !task.IsDone())
          return false;
      }
      return true;
    }

    /// <summary>
    /// A linear scan keeps the first task with the strictly greatest RequestTime, so a tie keeps
    /// the earlier entry. An empty list returns null.
    /// </summary>
    public static IFilingTask GetLatestTaskByRequestTime(this IFilingTasks filingTasks)
    {
      IFilingTask taskByRequestTime = null;
      List<IFilingTask> tasks = filingTasks.GetTasks();
      if (tasks.Count > 0)
        taskByRequestTime = tasks[0];
      for (int index = 1; index < tasks.Count; ++index)
      {
        IFilingTask filingTask = tasks[index];
        if (filingTask.RequestTime > taskByRequestTime.RequestTime)
          taskByRequestTime = filingTask;
      }
      return taskByRequestTime;
    }

    /// <summary>
    /// Reads the "im.email.domain" system option and falls back to "Email Domain" when that is null
    /// or empty. A null server or missing configuration yields null.
    /// </summary>
    public static string SubDomain(this IWWeldaVoServer server)
    {
      IWOptionKeys sysConfigurations = server?.SysConfigurations;
      string subDomain = sysConfigurations != null ? sysConfigurations.ValueByName("im.email.domain")?.ToString() : null;
      if (string.IsNullOrEmpty(subDomain))
        subDomain = sysConfigurations != null ? sysConfigurations.ValueByName("Email Domain")?.ToString() : null;
      return subDomain;
    }

    /// <summary>
    /// All three conditions are required: a filing document ID, a filing folder, and at least one
    /// of FilingLocations or FilingLocation.
    /// </summary>
    public static bool HasFilingInfo(this MAPIExMessage oMessage)
    {
      return !string.IsNullOrEmpty(((IMAPIExMessage) oMessage).FilingDocumentID) && !string.IsNullOrEmpty(((IMAPIExMessage) oMessage).FilingFolder) && (!string.IsNullOrEmpty(((IMAPIExMessage) oMessage).FilingLocations) || !string.IsNullOrEmpty(((IMAPIExMessage) oMessage).FilingLocation));
    }

    public static string GetFolderPath(this IWFolder folder) => folder.DisplayPath;

    /// <summary>
    /// Membership is decided by ID, compared case-insensitively, not by reference. A null list or a
    /// null folder gives false.
    /// </summary>
    public static bool ContainsFolder(this List<IWFolder> listFolders, IWFolder folder)
    {
      if (listFolders != null && folder != null)
      {
        foreach (IWFolder listFolder in listFolders)
        {
          if (string.Compare(((IWObject) listFolder).ID, ((IWObject) folder).ID, true) == 0)
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns null, after logging, when the fetch throws.
    /// </summary>
    public static object SafeGetItemsForRetryFiling(this IMAPIExFolder oFolder, int nItemsToFetch)
    {
      object itemsForRetryFiling = null;
      try
      {
        itemsForRetryFiling = oFolder.GetItemsForRetryFiling(nItemsToFetch);
      }
      catch (Exception ex)
      {
        weldaVo.Utilities.Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
      }
      return itemsForRetryFiling;
    }

    public static MAPIExMessage SafeOpenMessageFromOnline(this IMAPIExStore oStore, string sEntryId)
    {
      MAPIExMessage messageFromOnline = null;
      try
      {
        messageFromOnline = oStore?.OpenMessageFromOnline(sEntryId);
      }
      catch (Exception ex)
      {
        weldaVo.Utilities.Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
      }
      return messageFromOnline;
    }

    public static void SafeLogoff(this IMAPIExSession session)
    {
      try
      {
        if (session == null)
          return;
        session.Logoff();
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
      }
    }

    /// <summary>
    /// Opens the folder by entry ID in the filing folder's own store first, and retries the same
    /// folder entry ID in the session's default store when needed. A null session, a null filing
    /// folder or an empty folder entry ID returns null without opening anything.
    /// </summary>
    public static IMAPIExFolder SafeGetMapiFolder(
      this IMAPIExSession oSession,
      IWFilingFolder oFilingFolder,
      bool bPrimaryMailBox)
    {
      IMAPIExFolder mapiFolder = null;
      try
      {
        if (oSession != null && oFilingFolder != null && !string.IsNullOrEmpty(oFilingFolder.folder_entryid))
        {
          IMAPIExStore store = oSession.SafeGetStore(oFilingFolder.store_entryid);
          if (store != null)
            mapiFolder = store.SafeGetMapiFolderFromStore(oFilingFolder.folder_entryid);
          // A store that failed to open always falls back to the default store. A folder missing
          // from an opened store falls back only when bPrimaryMailBox is set.
          if (store == null || mapiFolder == null & bPrimaryMailBox)
          {
            IMAPIExStore defaultStore = oSession.SafeGetDefaultStore();
            if (defaultStore != null)
              mapiFolder = defaultStore.SafeGetMapiFolderFromStore(oFilingFolder.folder_entryid);
          }
        }
        // The mailbox type is set on whichever folder was found, whether from the named store or
        // the fallback.
        mapiFolder?.ParentMailboxType(bPrimaryMailBox);
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
      }
      return mapiFolder;
    }

    /// <summary>
    /// Returns the Inbox of the store with the given ID. When that store cannot be opened, the
    /// default store's Inbox is used instead, but only if CompareEntryIDs returns a nonzero value
    /// for the two IDs.
    /// </summary>
    public static IMAPIExFolder SafeGetDefaultFolder(
      this IMAPIExSession oSession,
      string sStoreID,
      bool bFromPrimaryStore)
    {
      IMAPIExFolder defaultFolder = null;
      try
      {
        if (oSession != null && !string.IsNullOrEmpty(sStoreID))
        {
          IMAPIExStore store = oSession.SafeGetStore(sStoreID);
          if (store != null)
          {
            Log.Debug("SafeGetDefaultFolder - " + store.DisplayName, 0);
            defaultFolder = store.SafeGetDefaultFolderFromStore();
          }
          else
          {
            IMAPIExStore defaultStore = oSession.SafeGetDefaultStore();
            if (defaultStore != null)
            {
              uint num = 0;
              try
              {
                num = defaultStore.CompareEntryIDs(sStoreID, defaultStore.EntryId);
              }
              catch (Exception)
              {
              }
              // A comparison that throws leaves num at zero, so in that case no folder comes from
              // the default store.
              if (num >= 1U)
                defaultFolder = defaultStore.SafeGetDefaultFolderFromStore();
            }
          }
        }
        defaultFolder?.ParentMailboxType(bFromPrimaryStore);
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
      }
      return defaultFolder;
    }

    /// <summary>
    /// The Inbox (default folder kind 4) is requested; null is logged as a warning rather than thrown.
    /// </summary>
    public static IMAPIExFolder SafeGetDefaultFolderFromStore(this IMAPIExStore oStore)
    {
      IMAPIExFolder defaultFolderFromStore = null;
      try
      {
        defaultFolderFromStore = oStore?.GetDefaultFolder(MAPIExDefaultFolders.Inbox);
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
      }
      if (defaultFolderFromStore == null)
        Log.Warn("Unable to get default MAPIFolder  from store " + oStore?.EntryId);
      return defaultFolderFromStore;
    }

    /// <summary>
    /// A throwing read and a null DefaultStore both come back as null. Either way a warning is
    /// logged.
    /// </summary>
    public static IMAPIExStore SafeGetDefaultStore(this IMAPIExSession oSession)
    {
      IMAPIExStore defaultStore = null;
      try
      {
        defaultStore = oSession.DefaultStore;
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
      }
      if (defaultStore == null)
        Log.Warn("DefaultStore is null");
      return defaultStore;
    }

    /// <summary>
    /// A null store yields null through the null-conditional call, and the warning is still logged
    /// with an empty store ID.
    /// </summary>
    public static IMAPIExFolder SafeGetMapiFolderFromStore(
      this IMAPIExStore oStore,
      string sMapiFolderEntryId)
    {
      IMAPIExFolder mapiFolderFromStore = null;
      try
      {
        mapiFolderFromStore = oStore?.OpenFolder(sMapiFolderEntryId);
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
      }
      if (mapiFolderFromStore == null)
        Log.Warn("Unable to get MAPIFolder Folder EntryID:: " + sMapiFolderEntryId + " from store " + oStore?.EntryId);
      return mapiFolderFromStore;
    }

    /// <summary>
    /// Unlike the folder helpers, a null store is returned here without a warning; only exceptions
    /// are logged.
    /// </summary>
    public static IMAPIExStore SafeGetStore(this IMAPIExSession oSession, string sMapiStoreEntryId)
    {
      IMAPIExStore store = null;
      try
      {
        store = oSession?.OpenStore(sMapiStoreEntryId);
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
      }
      return store;
    }

    public static IMAPIExMessage SafeOpenMessage(this IMAPIExStore oStore, string sMessageEntryId)
    {
      IMAPIExMessage iMapiExMessage = null;
      try
      {
        iMapiExMessage = oStore?.OpenMessage(sMessageEntryId);
      }
      catch (Exception ex)
      {
        Log.Error("Could not open message. " + ex.Message);
      }
      return iMapiExMessage;
    }

    /// <summary>
    /// Tries the default store first. The store named by sStoreEntryId is opened only when that
    /// lookup gives null and the ID differs, by plain string comparison, from the default store's
    /// EntryId.
    /// </summary>
    public static IMAPIExMessage SafeOpenMessage(
      this IMAPIExSession oSession,
      string sMessageEntryId,
      string sStoreEntryId)
    {
      IMAPIExMessage iMapiExMessage = null;
      try
      {
        if (oSession != null && !string.IsNullOrEmpty(sMessageEntryId))
        {
          IMAPIExStore defaultStore = oSession.SafeGetDefaultStore();
          if (defaultStore != null)
          {
            iMapiExMessage = defaultStore.SafeOpenMessage(sMessageEntryId);
            if (iMapiExMessage == null && !string.IsNullOrEmpty(sStoreEntryId) && sStoreEntryId != defaultStore.EntryId)
            {
              IMAPIExStore store = oSession.SafeGetStore(sStoreEntryId);
              if (store != null)
                iMapiExMessage = store.SafeOpenMessage(sMessageEntryId);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("Could not open message. " + ex.ToString());
      }
      return iMapiExMessage;
    }

    public static void SafeDetach(this IMAPIExMessage msg)
    {
      try
      {
        if (msg == null)
          return;
        msg.Detach();
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
      }
    }

    public static void SafeDetach(this IMAPIExFolder oMapiFolder)
    {
      try
      {
        if (oMapiFolder == null)
          return;
        oMapiFolder.Detach();
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
      }
    }

    /// <summary>
    /// Deletes permanently only when the DeletePermanently setting equals 1. Any exception is
    /// swallowed and reported as false.
    /// </summary>
    public static bool SafeDelete(this MAPIExMessage mxMessage)
    {
      bool deleted = false;
      try
      {
        ((IMAPIExMessage) mxMessage).Delete(ConfigFileReader.DeletePermanently == 1);
        deleted = true;
      }
      catch (Exception)
      {
      }
      return deleted;
    }

    /// <summary>
    /// Prefixes the path with two backslashes when it lacks them, so "Mailbox\Inbox" becomes
    /// "\\Mailbox\Inbox". A null folder, a null path or an exception yields "" and an error log.
    /// </summary>
    public static string SafeGetFullFolderPath(this IMAPIExFolder oMapiFolder)
    {
      string fullFolderPath = "";
      try
      {
        string folderPath = oMapiFolder?.FullFolderPath;
        if (folderPath == null)
          folderPath = "";
        fullFolderPath = folderPath;
        if (!string.IsNullOrEmpty(fullFolderPath) && !fullFolderPath.StartsWith("\\\\"))
          fullFolderPath = "\\\\" + fullFolderPath;
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
      }
      if (string.IsNullOrEmpty(fullFolderPath))
        Log.Error("Unable to get Mapi folder FullFolderPath");
      return fullFolderPath;
    }

    /// <summary>
    /// Builds "Database!folder_id", so "DB1" and "42" give "DB1!42". If either part is null or
    /// empty, the result is "".
    /// </summary>
    public static string ToFolderMoniker(this IWFilingFolder oFilingFolder) => string.IsNullOrEmpty(oFilingFolder?.Database) || string.IsNullOrEmpty(oFilingFolder?.folder_id) ? "" : oFilingFolder.Database + "!" + oFilingFolder.folder_id;

    /// <summary>
    /// A null folder throws inside the try, which is logged and gives "". A null Name also comes
    /// back as "".
    /// </summary>
    public static string SafeGetName(this IMAPIExFolder oMapiFolder)
    {
      string name = "";
      try
      {
        name = oMapiFolder.Name;
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
      }
      return name ?? "";
    }

    public static string SafeGetSubject(this MAPIExMessage oMessage)
    {
      string subject = "";
      try
      {
        subject = ((IMAPIExMessage) oMessage)?.Subject;
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
      }
      return subject ?? "";
    }

    /// <summary>
    /// SafeDetach already swallows errors for each message. The outer catch covers reading the
    /// collection's Count and enumerating it.
    /// </summary>
    public static void DetachMessages(this IMAPICollection<IMAPIExMessage> coll)
    {
      try
      {
        if (coll == null || coll.Count <= 0)
          return;
        foreach (IMAPIExMessage message in (IEnumerable<IMAPIExMessage>) coll)
        {
          if (message == null)
            continue;
          message.SafeDetach();
        }
      }
      catch (Exception ex)
      {
        Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
      }
    }

    /// <summary>
    /// Only read_write and full_access count as sufficient.
    /// </summary>
    public static bool HasSufficientRights(this IWFolder oWorkFolder) => oWorkFolder.EffectiveRights == WSAccessRights.read_write || oWorkFolder.EffectiveRights == WSAccessRights.full_access;

    /// <summary>
    /// Reads the named property with a fixed property set and data type. Any failure is swallowed
    /// and null is returned.
    /// </summary>
    public static object SafeGetCustomProp(
      this IMAPIExMessage MXMessage,
      string sPropName)
    {
      object mvData = null;
      try
      {
        MXMessage.GetCustomProp(sPropName, (PropertySetId) 3, (MAPIExDataType) 12, ref mvData);
      }
      catch
      {
      }
      return mvData;
    }

    /// <summary>
    /// The "u" format gives "yyyy-MM-dd HH:mm:ssZ" in UTC, and replacing the space gives the ISO
    /// 8601 form "yyyy-MM-ddTHH:mm:ssZ".
    /// </summary>
    public static string ToUniversalIso8601(this DateTime dateTime) => dateTime.ToUniversalTime().ToString("u").Replace(" ", "T");
  }
}
