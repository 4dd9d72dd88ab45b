namespace weldaVo.iwObjects
{
    /// <summary>Kinds of libraries on the server.</summary>
    public enum IEnumDBType
    {
        DBType_Unknown,
        /// <summary>A standard document library (server type "worksite").</summary>
        DBType_Standard
    }
}
