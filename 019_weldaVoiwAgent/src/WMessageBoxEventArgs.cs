using System.Windows.Forms;

namespace weldaVo.iwAgent
{
	/// <summary>
	/// Note that the behaviour is different between MESSAGE_TYPE_TOAST_MESSAGE and MESSAGE_TYPE_OK_CANCEL message box in Desktop client,
    /// with MESSAGE_TYPE_TOAST_MESSAGE, after display message box for about 15 sec, it will auto dismiss.
    /// When you do need button(ok,cancel) on Desktop Client, Please use message type MESSAGE_TYPE_OK_CANCEL.
    /// MESSAGE_TYPE_TOAST_MESSAGE should be considered 'notification only' type for desktop.
	/// </summary>
	public class WMessageBoxEventArgs : WServiceEventArgs
	{
		/// <summary>
		/// Tells the client which message box flow raised this event.
		/// </summary>
		public weldaVo.iwObjects.WIPCActivityType ActivityType { get; set; }
		public string Message { get; set; }
		/// <summary>
		/// A null value means OK only closes the box.
		/// </summary>
		public string IWLOnOK { get; set; } //if this is not null, the IWL will be opened when OK is pressed

		/// <summary>
		/// Held as an int, so nothing here checks that the value is a valid MessageBoxButtons
		/// member.
		/// </summary>
		public int Buttons { get; set; } // buttons are defined in each of the client message processors
		// should be either MessageBoxButtons.OK or MessageBoxButtons.OKCancel
	}
}
