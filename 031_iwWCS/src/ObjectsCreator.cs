/*
 * Static factory delegates that create the MAPI session and EFS wrapper and return the server
 * manager; as settable fields they can be reassigned to substitute other creators.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using dalveMex;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Interop.MIVONOR;

namespace iwWCS
{
    [ExcludeFromCodeCoverage]
    public class ObjectsCreator
    {
        public static Func<MAPIExSession> CreateMAPISession = () => (MAPIExSession)MAPILoader.New_MAPIExSession();
        public static Func<IEFSWrapper> CreateEFSWrapper = () => new iwovEFSWrapper();
        public static Func<IWServerMgr> GetServerManager = () => WServerMgr.Instance;
    }
}
