namespace weldaVo.iwObjects
{
    /// <summary>Starts and stops the background link service process.</summary>
    public static class WBackgroundIwlStarter
    {
    }
}
