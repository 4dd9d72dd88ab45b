using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The base of folders and workspaces: a store object whose profile can be read and applied as a whole.</summary>
    public class WProfiledContainer : WObjectBase
    {
        public IWProfile GetProfile() => Profile;

        /// <summary>Takes over every value of the given profile.</summary>
        public void ApplyProfile(IWProfile profile)
        {
            if (profile is WProfile values)
            {
                Profile.CopyFrom(values);
            }
        }
    }
}
