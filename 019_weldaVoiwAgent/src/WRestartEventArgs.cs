/*
 * Event arguments for a restart notification, carrying only its IPC activity type.
 */
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
	public class WRestartEventArgs : WServiceEventArgs
	{
        public weldaVo.iwObjects.WIPCActivityType ActivityType { get; set; }
    }
}
