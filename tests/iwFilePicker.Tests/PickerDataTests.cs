using System.Linq;
using weldaVo.iwFilePicker;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.SearchPanel;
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
            Assert.True(_standIn.Server.Connected);
            var search = new CFilePickerSearchDocuments(_standIn.Server.RestAgency, _standIn.Server, new SearchItem(SearchType.Documents, "Welcome"));

            IFilePickerItem[] found = search.Children;

            Assert.Contains(found.OfType<IFilePickerDocument>(), document => document.Name == "Welcome");
        }

        [Fact]
        public void DisposingOneFilterMenuServiceLeavesTheOtherItsServer()
        {
            var kept = new FilePickerFilterMenuService(_standIn.Server);
            // Disposing one service must not release the server the other still uses.
            new FilePickerFilterMenuService(_standIn.Server).Dispose();

            // Still listing databases proves the kept service's connection survived.
            Assert.Contains("DB1", kept.GetDatabaseList());
        }
    }
}
