/*
 * Picks which database a file path, key file or credential refers to.
 */
namespace TORVARO.Common
{
    public enum DatabaseType
    {
        Suggestion,
        WCS
    }
}
