namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>The patcher of one Office application, as an object.</summary>
    public interface IOfficeAppPatcher
    {
        bool IsSaveAllowed(object app, bool ui);
    }
}
