namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// Explicit values keep the underlying numbers fixed if the members are reordered.
    /// </summary>
    public enum NavigationBarTheme
    {
        None = 0,
        Default = 1,
    }   

    public enum UiTheme
    {
        Light,
        Dark,
    }

    /// <summary>
    /// Basic Search Panel Search Type
    /// </summary>
    public enum SearchFromType
    {
        Text,
        User
    }
}
