namespace weldaVo.iwFilePicker
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// View of the add/remove column dialog; list events carry the chosen column items.
    /// </summary>
    public interface IFilePickerAddRemoveColumnDialogView : IFilePickerCtrl
    {
        /// <summary>
        /// Set when the user resets, so the presenter knows the defaults were restored.
        /// </summary>
        bool ResetClicked { get; set; }

        /// <summary>
        /// Occurs when add column should happen
        /// </summary>
        event EventHandler<List<object>> AddColumnToConfigureList;

        /// <summary>
        /// Occurs when it is required to move a column back to available columns from configured columns
        /// </summary>
        event EventHandler<List<object>> AddColumnBackToAvailableList;

        /// <summary>
        /// Occurs when to remove a column from configured list
        /// </summary>
        event EventHandler<List<object>> RemoveItemFromConfiguredList;

        /// <summary>
        /// Occurs when to remove a column from available list
        /// </summary>
        event EventHandler<List<object>> RemoveItemFromAvailableList;

        /// <summary>
        /// Occurs when to move up a displayed item
        /// </summary>
        event EventHandler MoveUpDisplayedItem;

        /// <summary>
        /// Occurs when to move down a displayed item
        /// </summary>
        event EventHandler MoveDownDisplayedItem;

        /// <summary>
        /// Occurs when to move up a displayed item to the top
        /// </summary>
        event EventHandler MoveToTopDisplayedItem;

        /// <summary>
        /// Occurs when to move down a displayed item to the bottom
        /// </summary>
        event EventHandler MoveToBottomDisplayedItem;

        /// <summary>
        /// Occurs when reset to default configured list
        /// </summary>
        event EventHandler ResetToDefaultConfiguredList;

        /// <summary>
        /// Occurs when to save the changes in the configured list
        /// </summary>
        event EventHandler SaveConfiguredChanges;

        /// <summary>
        /// Occurs when change the configured list on drug drop
        /// </summary>
        event EventHandler UpdateListOnDragDrop;

        /// <summary>
        /// Shows the Dialog Box in a non-modal state.
        /// </summary>
        /// <param name="owner">
        /// Specifies the window that owns the dialog box, to set the owner of this Window. In terms of Z-Order, a owned window is always on top of its owner. It will also be minimized when its owner is.
        /// Configuration of owner window is left to the responsibility of the framework on which this SDK is based upon.Pass null if owner is not needed.
        /// </param>
        /// <returns> This method will not return until the dialog box has been closed by the user. Returns nullable value of type bool that specifies whether the activity was accepted (true) or canceled (false).</returns>
        Nullable<bool> ShowDialog(object owner);
    }
}
