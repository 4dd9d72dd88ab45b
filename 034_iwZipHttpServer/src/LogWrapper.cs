/*
 * Forwards each ILogWrapper call to the static weldaVo Log methods, so code that takes an
 * ILogWrapper, such as iwIWLResponseHandler's second constructor, can be given another
 * implementation.
 */
using weldaVo.Utilities;
using IManUtils = weldaVo.Utilities;

namespace iwZipHttpServer
{
    public class LogWrapper : ILogWrapper
    {
        public void TraceEnter()
        {
            IManUtils.Log.TraceEnter();
        }
        public void TraceExit()
        {
            IManUtils.Log.TraceExit();
        }

        public void Debug(string message)
        {
            IManUtils.Log.Debug(message);
        }

        public void Warn(string message)
        {
            IManUtils.Log.Warn(message);
        }
        public void Info(string message)
        {
            IManUtils.Log.Info(message);
        }
    }
}
