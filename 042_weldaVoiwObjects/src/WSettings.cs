namespace weldaVo.iwObjects
{
    /// <summary>The agent's settings (update check interval, …) and their changes.</summary>
    public static class WSettings
    {
    }
}
