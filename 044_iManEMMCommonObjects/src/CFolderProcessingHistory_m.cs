namespace iManEMMCommonObjects
{
    /// <summary>
    /// The folder-processing history module of the filing objects.
    /// </summary>
    public static class CFolderProcessingHistory_m
    {
    }
}
