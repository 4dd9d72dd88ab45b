using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// The command behind the repository pages of the File (backstage) view: the state of their
    /// controls and what a click on them does.
    /// </summary>
    public interface IWAddinBackstageView : IWAddinBaseInterface3
    {
        string GetControlLabel(string controlId, IWEnumBackStageViewFilter filter);

        bool GetControlEnabled(string controlId, IWEnumBackStageViewFilter filter);

        bool GetControlVisible(string controlId, IWEnumBackStageViewFilter filter);

        string GetControlSupertip(string controlId, IWEnumBackStageViewFilter filter);

        string GetControlScreentip(string controlId, IWEnumBackStageViewFilter filter);

        bool GetControlPressed(string controlId, IWEnumBackStageViewFilter filter);

        string GetControlHelperText(string controlId, IWEnumBackStageViewFilter filter);

        /// <summary>Image of the control (called by name through reflection).</summary>
        object GetControlImage(string controlId, IWEnumBackStageViewFilter filter);

        /// <summary>Handles a click; actionParams names the command the add-in runs next, if any.</summary>
        void OnControlAction(string controlId, IWEnumBackStageViewFilter filter, out WAddinBackstageViewActionParams actionParams);

        void OnControlPressed(string controlId, bool pressed);

        void InitializeView(IWEnumBrowseObjectType objectType);

        /// <summary>Invalidates all visible pages, reloading their items when refreshCache is true.</summary>
        void InvalidateView(bool refreshCache);

        void InvalidateCurrentView();

        /// <summary>Told when the host application shuts down.</summary>
        void OnShutDown();
    }
}
