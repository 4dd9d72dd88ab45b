namespace weldaVo.iwObjects
{
    /// <summary>Process-wide factories and feature checkpoints of the client.</summary>
    public static partial class WGlobals
    {
    }
}
