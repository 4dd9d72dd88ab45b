namespace weldaVo.iwObjects
{
    /// <summary>The outcome of an update check.</summary>
    public class WIPCUpdateCheckedData
    {
        public bool Result { get; set; }
    }
}
