namespace weldaVo.IWInterfaces
{
    /// <summary>Runs the actions of the add-in's task panes.</summary>
    public interface IWTaskPanelActionHandler
    {
    }
}
