/*
 * Keeps one online MAPI session in a static property and creates it lazily. GetOnlineMapiExSession
 * builds and logs on a session when none is cached. ClearCachedOnlineMapiSession logs it off and
 * empties the cache, so the next get creates a new one.
 */
using System;
using weldaVo.Utilities;
using Interop.MIVONOR;
using weldaVo.iwObjects;

namespace iwWCS
{
    public class MAPISession
    {
        private static IMAPIExSession CachedOnlineMAPIExSession { get; set; }

        // returns cached session; could return null in the error case
        public static IMAPIExSession GetOnlineMapiExSession()
        {
            if (CachedOnlineMAPIExSession == null)
            {
                // A failed creation leaves this null, so the next call tries again.
                CachedOnlineMAPIExSession = CreateOnlineMapiSession();
            }

            return CachedOnlineMAPIExSession;
        }

        // clears cached session after it is logged off
        public static void ClearCachedOnlineMapiSession()
        {
            CachedOnlineMAPIExSession?.SafeLogoff();
            CachedOnlineMAPIExSession = null;
        }

        // creation helper code
        // could return null in the error case
        protected static IMAPIExSession CreateOnlineMapiSession()
        {
            Log.TraceEnter();

            IMAPIExSession result = null;
            try
            {
                IMAPIExSession mapiExSession = ObjectsCreator.CreateMAPISession();
                if (mapiExSession == null)
                {
                    Log.Warn("CreateMAPISession failed");
                }
                else
                {
                    // The session becomes the result only if Logon returns without throwing.
                    mapiExSession.Logon(null, null, false);
                    result = mapiExSession;                }
            }
            catch (Exception ex)
            {
                // Exceptions from creation or logon are published, not rethrown, so result stays
                // null.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
            }
            if (result == null)
            {
                Log.Error("Could not get online Mapi session");
            }

            Log.TraceExit();

            return result;
        }
    }
}
