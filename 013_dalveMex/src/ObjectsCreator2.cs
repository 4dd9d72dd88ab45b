using System;
using Interop.MIVONOR;

namespace dalveMex
{
    /// <summary>
    /// Factory delegates of the filing core; replacing a field swaps object creation for every
    /// caller in the process.
    /// </summary>
    public static class ObjectsCreator2
    {
        /// <summary>A new MAPI session, not yet logged on.</summary>
        public static Func<IMAPIExSession> CreateMAPISession = () => weldaVo.iwObjects.MAPILoader.New_MAPIExSession();
    }
}
