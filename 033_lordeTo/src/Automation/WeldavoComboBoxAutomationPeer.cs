/*
 * Exposes a weldaVoComboBox to UI Automation as a ComboBox. Value and ExpandCollapse requests are
 * answered by reading and writing the owner's Text and weldaVoIsDropDownOpen, while selection
 * support comes from the Selector base. The child list puts the editable text box and the
 * drop-down toggle button ahead of the item peers. Clients learn of changes only when the owner
 * calls the internal Raise methods, because the peer subscribes to nothing itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using lordeTo.ComboBox;
namespace lordeTo.Automation
{
    // Create a UIA CustomPeer class that extends the `SelectorAutomationPeer`.
    // Include the implementation for UIA value pattern(IValueProvider) and
    // UIA SelectionList pattern(inherited from selector).
    public class WeldavoComboBoxAutomationPeer : SelectorAutomationPeer, IValueProvider, IExpandCollapseProvider
    {
        /// <summary>
        /// Null when the owner is not an weldaVoComboBox, because the constructor uses an "as"
        /// cast; the members below dereference it without a check.
        /// </summary>
        private readonly weldaVoComboBox weldavoComboBox;

        #region ImplementIValueProvider
        /// <summary>
        /// Reads the owner's Text on every query, so nothing is cached and clients always see the
        /// current text.
        /// </summary>
        string IValueProvider.Value
        {
            get
            {
                return weldavoComboBox.Text;
            }
        }

        bool IValueProvider.IsReadOnly
        {
            get
            {
                // Either condition is enough: a disabled combo box, or an enabled one whose inner
                // editable text box is read-only, both report read-only.
                return !weldavoComboBox.IsEnabled || weldavoComboBox.EditableweldaVoTextBox.IsReadOnly;
            }
        }
        /// <summary>
        /// Set value for the AutomationPeer.
        /// </summary>
        /// <param name="value"></param>
        void IValueProvider.SetValue(string value)
        {
            // Null is checked before the enabled state, so a null value on a disabled combo box
            // throws ArgumentNullException rather than ElementNotEnabledException.
            if (value is null)
            {
                throw new ArgumentNullException("value");
            }

            if (!weldavoComboBox.IsEnabled)
            {
                throw new ElementNotEnabledException();
            }


            // The owner's Text setter does the work; this method raises no UIA event itself.
            weldavoComboBox.Text = value;
        }
        #endregion ImplementIValueProvider

        #region IExpandCollapseProvider

        ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
        {
            get
            {
                // Only two states are ever reported; PartiallyExpanded and LeafNode never come
                // back.
                if (!weldavoComboBox.weldaVoIsDropDownOpen)
                {
                    return ExpandCollapseState.Collapsed;
                }

                return ExpandCollapseState.Expanded;
            }
        }
        #endregion EXpandCollapseProvider

        public WeldavoComboBoxAutomationPeer(Selector owner)
            : base(owner)
        {
            weldavoComboBox = owner as weldaVoComboBox;

        }
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Item peers are ListBoxItemAutomationPeer, a SelectorItemAutomationPeer, so the casts
            // in RaiseSelectionEvents succeed for peers made here.
            return new ListBoxItemAutomationPeer(item, this);
        }
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.ComboBox;
        }

        protected override string GetClassNameCore()
        {
            // UIA tools can match elements by this class name, so changing the string changes how
            // they find the control.
            return "weldaVoComboBox";
        }
        #region ImplementPatterns

        /// <summary>
        /// Returns an object that supports the specified control pattern,
        /// if the control supports the pattern.
        /// </summary>
        /// <param name="patternInterface"></param>
        /// <returns></returns>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // Stays null when Value is asked for on a non-editable combo box, so that pattern is
            // then reported as unsupported.
            object returnValue = null;


            switch (patternInterface)
            {
                case PatternInterface.Value:
                    // The Value pattern is offered only while weldaVoIsEditableText is true;
                    // ExpandCollapse is offered in every state.
                    if (weldavoComboBox.weldaVoIsEditableText)
                    {
                        returnValue = this;
                    }
                    break;
                case PatternInterface.ExpandCollapse:
                    returnValue = this;
                    break;
                default:
                    // Selection and every other pattern are resolved by SelectorAutomationPeer.
                    returnValue = base.GetPattern(patternInterface);
                    break;
                }

            return returnValue;
        }
        #endregion ImplementPatterns

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // The base list holds the item peers and can be null, which is why each branch below
            // creates a list before inserting.
            List<AutomationPeer> peers = base.GetChildrenCore();

            lordeTo.TextBox.weldaVoTextBox editableTextBox = weldavoComboBox.EditableweldaVoTextBox;
            ToggleButton dropDownButton = weldavoComboBox.DropDownToggleButton;
            bool editableTextBoxAdded = false;

            if (editableTextBox != null)
            {
                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(editableTextBox);
                if (peers == null)
                    peers = new List<AutomationPeer>();

                // The text box goes first, at index 0.
                peers.Insert(0, peer);
                editableTextBoxAdded = true;
            }

            if (dropDownButton != null)
            {
                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(dropDownButton);
                if (peers == null)
                    peers = new List<AutomationPeer>();

                // Keeps the order text box, toggle button, then items. Example: base [A, B] with
                // both parts gives [TextBox, Toggle, A, B]; with only the toggle button it gives
                // [Toggle, A, B].
                if (!editableTextBoxAdded)
                    peers.Insert(0, peer);
                else
                    peers.Insert(1, peer);
            }

            // Can still be null when the base returned null and neither inner part exists.
            return peers;
        }

        protected override void SetFocusCore()
        {
            // A non-focusable combo box throws at once without trying to focus.
            if (weldavoComboBox.Focusable)
            {
                // Success of Focus on the combo box itself ends the call.
                if (weldavoComboBox.Focus())
                {
                    return;
                }

                if (weldavoComboBox.weldaVoIsEditableText)
                {
                    lordeTo.TextBox.weldaVoTextBox textBox = weldavoComboBox.EditableweldaVoTextBox;
                    // If focusing the combo box failed but keyboard focus is already inside the
                    // editable text box, the call still counts as a success.
                    if (textBox != null && textBox.IsKeyboardFocusWithin)
                    {
                        return;
                    }
                }

                throw new InvalidOperationException("SetFocusFailed");
            }
            else
            {
                throw new InvalidOperationException("SetFocusFailed");
            }
        }

        #region Propertychanged

        /// <summary>
        /// Raise automation event when the ComboBox Text is changed.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        internal void RaiseValuePropertyChangedEvent(string oldValue, string newValue)
        {
            // String inequality compares by value, so null to "" counts as a change and raises the
            // event, while equal texts raise nothing.
            if (oldValue != newValue)
            {
                RaisePropertyChangedEvent(ValuePatternIdentifiers.ValueProperty, oldValue, newValue);
            }
        }

        void IExpandCollapseProvider.Expand()
        {
            // A disabled peer ignores the request silently, unlike SetValue, which throws.
            if (!IsEnabled())
            {
                return;
            }

            weldavoComboBox.weldaVoIsDropDownOpen = true;
        }

        void IExpandCollapseProvider.Collapse()
        {
            if (!IsEnabled())
            {
                return;
            }

            weldavoComboBox.weldaVoIsDropDownOpen = false;
        }

        internal void RaiseExpandCollapseAutomationEvent(bool oldValue, bool newValue)
        {
            // Maps true to Expanded and false to Collapsed. Unlike the value event, this one is
            // raised even when both arguments are equal.
            RaisePropertyChangedEvent(ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty, oldValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed, newValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
        }
        #endregion Propertychanged

        #region Events
        /// <summary>
        /// Raise events that have occurred as a result of selection changing.
        /// </summary>
        /// <param name="e"></param>
        internal void RaiseSelectionEvents(SelectionChangedEventArgs e)
        {
            // An empty item list gets a single invalidated event and none of the per-item events.
            if (weldavoComboBox.Items.Count == 0)
            {
                RaiseAutomationEvent(AutomationEvents.SelectionPatternOnInvalidated);
                return;
            }
            Selector owner = (Selector)Owner;
            // Optimize for simple single selection case
            int selectedCount = owner.Items.Count;
            int addedCount = e.AddedItems.Count;
            int removedCount = e.RemovedItems.Count;
            // Taken only when the owner holds exactly one item and exactly one was added;
            // SelectedItem is announced as selected and removed items get no event. Example: 1
            // item, 1 added, 0 removed gives one ElementSelected.
            if (selectedCount == 1 && addedCount == 1)
            {
                SelectorItemAutomationPeer peer = (FindOrCreateItemAutomationPeer(owner.SelectedItem) as SelectorItemAutomationPeer);
                if (peer != null)
                {
                    peer.RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementSelected);
                }
                return;
            }

            // Above 20 changes in total, one invalidated event replaces the per-item events.
            // Example: 15 added plus 6 removed is 21 and invalidates; 10 plus 10 is 20 and takes
            // the loops.
            if (addedCount + removedCount > 20)
            {
                RaiseAutomationEvent(AutomationEvents.SelectionPatternOnInvalidated);
                return;
            }

            // Raise for added items
            for (int i = 0; i < addedCount; i++)
            {
                // Items whose peer is null or not a SelectorItemAutomationPeer are skipped without
                // an event.
                SelectorItemAutomationPeer peer = (FindOrCreateItemAutomationPeer(e.AddedItems[i]) as SelectorItemAutomationPeer);
                if (peer != null)
                {
                    peer.RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementAddedToSelection);
                }
            }

            // Raise for removed items
            for (int i = 0; i < removedCount; i++)
            {
                // Removal events are raised after all addition events.
                SelectorItemAutomationPeer peer = (FindOrCreateItemAutomationPeer(e.RemovedItems[i]) as SelectorItemAutomationPeer);
                if (peer != null)
                {
                    peer.RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementRemovedFromSelection);
                }
            }
        }
        #endregion Events
    }
}
