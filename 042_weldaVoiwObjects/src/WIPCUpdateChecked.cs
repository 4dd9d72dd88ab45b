namespace weldaVo.iwObjects
{
    /// <summary>The message telling the update service that an update check ended.</summary>
    public class WIPCUpdateChecked : WIPCMessageBase
    {
        public WIPCUpdateCheckedData Data { get; set; }
    }
}
