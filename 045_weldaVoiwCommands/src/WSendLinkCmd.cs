namespace weldaVo.iwCommands
{
    /// <summary>Opens a new e-mail draft with the links of the selected documents.</summary>
    public class WSendLinkCmd : WSendCommand
    {
        protected override bool AttachCopies => false;

        protected override bool AddLinks => true;
    }
}
