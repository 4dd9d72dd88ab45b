using System;
using System.Windows.Forms;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Copy the link of the active file's document to the clipboard: its name and id, then the link.</summary>
    public class WAddinCopyLink : WAddinFileCommand
    {
        /// <summary>Puts text on the clipboard; settable where the clipboard is another's.</summary>
        public static Action<string> SetClipboardText { get; set; } = Clipboard.SetText;

        /// <summary>The link the command copies.</summary>
        protected virtual string Link(IWDocument document) => document.IWL;

        protected override int ExecuteCommand()
        {
            IWDocument document = ActiveDocument;
            SetClipboardText($"{document.Description} ({document.ID}){Environment.NewLine}{Link(document)}");
            return 0;
        }
    }
}
