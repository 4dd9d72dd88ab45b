using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Release of COM objects handed in by Office events, and checkpoints that pair the start and
    /// end of such a handler per thread; objects that are not COM objects are left alone.
    /// </summary>
    public static class ComUtil
    {
        [ThreadStatic]
        private static Stack<object> _checkpoints;

        public static void ComRelease(this object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }

        public static void PushCheckpoint(object comObject)
        {
            (_checkpoints ?? (_checkpoints = new Stack<object>())).Push(comObject);
        }

        /// <summary>Ends the innermost checkpoint; an unmatched object is logged.</summary>
        public static void PopCheckpoint(object comObject)
        {
            if (_checkpoints == null || _checkpoints.Count == 0 || !ReferenceEquals(_checkpoints.Peek(), comObject))
            {
                Log.Warn(string.Format("COM checkpoint out of order for {0}", comObject?.GetType().Name ?? "null"));
                return;
            }
            _checkpoints.Pop();
        }

        /// <summary>Logs the object's kind and how many checkpoints are open on this thread.</summary>
        public static void Debug(object comObject)
        {
            Log.Debug(string.Format("COM object {0} (COM: {1}), open checkpoints: {2}", comObject?.GetType().Name ?? "null",
                comObject != null && Marshal.IsComObject(comObject), _checkpoints?.Count ?? 0));
        }
    }
}
