namespace weldaVo.iwCommands
{
    /// <summary>Opens a new e-mail draft with copies of the selected documents attached and their links.</summary>
    public class WSendCopyAndLinkCmd : WSendCommand
    {
        protected override bool AttachCopies => true;

        protected override bool AddLinks => true;
    }
}
