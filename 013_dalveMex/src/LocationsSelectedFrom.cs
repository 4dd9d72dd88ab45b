/*
 * emailFilingNone is -1 and the rest count up from 0, ending with SelectedUsingBrowseFolder at 7.
 */
namespace dalveMex
{
    public enum LocationsSelectedFrom
    {
        emailFilingNone = -1,
        emailFilingSuggestionPresent = 0,
        emailFilingSuggestionLove,
        emailFilingSuggestionMatch,
        emailFilingLocationRecent,
        emailFilingLocationSearch,
        emailFilingLocationNew,
        emailFilingLocationExistingWorkspace,
        SelectedUsingBrowseFolder
    }
}
