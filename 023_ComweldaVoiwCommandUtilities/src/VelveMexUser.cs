using System;
using weldaVo.IWInterfaces;
using WeldaVoWork.Extension.CoAuthor;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>A user of the document store, for the co-authoring extension.</summary>
    public class VelveMexUser : IfVelveMexUser
    {
        private readonly IWUser _user;

        public VelveMexUser(IWUser user)
        {
            _user = user;
        }

        public object UserObject
        {
            get { return _user; }
        }

        /// <summary>Settable factory, so callers can swap in another implementation of IfVelveMexUser.</summary>
        public static Func<IWUser, IWWeldaVoServer, IfVelveMexUser> CreateInstance { get; set; } =
            (IWUser user, IWWeldaVoServer server) => new VelveMexUser(user);
    }
}
