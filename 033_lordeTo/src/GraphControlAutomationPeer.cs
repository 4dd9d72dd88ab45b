/*
 * An automation peer that reports its owner as a Custom control type, using the owner's runtime
 * type name as its class name. For a weldaVoNoContentTab owner, it adds extra child peers after
 * the base children. These are peers for the Buttons found in the first Grid under the tab's list
 * box. The Grid is searched recursively through StackPanels and through DockPanels held in
 * ScrollViewers.
 */
using lordeTo.Tab;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;

namespace lordeTo
{
    /// <summary>
    /// Automation peer that reports its owner as a custom control and, for an weldaVoNoContentTab,
    /// appends peers for buttons in that tab's template.
    /// </summary>
    public class GraphControlAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Kept separately from the base Owner so the class name can be read from the concrete
        /// type.
        /// </summary>
        private readonly FrameworkElement _owner;

        public GraphControlAutomationPeer(FrameworkElement owner) : base (owner)
        {
            _owner = owner;
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        protected override string GetClassNameCore()
        {
            // With a null owner, the null-conditional chain falls through to the base class name.
            return _owner?.GetType().Name ?? base.GetClassNameCore();
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            List<AutomationPeer> automationPeerList = base.GetChildrenCore() ?? new List<AutomationPeer>();

            // Add weldaVo No Content Tab Control Automation Peers
            if (Owner is weldaVoNoContentTab)
            {
                // Expects the first base child to be the list box peer; an empty child
                // list adds nothing.
                if (automationPeerList.Count > 0 && automationPeerList[0] is ListBoxAutomationPeer listBoxAutomationPeer)
                {
                    // An exception while walking the template is swallowed here, so the base
                    // children are still returned without the extra peers.
                    try
                    {
                        automationPeerList.AddRange(AddweldaVoNoContentTabTemplateControls(listBoxAutomationPeer));
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                    }
                }
            }

            return automationPeerList;
        }

        List<AutomationPeer> AddweldaVoNoContentTabTemplateControls(ListBoxAutomationPeer listBoxAutomationPeer)
        {
            List<AutomationPeer> automationTemplateControlsPeer = new List<AutomationPeer>();
            // Only the first Grid among the list box's direct visual children is searched, and the
            // break stops at it even if later Grids exist.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(listBoxAutomationPeer.Owner); ++i)
            {
                
                if (VisualTreeHelper.GetChild(listBoxAutomationPeer.Owner, i) is Grid grid)
                {
                    InsertweldaVoNoContentTabAutomationPeer(automationTemplateControlsPeer, grid.Children);
                    break;
                }
            }

            return automationTemplateControlsPeer;
        }

        /// <summary>
        /// Appends to the shared list in collection order, depth-first, so a Button inside a nested
        /// panel is added before any later sibling Buttons. Other element types are ignored, as are
        /// ScrollViewers whose content is not a DockPanel.
        /// </summary>
        void InsertweldaVoNoContentTabAutomationPeer(List<AutomationPeer> list, UIElementCollection uiElementCollection)
        {
            if (uiElementCollection == null || uiElementCollection.Count <= 0)
                return;

            foreach (object obj in uiElementCollection)
            {
                if (obj is Button button)
                {
                    list.Add(UIElementAutomationPeer.CreatePeerForElement(button));
                }

                if (obj is ScrollViewer scrollViewer)
                {
                    if (scrollViewer.Content is DockPanel dockPanel)
                    {
                        InsertweldaVoNoContentTabAutomationPeer(list, dockPanel.Children);
                    }
                }

                if (obj is StackPanel stackPanel)
                {
                    InsertweldaVoNoContentTabAutomationPeer(list, stackPanel.Children);
                }
            }
        }

        /// <summary>
        /// Claims the Value pattern by returning this peer when it provides values.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            // This class does not implement IValueProvider itself, so this branch can only be
            // taken by a subclass that does.
            if (patternInterface == PatternInterface.Value && this is IValueProvider)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

    }
}
