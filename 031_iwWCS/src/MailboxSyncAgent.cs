/*
 * Timer-driven mailbox sync: each tick only queues a MAILBOX_SYNC item on the Scheduler. DoWork
 * runs the sync when Outlook is usable and a server is connected; otherwise it moves the item to
 * the backlog.
 */
using System;
using System.Timers;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using dalveMex;

namespace iwWCS
{
  public class MailboxSyncAgent : BaseServiceAgent
  {
    public override void Start()
    {
      if (!ConfigFileReader.EnableMailboxSync)
        return;
      // MailboxSyncInterval is in seconds, so 300 becomes a 300000 ms timer. No timer starts when
      // mailbox sync is disabled.
      this.StartTimer(ConfigFileReader.MailboxSyncInterval * 1000);
    }

    public override void Stop()
    {
      this.StopTimer();
      Log.Info("MailboxSync Timer disposed");
    }

    /// <summary>
    /// Returns false only when Outlook is usable but no server is connected. When Outlook is
    /// neither logged on nor available, it returns true without syncing.
    /// </summary>
    public override bool DoWork()
    {
      if (Scheduler.Instance.GetOutlookLogonStatus() || FilerMonitor.IsOutlookAvailable)
      {
        if (!FilerMonitor.IsAnyServerConnected())
        {
          Scheduler.Instance.AddItemToFilerBacklog(FILER_TYPE.MAILBOX_SYNC);
          Log.Warn("Could not find any active DMS session to process Mailbox sync");
          return false;
        }
        MailboxSyncAgent.InvokeMailboxSyncFiler();
      }
      return true;
    }

    protected override void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      Scheduler scheduler = Scheduler.Instance;
      if (scheduler != null)
        scheduler.AddItemToFilerQueue(FILER_TYPE.MAILBOX_SYNC);
      else
        Log.Debug("Failed to create Scheduler", 0);
    }

    protected static void InvokeMailboxSyncFiler()
    {
      Log.TraceEnter(0);
      try
      {
        Log.Debug("---------------- Begin Mailbox sync ----------------", 0);
        Scheduler.Instance.RemoveFromBackLog(FILER_TYPE.MAILBOX_SYNC);
        MailboxSync.Instance.Invoke();
        // Skipped when Invoke throws, so the current filer is reset only after a successful run.
        // The run stats are logged and reset either way.
        Scheduler.Instance.SetCurrentFilerInProcess(FILER_TYPE.NO_FILER);
      }
      catch (Exception ex)
      {
        WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
      }
      finally
      {
        Log.Info(StatCollector.GetSingleRunMBSStats());
        StatCollector.ResetMBSRunStats();
        Log.Debug("---------------- Finish Mailbox sync ----------------", 0);
        Log.TraceExit(0);
      }
    }
  }
}
