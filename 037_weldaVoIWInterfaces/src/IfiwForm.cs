namespace weldaVo.IWInterfaces
{
    /// <summary>A form the filing components show and close.</summary>
    public interface IfiwForm
    {
        void CloseForm();
        void DisposeForm();
        void ShowControl();
    }
}
