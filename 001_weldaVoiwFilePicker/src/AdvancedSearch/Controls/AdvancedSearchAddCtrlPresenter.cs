/*
 * Drives the drop-down control that adds a search criterion. The constructor gives the view a new
 * view model with an empty criteria list, wires three view events and starts a one-shot dispatcher
 * timer. Each tick refills that list from the factory's criteria and refreshes the view. Picking a
 * criterion raises the file-search change event and restarts the timer, so the list is rebuilt
 * after every pick.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    /// <summary>
    ///     Provides behavior and input handling for the Advanced Search CTRL drop down buttons
    /// </summary>
    public class AdvancedSearchAddCtrlPresenter : AdvancedSearchCtrlPresenter
    {
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// Private, so instances come only through the replaceable CreateInstance delegate.
        /// </summary>
        private AdvancedSearchAddCtrlPresenter(string id, IAdvancedSearchCtrl view,
            IWWeldaVoServer server)
            : base(id, view, server)
        {
            var viewModel = new AdvancedSearchCtrlViewModel()
            {
                Id = id,
                SearchCriteria = new ObservableCollection<AdvancedSearchCtrlViewModel>(),
                SearchCriteriaWatermark = LocalizableResources.NATIVE_FILE_PICKER_ADD_CRITERIA_LABEL,
                ShowRemoveButton = false,
                SearchCriteriaWaterMarkOpacity = 1.0
            };

            view.SearchCriteriaChanged += OnAddSearchCriteriaChanged;
            view.SearchCriteriaFilter += OnSearchCriteriaFilter;
            view.CriteriaTextChanged += OnCriteriaTextChanged;
            view.DataContext = viewModel;
            // Ten ticks is one microsecond, so the first refill is deferred until the dispatcher
            // runs it, after this constructor has returned.
            _timer = new DispatcherTimer {Interval = TimeSpan.FromTicks(10)};
            _timer.Tick += TimerOnTick;
            _timer.Start();
        }

        private void TimerOnTick(object sender, EventArgs e)
        {
            // Stopping at once makes each Start yield exactly one refill.
            _timer.Stop();
            var viewModel = ((AdvancedSearchCtrlViewModel) View.DataContext);
            // Clearing before adding keeps items from a previous fill from being duplicated.
            viewModel.SearchCriteria.Clear();
            foreach (var item in AdvancedSearchViewModelFactory.SearchCriteria)
            {
                viewModel.SearchCriteria.Add(item);
            }
            // Replaces the Id given in the constructor with a fixed value once the list is filled.
            viewModel.Id = "AdvSrcAddSearchCriteria";

            RefreshDataView();
        }

        /// <summary>
        ///     Raise the AdvancedSearchCtrlSearchCriteriaChanged event
        /// </summary>
        /// <param name="sender">    sender </param>
        /// <param name="e">         IAdvancedSearchCtrlView </param>
        private void OnAddSearchCriteriaChanged(object sender, object e)
        {
            FileSearchCriteriaChangedEvent(this, e);
            // Queues another refill, so the next tick restores the full criteria list.
            _timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            UnregisterEventHandlers();
        }

        protected override void UnregisterEventHandlers()
        {
            base.UnregisterEventHandlers();
            View.SearchCriteriaChanged -= OnAddSearchCriteriaChanged;
            View.SearchCriteriaFilter -= OnSearchCriteriaFilter;
            View.CriteriaTextChanged -= OnCriteriaTextChanged;
            // Detaching Tick keeps a pending tick from refilling the view after disposal.
            _timer.Tick -= TimerOnTick;
        }

        /// <summary>
        ///     Definition of CreateInstance (a Func delegate) points to the default function for creation of IAdvancedSearchCtrl instances
        ///     If UnitTests need modified behavior then we can over-ride CreateInstance
        /// </summary>
        public static Func<string, IAdvancedSearchCtrl, IWWeldaVoServer, IAdvancedSearchCtrlPresenter> CreateInstance
        {
            get;
            set;
        } = (id, view, server) => new AdvancedSearchAddCtrlPresenter(id, view, server) { Id = id };
    }
}
