namespace weldaVo.iwObjects
{
    /// <summary>One error detail of a reported activity.</summary>
    public class WIPCActivityErrorDetail
    {
        public string ErrorDescription { get; set; }
    }
}
