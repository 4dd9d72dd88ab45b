using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// What a click in the backstage view asks the add-in to do next.
    /// </summary>
    public struct WAddinBackstageViewActionParams
    {
        public IWEnumBackstageViewActions ActionType;

        /// <summary>Command ID to run, or empty for no action.</summary>
        public string ActionId;

        public WSTypes WSType;

        /// <summary>The repository object the action is about.</summary>
        public IWObject WObject;
    }

    /// <summary>
    /// A command started from the backstage view, which gets the action parameters of the click.
    /// </summary>
    public interface IWAddinBackstageViewAction
    {
        WAddinBackstageViewActionParams ActionParams { get; set; }
    }
}
