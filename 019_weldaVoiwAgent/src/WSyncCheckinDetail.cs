/*
 * Payload types for sync check-in notifications: WSyncCheckinEventArgs carries an activity type
 * and one detail group per notification kind, and each group pairs an optional message with an
 * array of item records. The overdue item records extend WSyncCheckinCheckoutOverdueDetail and add
 * IWL strings, while the close-reminder record extends WSyncCheckinDetail with a duration.
 */
namespace weldaVo.iwAgent
{
	/// <summary>
	/// Carries separate IWLs for the open and unlock actions, both in the same format.
	/// </summary>
	public class WSyncCheckinUnlockOverdueDetail : WSyncCheckinCheckoutOverdueDetail
	{
		public string OpenIWL { get; set; } //in IWL format, i.e. "des://account:database:666666.1" or "LIB:0000100666666.1"

		public string UnlockIWL { get; set; } //in IWL format, i.e. "des://account:database:666666.1" or "LIB:0000100666666.1"
	}

	public class WSyncCheckinOpenOverdueDetail : WSyncCheckinCheckoutOverdueDetail
	{
		public string OpenIWL { get; set; } //in IWL format, i.e. "des://account:database:666666.1" or "LIB:0000100666666.1"
	}

	public class WSyncCheckinDocCloseReminderDetail: WSyncCheckinDetail
    {
		public double CheckedoutDuration { get; set; }
		public string OpenIWL { get; set; } //in IWL format, i.e. "des://account:database:666666.1" or "LIB:0000100666666.1"
	}

	public class WSyncCheckinDetails
	{
		public string Message { get; set; } //optional message to display
	}

	public class WSyncCheckinUploadDetails : WSyncCheckinDetails
	{
		public WSyncCheckinUploadDetail[] Items { get; set; }
	}

	public class WSyncCheckinUnlockOverdueDetails : WSyncCheckinDetails
	{
		public WSyncCheckinUnlockOverdueDetail[] Items { get; set; }
	}

	public class WSyncCheckinOpenOverdueDetails : WSyncCheckinDetails
	{
		public WSyncCheckinOpenOverdueDetail[] Items { get; set; }
	}

	public class WSyncCheckinDocCloseReminderDetails : WSyncCheckinDetails
	{
		public WSyncCheckinDocCloseReminderDetail[] Items { get; set; }
	}


	/// <summary>
	/// Nothing here links the detail properties to ActivityType, so each one can be null
	/// independently of the others.
	/// </summary>
	public class WSyncCheckinEventArgs : WServiceEventArgs
	{
		public weldaVo.iwObjects.WIPCActivityType ActivityType { get; set; }
		public WSyncCheckinUploadDetails UploadDetails { get; set; }
		public WSyncCheckinUnlockOverdueDetails UnlockOverdueDetails { get; set; }
		public WSyncCheckinOpenOverdueDetails OpenOverdueDetails { get; set; }
		public WSyncCheckinDocCloseReminderDetails DocCloseReminderDetails { get; set; }
}
}
