/*
 * Shape of one multi-select record: identifier, display text, selection flag, an attached object
 * and user-record details, with ParentId read-only.
 */
namespace weldaVo.iwFilePicker
{
    public interface IAdvancedSearchMultiSelectWndwRecordModel
    {
        string Id { get; set; }

        string DisplayText { get; set; }

        bool Selected { get; set; }

        object Object { get; set; }

        bool IsUserRecord { get; set; }

        string UserInitialsDisplayText { get; set; }

        string ParentId { get; }
    }
}
