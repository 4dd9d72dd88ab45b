using System.Linq;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.DataService.ConstructorParameters;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using Xunit;

namespace iwFilePicker.Tests
{
    /// <summary>The picker's data services against the document-server stand-in, through the object model's REST agency.</summary>
    public class PickerDataTests : IClassFixture<StandIn>
    {
        private readonly StandIn _standIn;

        public PickerDataTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void DocumentSearchListsTheServersDocuments()
        {
            // Checked first so that a failed sign-in shows up here and is not mistaken for an
            // empty search result.
            Assert.True(_standIn.Server.Connected);
            var search = new CFilePickerSearchDocuments(_standIn.Server.RestAgency, _standIn.Server, new SearchItem(SearchType.Documents, "Welcome"));

            IFilePickerItem[] found = search.Children;

            Assert.Contains(found.OfType<IFilePickerDocument>(), document => document.Name == "Welcome");
        }

        [Fact]
        public void DisposingOneFilterMenuServiceLeavesTheOtherItsServer()
        {
            var kept = new FilePickerFilterMenuService(_standIn.Server);
            // A second service over the same server is disposed at once. The kept one must still
            // list DB1 afterwards, so disposing one service must not cut the other off from the
            // shared server.
            new FilePickerFilterMenuService(_standIn.Server).Dispose();

            Assert.Contains("DB1", kept.GetDatabaseList());
        }

        [Fact]
        public void RecentClientsWithoutSavedColumnsStillGetColumns()
        {
            // The class below asks for recent clients with an empty query and no saved column
            // layout, yet it must still get a "name" column.
            IFilePickerGridColumn[] columns = new RecentClients(_standIn.Server).GetColumns();

            Assert.Contains(columns, column => column.Name == "name");
        }

        [Fact]
        public void WorkspaceColumnsShowEachFieldOnce()
        {
            var workspace = new CFilePickerWorkspace(_standIn.Server, new WWorkspace { ID = "DB1!1", Database = "DB1", Name = "Acme" });

            IFilePickerGridColumn[] columns = CFilePickerGridColumns.CreateInstance(_standIn.Server).GetColumns(workspace);

            // Comparing the distinct names with all names, in order, fails as soon as any field
            // appears in two columns.
            Assert.Equal(columns.Select(column => column.Name).Distinct(), columns.Select(column => column.Name));
            // Single throws when no column, or more than one column, has the client-ID header, so
            // this also checks that exactly one column has it.
            Assert.Equal("custom1", columns.Single(column => column.Header == LocalizableResources.NATIVE_FILE_PICKER_CLIENT_ID).Name);
        }

        /// <summary>
        /// Adds the recent-clients interface to the plain client list and sets Recent to true, so
        /// the grid treats it as the recent list.
        /// </summary>
        private sealed class RecentClients : CFilePickerClients, IFilePickerRecentClients
        {
            public RecentClients(IWWeldaVoServer server)
                : base(new ClientConstructorParameters { WeldaVoServer = server, Recent = true, SelectedFilterRestQuery = new WRestQuery() })
            {
            }
        }
    }
}
