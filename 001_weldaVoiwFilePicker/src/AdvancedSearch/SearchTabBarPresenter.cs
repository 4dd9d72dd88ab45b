using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.AdvancedSearch
{
    /// <summary>
    ///     Provides behavior and input handling for the Search tab bar controls
    /// </summary>
    public class SearchTabBarPresenter : weldaVo.iwFilePicker.TabBar.SearchTabBarPresenter
    {
        /// <summary>
        /// Private so that instances come only through CreateInstance.
        /// </summary>
        private SearchTabBarPresenter(IFilePickerSearchTabBarView view, IWWeldaVoServer serverInstance,
            IWEnumFormType formType) : base(view, serverInstance, formType)
        {

        }

        /// <summary>
        /// Overridden so that a tab change in this dialog does not run the base presenter's
        /// selection handling.
        /// </summary>
        protected override void OnTabSelectionChanged()
        {
            // do nothing
        }
        /// <summary>
        ///     Definition of CreateInstance (a Func delegate) points to the default function for creation of IFilePickerSearchTabBarPresenter instances
        ///     If UnitTests need modified behavior then we can over-ride CreateInstance
        /// </summary>
        public static Func<IFilePickerSearchTabBarView, IWWeldaVoServer, IWEnumFormType,
            IFilePickerSearchTabBarPresenter> CreateInstance
        { get; set; } = (view, server, formType) => new SearchTabBarPresenter(view, server, formType);
    }
}
