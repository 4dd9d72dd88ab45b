namespace weldaVo.iwAgent
{
    /// <summary>
    /// What the agent does when Office disables one of the add-ins: the server option
    /// common/iwReEnabledAddinOption, "0" (default) re-enable, "1" leave disabled, "2" ask first.
    /// </summary>
    public enum EnumEnable
    {
        Reenable,
        NotReenable,
        ReenableAndNotify
    }
}
