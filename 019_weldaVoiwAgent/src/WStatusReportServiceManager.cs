using System;
using System.Linq;
using System.Windows.Forms;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Receives what the client's processes report to the agent on the status report pipe: the
    /// begin, end or error of an activity (shown as a request, then a result), questions to ask
    /// the user, and the requests about local copies opened without the add-in (handed to the
    /// sync/check-in service).
    /// </summary>
    public class WStatusReportServiceManager : WServiceManager
    {
        public const string PipeName = "weldaVo Work status report service pipe";

        /// <summary>Raised for each request about a local copy opened by a program without the add-in.</summary>
        public static event Action<WIPCNonIntegratedRequest> NonIntegratedRequestReceived;

        private WIPCServer Server { get; set; }

        public WStatusReportServiceManager()
        {
            Name = "status report service manager";
            Server = new WIPCServer(PipeName);
            Server.ReceivedMessage += Server_ReceivedMessage;
        }

        public override bool Start()
        {
            if (!Running)
            {
                Running = Server.Start();
            }
            return Running;
        }

        public override bool Stop()
        {
            if (Running)
            {
                Running = !Server.Stop();
            }
            return !Running;
        }

        protected void Server_ReceivedMessage(WIPCMessageBase message)
        {
            switch (message)
            {
                case WIPCActivity activity:
                    InvokeDisplayMessage(ToEventArgs(activity));
                    break;
                case WIPCPromptRequest prompt:
                    InvokeDisplayMessage(new WMessageBoxEventArgs
                    {
                        ActivityType = WIPCActivityType.AddinEnable,
                        Message = prompt.MessageText,
                        MessageId = "prompt:" + prompt.MessageText,
                        IWLOnOK = prompt.IWLOnOK,
                        Buttons = (int)(prompt.Buttons == WIPCPromptRequest.EResponse.Ok_Cancel ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK)
                    });
                    break;
                case WIPCNonIntegratedRequest request:
                    NonIntegratedRequestReceived?.Invoke(request);
                    break;
                default:
                    Log.Error($"received un-supported message: {message.TypeFullName}");
                    break;
            }
        }

        /// <summary>A begun activity becomes a request; its end or error becomes a result under the same id.</summary>
        public static WServiceEventArgs ToEventArgs(WIPCActivity activity)
        {
            string id = WServiceEventArgs.IdFromMessage(activity);
            if (activity.State == WIPCActivity.EState.Begin)
            {
                return new WServiceRequestEventArgs { ActivityType = activity.ActivityType, Message = activity.Message, MessageId = id };
            }
            bool failed = activity.State == WIPCActivity.EState.Error;
            string errors = string.Join(" ", (activity.ErrorDetails ?? new WIPCActivityErrorDetail[0]).Select(d => d.ErrorDescription).Where(d => !string.IsNullOrEmpty(d)));
            return new WServiceResultEventArgs
            {
                Timestamp = DateTime.Now,
                ActivityType = activity.ActivityType,
                MessageId = id,
                Message = failed && errors.Length > 0 ? $"{activity.Message} {errors}".Trim() : activity.Message,
                ColorCode = failed ? WServiceResultColorCode.Failure : WServiceResultColorCode.Success,
                Details = activity.ResultDetails
            };
        }

        private bool disposedValue;
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue && disposing)
            {
                Server.Dispose();
                disposedValue = true;
            }
            base.Dispose(disposing);
        }
    }
}
