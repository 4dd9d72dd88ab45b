namespace weldaVo.iwObjects
{
    /// <summary>What a command's Execute returns: 0 when it did its work.</summary>
    public enum EIWCmdErrorCodes
    {
        iwCmdErrOK = 0,
        iwCmdErrFailed = -1
    }
}
