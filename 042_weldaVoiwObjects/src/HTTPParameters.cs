namespace weldaVo.iwObjects
{
    /// <summary>Extra settings of one HTTP call made without a session token.</summary>
    public class HTTPParameters
    {
    }
}
