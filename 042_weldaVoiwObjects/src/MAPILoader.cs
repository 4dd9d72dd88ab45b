using Interop.MIVONOR;

namespace weldaVo.iwObjects
{
    /// <summary>Makes the MAPI wrapper's objects for the mail filing components.</summary>
    public static class MAPILoader
    {
        /// <summary>A new, not yet logged-on MAPI session.</summary>
        public static MAPIExSession New_MAPIExSession() => new MAPIExSession();

        /// <summary>A new, empty message object.</summary>
        public static MAPIExMessage New_MAPIExMessage() => new MAPIExMessage();
    }
}
