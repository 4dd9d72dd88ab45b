namespace weldaVo.iwObjects
{
    /// <summary>Writes the home server's configuration file.</summary>
    public class WHomeServerConfigCreate
    {
    }
}
