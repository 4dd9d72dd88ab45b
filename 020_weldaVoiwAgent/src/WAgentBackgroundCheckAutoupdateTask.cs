using System;

using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwAgent
{
	/// <summary>
	/// create task to check auto update
	/// </summary>
	public class WAgentBackgroundCheckAutoupdateTask : IWAgentBackgroundRecurringTask
	{
		/// <summary>
		/// update check interval in seconds
		/// </summary>
		public const int DEFAULT_INTERVAL_SECONDS = 900;

		/// <summary>
		/// task name
		/// </summary>
		public string Name { get; private set; } = "check autoupdate";

		/// <summary>
		/// recurrence interval in seconds
		/// </summary>
		public int RecurrenceInSeconds { get; set; }

		/// <summary>
		/// to continue or not
		/// </summary>
		public bool ShouldContinue => true;

		/// <summary>
		/// create an instance of IWAgentBackgroundRecurringTask of auto update check type
		/// </summary>
		public static IWAgentBackgroundRecurringTask CreateCheckAutoupdateTask()
		{
			return new WAgentBackgroundCheckAutoupdateTask();
		}

		/// <summary>
		/// constructor
		/// </summary>
		public WAgentBackgroundCheckAutoupdateTask()
		{
			// The interval comes from settings and is kept current by OnSettingsChanged.
			RecurrenceInSeconds = WSettings.AutoUpdateCheckInterval;
			WSettings.OnSettingsChanged += OnSettingsChanged;
		}

		~WAgentBackgroundCheckAutoupdateTask()
		{
			WSettings.OnSettingsChanged -= OnSettingsChanged;
		}

		private void OnSettingsChanged(object sender, EventArgs e)
		{
			try
			{
				RecurrenceInSeconds = WSettings.AutoUpdateCheckInterval;
			}
			catch
			{ }
		}

		/// <summary>
		/// execute the update check task
		/// </summary>
		public void Execute()
		{
			if (CanRunTask())
			{
				// The update check runs in a separate command. This task only triggers it on each
				// recurrence.
				var cmd = IWLink.Dummy.AppendCommand("WUpdaterRxCmd").AppendParam("message:check_update_interval");
				cmd.Start();
			}
		}

		private readonly object _lock = new object();

		private bool CanRunTask()
		{
			lock (_lock)
			{
				return !HideAutoUpdateOptionEnabled();
			}
		}

		/// <summary>
		/// Returns true only when the "workagent" server option has HideAgentAutoUpdateMenu set to
		/// Y, true (any case) or 1. Missing options, missing keys or any other value leave update
		/// checks enabled.
		/// </summary>
		private bool HideAutoUpdateOptionEnabled()
		{
			bool ret = false;

			IWOptions options = WServerMgr.Instance.Options;

			if (options != null && options.Count > 0)
			{
				IWOption wAgentOptions = options.ItemByName("workagent");

				if (wAgentOptions != null)
				{
					IWOptionKeys optionKeys = wAgentOptions.OptionNameValueCollection;

					if (optionKeys != null && optionKeys.Count > 0)
					{
						IWContextItem item = optionKeys.ItemByName("HideAgentAutoUpdateMenu");

						if (item != null)
						{
							string val = item.Object as string;

							// Non-string values are compared by their text. For example, a boolean
							// true becomes "True", which matches "true" ignoring case.
							if (val == null)
							{
								val = item.Object.ToString();
							}

							ret = !string.IsNullOrEmpty(val) &&
							      (string.Compare(val, "Y", StringComparison.OrdinalIgnoreCase) == 0 ||
							       string.Compare(val, "true", StringComparison.OrdinalIgnoreCase) == 0 ||
							       string.Compare(val, "1", StringComparison.Ordinal) == 0);
						}
					}

					Log.Debug($"HideAutoUpdateOptionEnabled: {ret}");
				}
			}

			return ret;
		}
	}
}
