using System;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// Lets test automation drive and inspect the content of a task pane.
    /// </summary>
    public interface IWTaskPaneInspector
    {
        /// <summary>Window of the pane's content.</summary>
        IntPtr WindowHandle { get; }

        /// <summary>Starts the action described in JSON; true when it was started.</summary>
        bool RunAction(string jsonActionRequest);

        bool IsActionRunning(string jsonActionRequest);

        bool IsBusy(string jsonQueryRequest);
    }
}
