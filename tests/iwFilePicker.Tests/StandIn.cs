using weldaVo.TestSupport;

namespace iwFilePicker.Tests
{
    /// <summary>
    /// The document-server stand-in (tests/Shared) with the seed (library DB1, user ALICE), and a
    /// server object of the client signed in to it, as the picker's callers hand it over.
    /// </summary>
    public sealed class StandIn : WorkServerStandIn
    {
        public StandIn() : base("PickerTests")
        {
            SignInServer();
        }
    }
}
