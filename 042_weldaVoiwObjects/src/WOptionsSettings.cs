namespace weldaVo.iwObjects
{
    /// <summary>The client's settings read from the options files (Office, file picker, …).</summary>
    public static partial class WOptionsSettings
    {
    }
}
