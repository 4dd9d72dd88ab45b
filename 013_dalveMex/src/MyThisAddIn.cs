using System;
using Interop.MIVONOR;

namespace dalveMex
{
    /// <summary>
    /// What the mail client's add-in hands the filing core: an empty MAPI message object, which
    /// takes a mail item's message by setting its MAPIOBJECT.
    /// </summary>
    public static class MyThisAddIn
    {
        public static Func<MAPIExMessage> CreateMAPIExMessageFunc = () => weldaVo.iwObjects.MAPILoader.New_MAPIExMessage();

        public static MAPIExMessage CreateMAPIExMessage()
        {
            return CreateMAPIExMessageFunc();
        }
    }
}
