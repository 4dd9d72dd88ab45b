/*
 * A ListBoxItem subclass used as a row inside the templated StackPanel of either a weldaVoComboBox
 * or a weldaVoDropDownButton. When its template is applied, it checks its visual parent, records
 * the owner it finds, and copies that owner's hover brush, selected brush and automation help text
 * onto itself. After that, left-button down and up, mouse enter and keyboard focus are marked
 * handled and reported to the recorded owner before the base ListBoxItem handling runs. If no
 * owner is found, the item keeps its own defaults and reports to nobody.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using lordeTo.Themes;

using weldaVoScrollbar = lordeTo.ScrollBars.weldaVoScrollBar;

using lordeTo.Buttons;

namespace lordeTo.ComboBox
{
    #region weldaVoComboBoxItem

    /// <summary>
    /// Its static constructor points style lookup at this type, so its appearance comes from a
    /// theme style keyed on weldaVoComboBoxItem rather than from ListBoxItem's.
    /// </summary>
    public class weldaVoComboBoxItem : ListBoxItem
    {

        #region Instance variables

        /// <summary>
        /// Set only in OnApplyTemplate, and only when the visual parent is a StackPanel whose
        /// TemplatedParent is a weldaVoComboBox. Otherwise it stays null, and the null-conditional
        /// calls in the mouse and focus overrides skip it.
        /// </summary>
        private weldaVoComboBox _parentweldaVoComboBox = null;

        /// <summary>
        /// Found the same way as the combo box owner, but through a weldaVoDropDownButton
        /// TemplatedParent. It stays null when the item is not hosted by one.
        /// </summary>
        private weldaVoDropDownButton _parentweldaVoDropDownButton = null;
        #endregion

        #region Static variables and constructor

        #region Public dependency properies

        #region weldaVoBorderCornerRadius

        /// <summary>
        /// The default reuses Border's own default corner radius, so an item with no value set
        /// matches a plain Border.
        /// </summary>
        public static readonly DependencyProperty weldaVoBorderCornerRadiusProperty =
            DependencyProperty.Register("weldaVoBorderCornerRadius",
                                         typeof(CornerRadius),
                                         typeof(weldaVoComboBoxItem),
                                         new FrameworkPropertyMetadata
                                             (
                                                 Border.CornerRadiusProperty.DefaultMetadata.DefaultValue
                                             )
                                        );

        public CornerRadius weldaVoBorderCornerRadius                                                                           //<= Read and write
        {
            get { return (CornerRadius)GetValue(weldaVoBorderCornerRadiusProperty); }
            set { SetValue(weldaVoBorderCornerRadiusProperty, value); }                                                         //=> Causes the OnPropertyChanged event 
        }

        #endregion

        #region weldaVoSelectedItemBackGround

        /// <summary>
        /// The default brush is built once, at registration, from the theme's ActiveBorder colour.
        /// Every item shares it until a setter or OnApplyTemplate replaces it with the owner's
        /// brush.
        /// </summary>
        public static readonly DependencyProperty weldaVoSelectedItemBackGroundProperty =
            DependencyProperty.Register("weldaVoSelectedItemBackGround",
                                         typeof(Brush),
                                         typeof(weldaVoComboBoxItem),
                                         new FrameworkPropertyMetadata
                                             (
                                                  new SolidColorBrush(MediaConverter.ActiveBorder)
                                             )
                                        );

        public Brush weldaVoSelectedItemBackGround                                                                              //<= Read and write
        {
            get { return (Brush)GetValue(weldaVoSelectedItemBackGroundProperty); }
            set { SetValue(weldaVoSelectedItemBackGroundProperty, value); }                                                     //=> Causes the OnPropertyChanged event 
        }

        #endregion

        #region weldaVoHoverItemBackGround

        /// <summary>
        /// This default uses the same ActiveBorder colour as the selected background. An item
        /// without an owner therefore shows hover and selection in the same colour.
        /// </summary>
        public static readonly DependencyProperty weldaVoHoverItemBackGroundProperty =
            DependencyProperty.Register("weldaVoHoverItemBackGround",
                                         typeof(Brush),
                                         typeof(weldaVoComboBoxItem),
                                         new FrameworkPropertyMetadata
                                             (
                                                new SolidColorBrush(MediaConverter.ActiveBorder)
                                             )
                                        );

        public Brush weldaVoHoverItemBackGround                                                                                 //<= Read and write
        {
            get { return (Brush)GetValue(weldaVoHoverItemBackGroundProperty); }
            set { SetValue(weldaVoHoverItemBackGroundProperty, value); }                                                        //=> Causes the OnPropertyChanged event 
        }

        #endregion

        #region weldaVoSelectedAutomationHelpText
        
        /// <summary>
        /// The default "Selected" is replaced by the owner's text when OnApplyTemplate finds a
        /// weldaVoComboBox or weldaVoDropDownButton parent.
        /// </summary>
        public static readonly DependencyProperty weldaVoSelectedAutomationHelpTextProperty =
            DependencyProperty.Register("weldaVoSelectedAutomationHelpText",
                                         typeof(String),
                                         typeof(weldaVoComboBoxItem),
                                         new FrameworkPropertyMetadata
                                             (
                                                "Selected"
                                             )
                                        );

        public String weldaVoSelectedAutomationHelpText                                                                              //<= Read and write
        {
            get { return (String)GetValue(weldaVoSelectedAutomationHelpTextProperty); }
            set { SetValue(weldaVoSelectedAutomationHelpTextProperty, value); }                                                        //=> Causes the OnPropertyChanged event 
        }

        #endregion

        #endregion

        #endregion

        #region Static constructor

        static weldaVoComboBoxItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoComboBoxItem),
                                                     new FrameworkPropertyMetadata(typeof(weldaVoComboBoxItem)));
        }

        #endregion

        #region Public instance methods

        #region OnApplyTemplate

        /// <summary>
        /// The owner's values are copied once, as local values on this item. Later changes to the
        /// owner's brushes or text do not reach the item unless the template is applied again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //Pickup properties from weldaVoComboBox parent (somewhat duplicating code from below, but this is the first point this parent check can be performed).
            if ((VisualParent is StackPanel stackPanel) && (stackPanel.TemplatedParent is weldaVoComboBox weldaVoComboBoxParent))
            {
                this._parentweldaVoComboBox = weldaVoComboBoxParent;
                this.weldaVoHoverItemBackGround = weldaVoComboBoxParent.weldaVoHoverItemBackGround;
                this.weldaVoSelectedItemBackGround = weldaVoComboBoxParent.weldaVoSelectedItemBackGround;
                this.weldaVoSelectedAutomationHelpText = weldaVoComboBoxParent.weldaVoSelectedAutomationHelpText;
            }

            //Pickup properties from weldaVoDropDownButton parent (somewhat duplicating code from below, but this is the first point this parent check can be performed).
            if ((VisualParent is StackPanel stackPanel2) && (stackPanel2.TemplatedParent is weldaVoDropDownButton weldaVoDropDownButtonParent))
            {
                this._parentweldaVoDropDownButton = weldaVoDropDownButtonParent;
                this.weldaVoHoverItemBackGround = weldaVoDropDownButtonParent.weldaVoHoverItemBackGround;
                this.weldaVoSelectedItemBackGround = weldaVoDropDownButtonParent.weldaVoSelectedItemBackGround;
                this.weldaVoSelectedAutomationHelpText = weldaVoDropDownButtonParent.weldaVoSelectedAutomationHelpText;
            }
        }

        #endregion

        #endregion

        #region Protected instance methods

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Marking the event handled first stops it bubbling on to the containing list as an
            // ordinary handled-free click. The owner learns of the press only through the direct
            // notification below.
            e.Handled = true;

            // When an owner was recorded only its matching call does anything, and with none both
            // calls are skipped. The item passes itself so the owner knows which row was pressed.
            _parentweldaVoComboBox?.NotifyweldaVoComboBoxItemMouseDown(this);
            _parentweldaVoDropDownButton?.NotifyweldaVoDropDownButtonItemMouseDown(this);

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // As with the button press, the release is marked handled and reported straight to the
            // owner rather than left to bubble.
            e.Handled = true;

            _parentweldaVoComboBox?.NotifyweldaVoComboBoxItemMouseUp(this);
            _parentweldaVoDropDownButton?.NotifyweldaVoDropDownButtonItemMouseUp(this);

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Hovering is reported to the owner with this item as the argument, so the owner can act
        /// on the row under the pointer.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            e.Handled = true;

            _parentweldaVoComboBox?.NotifyweldaVoComboBoxItemEnter(this);
            _parentweldaVoDropDownButton?.NotifyweldaVoDropDownButtonItemEnter(this);

            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Keyboard focus goes through the same enter notifications as mouse hover, so arrow-key
        /// movement and pointer movement reach the owner by one path.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;

            _parentweldaVoComboBox?.NotifyweldaVoComboBoxItemEnter(this);
            _parentweldaVoDropDownButton?.NotifyweldaVoDropDownButtonItemEnter(this);

            base.OnGotKeyboardFocus(e);
        }

        #endregion
    }

    #endregion
}
