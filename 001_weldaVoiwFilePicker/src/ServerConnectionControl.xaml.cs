/*
 * User control that passes the server picked in its combo box to subscribers as an
 * IFilePickerServerItem through ServerSelectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker
{
    public partial class ServerConnectionControl : UserControl
    {
        #region Events

        /// <summary>
        /// Called when [server selection changed].
        /// </summary>
        public event EventHandler<IFilePickerServerItem> ServerSelectionChanged;

        #endregion

        #region "Constructor"

        public ServerConnectionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region "Methods"

        public void SetVisibility(Visibility v)
        {
            this.Visibility = v;
        }

        #endregion

        #region "Event handler"

        private void comboBoxServerConnect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes that add nothing, such as clearing the selection, raise no event.
            if (e.AddedItems.Count == 0)
                return;

            // Only the first added item is forwarded; the cast requires the combo box items to
            // implement IFilePickerServerItem.
            IFilePickerServerItem serverItem = (IFilePickerServerItem)e.AddedItems[0];

            ServerSelectionChanged?.Invoke(this, serverItem);
        }

        #endregion
    }
}
