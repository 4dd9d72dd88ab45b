using System.Windows.Automation.Peers;
using System.Windows.Controls;
using lordeTo.TextBox;

namespace lordeTo.Automation
{
    public class WeldavoTextBoxAutomationPeer : TextBoxAutomationPeer
    {
        /// <summary>
        /// Stays null when the owner is a plain TextBox; the overrides then fall back to the base
        /// behaviour.
        /// </summary>
        private readonly weldaVoTextBox _owner;
        public WeldavoTextBoxAutomationPeer(System.Windows.Controls.TextBox owner) : base(owner)
        {
            if (owner is weldaVoTextBox TextBoxOwner)
            {
                this._owner = TextBoxOwner;
            }
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Edit;
        }

        /// <summary>
        /// For an weldaVoTextBox, the watermark text serves as the accessible name, even when it is
        /// null or empty.
        /// </summary>
        protected override string GetNameCore()
        {
            if (this._owner != null)
            {
                return this._owner.weldaVoWaterMarkText;
            }
            return base.GetNameCore();
        }

        /*
         Class names are used by Microsoft UI Automation tools to recognize specific user interface elements.
         */
        protected override string GetClassNameCore()
        {
            // The custom class name is used only for weldaVoTextBox owners.
            if (this._owner != null)
            {
                return "weldaVoTextBox";
            }
            return base.GetClassNameCore();
        }
    }
}
