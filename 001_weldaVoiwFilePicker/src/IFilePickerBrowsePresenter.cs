namespace weldaVo.iwFilePicker
{
    using System;
    using weldaVo.Work.Tools;
    using weldaVo.IWInterfaces;

    /// <summary>
    /// Browse presenter for the picker, combining the picker, location picker and presenter roles.
    /// </summary>
    public interface IFilePickerBrowsePresenter : IFilePickerPresenter, IFiwFilePicker, IDisposable, IWLocationPicker, IWPicker
    {
        /// <summary>
        /// Gets or Sets
        /// object type selection
        /// </summary>
        IWEnumObjectSelectionType SelectableWObjectType { get; set; }

        /// <summary>
        /// Gets 
        /// Parent object
        /// </summary>
        IWObject ParentObject { get; }
    }
}
