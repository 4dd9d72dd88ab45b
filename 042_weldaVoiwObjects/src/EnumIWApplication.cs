namespace weldaVo.iwObjects
{
    /// <summary>The client applications, by which the add-ins mark their trace entries (the value is the entry's log level).</summary>
    public enum EnumIWApplication
    {
        IW_APPLICATION_WAUTOOFFICE = 0
    }
}
