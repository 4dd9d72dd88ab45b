namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>A host's PDF/XPS export options UI: OnOk keeps the options chosen in it.</summary>
    public interface IExportOptionsControl
    {
        void OnOk();
    }
}
