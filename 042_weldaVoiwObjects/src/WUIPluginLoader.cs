namespace weldaVo.iwObjects
{
    /// <summary>Loads a plug-in that replaces one of the client's forms.</summary>
    public static class WUIPluginLoader
    {
    }
}
