/*
 * Exposes a weldaVoDropDownButton to UI Automation as a SplitButton. Its value is the button
 * content as text and is always read-only, and ExpandCollapse maps onto weldaVoIsDropDownOpen.
 * Selection support comes from the Selector base. The child list puts the main button and the
 * toggle button before the item peers. Clients see value, drop-down and selection changes only
 * when the owner calls the internal Raise methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using lordeTo.Buttons;

namespace lordeTo.Automation
{
    // Create a UIA CustomPeer class that extends the `SelectorAutomationPeer`.
    // Include the implementation for UIA value pattern(IValueProvider) and
    // UIA SelectionList pattern(inherited from selector).
    public class WeldavoDropDownButtonAutomationPeer : SelectorAutomationPeer, IValueProvider, IExpandCollapseProvider
    {
        /// <summary>
        /// Null when the owner is not an weldaVoDropDownButton, because of the "as" cast in the
        /// constructor.
        /// </summary>
        private readonly weldaVoDropDownButton weldavoDropDownButton;

        #region ImplementIValueProvider
        string IValueProvider.Value
        {
            get
            {
                // Uses the content's ToString, so non-string content reports whatever text its
                // type's ToString produces.
                return weldavoDropDownButton.weldaVoButtonContent.ToString(); 
            }
        }

        bool IValueProvider.IsReadOnly
        {
            get
            {
                // Reported read-only in every state, whatever the button's enabled state or
                // content.
                return true;
            }
        }
        /// <summary>
        /// Set value for the AutomationPeer.
        /// </summary>
        /// <param name="value"></param>
        void IValueProvider.SetValue(string value)
        {
            // Null throws ArgumentNullException; any other value returns without changing the
            // button, in line with IsReadOnly always being true.
            if (value is null)
            {
                throw new ArgumentNullException("value");
            }
        }
        #endregion ImplementIValueProvider

        #region IExpandCollapseProvider

        ExpandCollapseState IExpandCollapseProvider.ExpandCollapseState
        {
            get
            {
                // Only Collapsed or Expanded is ever reported, taken straight from
                // weldaVoIsDropDownOpen.
                if (!weldavoDropDownButton.weldaVoIsDropDownOpen)
                {
                    return ExpandCollapseState.Collapsed;
                }

                return ExpandCollapseState.Expanded;
            }
        }
        #endregion EXpandCollapseProvider

        public WeldavoDropDownButtonAutomationPeer(Selector owner)
            : base(owner)
        {
            weldavoDropDownButton = owner as weldaVoDropDownButton;

        }
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // Item peers are ListBoxItemAutomationPeer, a SelectorItemAutomationPeer, which the
            // casts in RaiseSelectionEvents depend on.
            return new ListBoxItemAutomationPeer(item, this);
        }
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            // Reported as a SplitButton: a main action button plus a toggle that opens the list.
            return AutomationControlType.SplitButton;
        }

        protected override string GetClassNameCore()
        {
            return "weldaVoDropDownButton";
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
            object returnValue = null;

            // Only ExpandCollapse is answered here; every other pattern, Value included, is
            // resolved by the Selector base.
            if(patternInterface == PatternInterface.ExpandCollapse)
            {
                returnValue = this;
            }
            else
            {
                returnValue = base.GetPattern(patternInterface);
            }
            
            return returnValue;
        }
        #endregion ImplementPatterns

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // The base list holds the item peers and can be null, so each branch below creates a
            // list before inserting.
            List<AutomationPeer> peers = base.GetChildrenCore();

            Button dropDownMainButton = weldavoDropDownButton.weldaVoDropDownMainButton;
            ToggleButton mainToggleButton = weldavoDropDownButton.DropDownToggleButton;
            bool mainButtonAdded = false;

            if (dropDownMainButton != null)
            {
                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(dropDownMainButton);
                if (peers == null)
                    peers = new List<AutomationPeer>();

                // The main button goes first, at index 0.
                peers.Insert(0, peer);
                mainButtonAdded = true;
            }

            if (mainToggleButton != null)
            {
                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(mainToggleButton);
                if (peers == null)
                    peers = new List<AutomationPeer>();

                // Keeps the order main button, toggle button, then items. Example: base [A] with
                // both buttons gives [Main, Toggle, A]; with only the toggle button it gives
                // [Toggle, A].
                if (!mainButtonAdded)
                    peers.Insert(0, peer);
                else
                    peers.Insert(1, peer);
            }


            // Can be null when the base returned null and neither button exists.
            return peers;
        }

        #region Propertychanged

        /// <summary>
        /// Raise automation event when the value is changed.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        internal void RaiseValuePropertyChangedEvent(string oldValue, string newValue)
        {
            // Equal strings raise nothing; null to "" counts as a change.
            if (oldValue != newValue)
            {
                RaisePropertyChangedEvent(ValuePatternIdentifiers.ValueProperty, oldValue, newValue);
            }
        }

        void IExpandCollapseProvider.Expand()
        {
            // A disabled peer ignores Expand silently instead of throwing.
            if (!IsEnabled())
            {
                return;
            }

            weldavoDropDownButton.weldaVoIsDropDownOpen = true;
        }

        void IExpandCollapseProvider.Collapse()
        {
            if (!IsEnabled())
            {
                return;
            }

            weldavoDropDownButton.weldaVoIsDropDownOpen = false;
        }

        internal void RaiseExpandCollapseAutomationEvent(bool oldValue, bool newValue)
        {
            // Maps true to Expanded and false to Collapsed, and raises even when both arguments
            // are equal.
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
            if (weldavoDropDownButton.Items.Count == 0)
            {
                RaiseAutomationEvent(AutomationEvents.SelectionPatternOnInvalidated);
                return;
            }
            Selector owner = (Selector)Owner;
            // Optimize for simple single selection case
            int selectedCount = owner.Items.Count;
            int addedCount = e.AddedItems.Count;
            int removedCount = e.RemovedItems.Count;
            // Taken only when the owner holds exactly one item and one was added; only
            // SelectedItem is announced, and removed items get no event.
            if (selectedCount == 1 && addedCount == 1)
            {
                SelectorItemAutomationPeer peer = (FindOrCreateItemAutomationPeer(owner.SelectedItem) as SelectorItemAutomationPeer);
                if (peer != null)
                {
                    peer.RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementSelected);
                }
                return;
            }

            // Above 20 added plus removed items, one invalidated event replaces the per-item
            // events. Example: 12 plus 9 is 21 and invalidates.
            if (addedCount + removedCount > 20)
            {
                RaiseAutomationEvent(AutomationEvents.SelectionPatternOnInvalidated);
                return;
            }

            // Raise for added items
            for (int i = 0; i < addedCount; i++)
            {
                // Peers that are null or not a SelectorItemAutomationPeer are skipped.
                SelectorItemAutomationPeer peer = (FindOrCreateItemAutomationPeer(e.AddedItems[i]) as SelectorItemAutomationPeer);
                if (peer != null)
                {
                    peer.RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementAddedToSelection);
                }
            }

            // Raise for removed items
            for (int i = 0; i < removedCount; i++)
            {
                // Removal events follow all addition events.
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
