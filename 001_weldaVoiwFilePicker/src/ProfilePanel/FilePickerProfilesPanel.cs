/*
 * Hosts picker controls in ControlContainer and reports their validation state. A child counts as
 * faulty when it is a UserControl whose DataContext is an IFilePickerProfileViewModel with
 * HasErrors set. Add places a control in the container and forwards hyperlink clicks from security
 * controls to OnViewSecurityDetails and from location controls to OnViewLocation.
 * HasPropertyErrors, BringPropertyIntoView and GeneratePropertyErrorText all walk the children in
 * container order with that same test, so they agree on which children are faulty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Action = System.Action;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerProfilesPanel : UserControl, IFilePickerProfilesView, IFilePickerCtrl
    {
        #region Public Properties

        public bool HasPropertyErrors
        {
            get
            {
                // An empty or missing container reports no errors rather than throwing.
                if (ControlContainer == null || ControlContainer.Children == null || ControlContainer.Children.Count == 0)
                    return false;

                // Returns at the first faulty child; children that are not UserControls, or whose
                // DataContext is some other type, are skipped.
                foreach (var child in ControlContainer.Children)
                {
                    var control = child as UserControl;

                    if (control != null)
                    {
                        var profileControl = control.DataContext as IFilePickerProfileViewModel;
                        if (profileControl != null && profileControl.HasErrors)
                            return true;
                    }
                }

                return false;
            }
        }

        #endregion

        #region Public Event Handlers

        public event EventHandler OnViewSecurityDetails;

        public event EventHandler OnViewLocation;

        #endregion

        #region Public Automation properties

        public string AutomationId { get; set; } = "";

        public string AutomationHelpText { get; set; } = "";
        #endregion

        #region Constructor

        public FilePickerProfilesPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods

        public void Add(IFilePickerCtrl ctrl)
        {
            if (ctrl is UIElement control)
            {
                ControlContainer.Children.Add(control);
            }

            // At most one branch applies per control; the lambda passes on the original sender and
            // args, so subscribers see the control and hyperlink click that fired.
            if (ctrl is FilePickerSecurityCtrl xUserControl)
            {
                xUserControl.HyperlinkClick += (sender, args) =>
                {
                    OnViewSecurityDetails?.Invoke(sender, args);
                };
            }
            else if (ctrl is FilePickerProfileEditableSecurityCtrl xUserControlEditable)
                {
                    xUserControlEditable.HyperlinkClick += (sender, args) =>
                    {
                        OnViewSecurityDetails?.Invoke(sender, args);
                    };
                }
            else if (ctrl is FilePickerLocationCtrl x)
            {
                x.HyperlinkClick += (sender, args) =>
                {
                    OnViewLocation?.Invoke(sender, args);
                };
            }

        }

        /// <summary>
        /// Only removes the children; the lambdas subscribed in Add stay attached to the removed
        /// controls.
        /// </summary>
        public void Clear()
        {
            ControlContainer.Children.Clear();
        }

        /// <summary>
        /// Scrolls only the first faulty child in container order into view and then stops; when no
        /// child has errors it does nothing.
        /// </summary>
        public void BringPropertyIntoView()
        {
            foreach (var child in ControlContainer.Children)
            {
                var control = child as UserControl;

                if (control != null)
                {
                    var profileControl = control.DataContext as IFilePickerProfileViewModel;
                    if (profileControl != null && profileControl.HasErrors)
                    {
                        control.BringIntoView();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the Caption of every faulty child with ", " in container order; for example,
        /// faulty children captioned "Name" and "Size" give "Name, Size".
        /// </summary>
        public string GeneratePropertyErrorText()
        {
            // Returns an empty string when there are no errors, which also covers an empty
            // container.
            if (!HasPropertyErrors)
                return string.Empty;

            string text = string.Empty;

            foreach (var child in ControlContainer.Children)
            {
                var control = child as UserControl;

                if (control != null)
                {
                    var profileControl = control.DataContext as IFilePickerProfileViewModel;

                    if (profileControl != null && profileControl.HasErrors)
                    {
                        // The first caption is taken as is, so the result has no leading
                        // separator.
                        if (string.IsNullOrEmpty(text))
                            text = profileControl.Caption;
                        else
                            text = $"{text}, {profileControl.Caption}";
                    }
                }
            }

            return text;
        }

        #endregion
    }
}
