/*
 * Two filing choices numbered from one, so a default zero value matches neither.
 */
namespace iwWCS
{
    public enum MappedFolderFilingOptions
    {
        LeaveAfterFiling = 1,
        DeleteAfterFiling = 2
    }
}
