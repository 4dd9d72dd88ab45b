// Stand-in for Com.weldaVo.iwSingleton.LOGINTYPE of the sign-in library: the kinds of sign-in.
namespace Com.weldaVo.iwSingleton
{
    /// <summary>How a user signs in; the stand-in signs in with a user name and password (Virtual).</summary>
    public enum LOGINTYPE
    {
        Undefined,
        Auto,
        Kerberos,
        Network,
        Saml,
        Virtual,
        OAuth2
    }
}
