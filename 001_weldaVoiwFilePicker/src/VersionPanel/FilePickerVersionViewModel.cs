/*
 * Holds the display values for one version row. Only IsChecked and LockedTooltip raise change
 * notifications through SetField, so later changes to the other properties are not announced to
 * bindings.
 */
using weldaVo.iwFilePicker.Common;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.iwFilePicker.VersionPanel
{
    [ExcludeFromCodeCoverage]
    public class FilePickerVersionViewModel : BindableSource
    {
        public object Id { get; set; }

        private bool _isChecked;
        /// <summary>
        /// Reset to false for every row by the presenter's ClearSelectedVersions.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set => SetField(ref _isChecked, value);
        }

        public bool IsLocked { get; set; }

        private string _lockedToolTip = "";
        public string LockedTooltip
        {
            get => _lockedToolTip;
            set => SetField(ref _lockedToolTip, value);
        }

        public bool IsRecord { get; set; }

        public bool IsExternal { get; set; }

        public string Version { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public string LastUserCaption { get; set; }

        public string LastUser { get; set; }

        public string DateModifiedCaption { get; set; }

        public string DateModified { get; set; }

        public string FileSizeCaption { get; set; }

        public string FileSize { get; set; }

        public string CommentsCaption { get; set; }

        public string Comments { get; set; }

        public string Extension { get; set; }

        public string ExternalTooltip { get; set; }

        public string RecordTooltip { get; set; }

        /// <summary>
        /// The item handed out as part of the selection when this row is checked; the data service
        /// fills it with a document wrapper.
        /// </summary>
        public object WObject { get; set; }
    }
}
