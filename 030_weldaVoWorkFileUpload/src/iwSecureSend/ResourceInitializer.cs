using System.Threading;

namespace iwSecureSend
{
    /// <summary>
    /// Sets the language of the secure-send panel's strings to the caller's UI language.
    /// </summary>
    public static class ResourceInitializer
    {
        public static void InitializeLocale()
        {
            SecureSendRes.Culture = Thread.CurrentThread.CurrentUICulture;
        }
    }
}
