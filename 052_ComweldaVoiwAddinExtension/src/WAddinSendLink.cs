using weldaVo.iwCommands;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Send a link to the active file's document: a new e-mail draft with the document's link
    /// (weldaVo.iwCommands' send-link command), which the mail program opens.
    /// </summary>
    public class WAddinSendLink : WAddinFileCommand
    {
        /// <summary>Makes the command that writes the draft.</summary>
        protected virtual IWCommand CreateSendCommand() => new WSendLinkCmd();

        protected override int ExecuteCommand()
        {
            var selected = new WObjects();
            selected.AddItem(ActiveDocument);
            var context = new WContextItems();
            context.Add("weldaVo.SelectedWObjects", selected);
            IWCommand send = CreateSendCommand();
            send.Options = Options;
            send.Initialize(context);
            return send.Execute() == 0 ? 0 : throw new System.InvalidOperationException($"sending the link of {ActiveDocument.ID} failed");
        }
    }
}
