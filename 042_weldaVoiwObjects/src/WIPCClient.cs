namespace weldaVo.iwObjects
{
    /// <summary>Sends messages of type T to a service's pipe.</summary>
    public static class WIPCClient<T>
    {
    }
}
