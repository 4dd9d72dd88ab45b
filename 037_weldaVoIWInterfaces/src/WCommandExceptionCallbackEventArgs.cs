using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>Tells that a command failed: the error, the UI it ran with and the callback status.</summary>
    public class WCommandExceptionCallbackEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public object UI { get; set; }
        public IWEnumCallbackStatusType CommandCallbackStatus { get; set; }
    }
}
