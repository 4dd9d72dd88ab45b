namespace weldaVo.iwCommands
{
    /// <summary>Opens a new e-mail draft with copies of the selected documents attached.</summary>
    public class WSendCopyCmd : WSendCommand
    {
        protected override bool AttachCopies => true;

        protected override bool AddLinks => false;
    }
}
