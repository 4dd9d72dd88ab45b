namespace weldaVo.iwCommands
{
    /// <summary>Opens a reply to a filed e-mail for its sender and all its recipients.</summary>
    public class WReplyAllCmd : WReplyCmd
    {
        protected override bool ToAll => true;
    }
}
