/*
 * Checks picker logic that needs no window: history moves, quick-search parsing, keyword text,
 * selection-type conversion, the save form's returned JSON and the constructor guards. Each fact
 * builds its own inputs, so the facts share no state.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using weldaVo.iwFilePicker;
using weldaVo.iwFilePicker.AdvancedSearch;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.NewFolder;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using Xunit;

namespace iwFilePicker.Tests
{
    /// <summary>
    /// The picker's rules that run without WPF: navigation history, quick-search parsing, the
    /// browse picker's selection types, the save picker's returned profile, and the refusals
    /// when there is no server.
    /// </summary>
    public class PickerRulesTests
    {
        [Fact]
        public void HistoryGoesBackAndForwardAndANewPlaceDropsTheForwardOnes()
        {
            // Trace: after adding a then b the cursor is on b. Previous gives a. A second Previous
            // finds nothing before a and gives null. Next returns to b, which is the last entry.
            IFilePickerHistory history = FilePickerHistory.CreateInstance();
            var a = new CFilePickerRecentDocuments(null, null);
            var b = new CFilePickerRecentDocuments(null, null);
            var c = new CFilePickerRecentDocuments(null, null);
            history.Add(a);
            history.Add(b);

            Assert.Same(a, history.Previous());
            Assert.Null(history.Previous());
            Assert.Same(b, history.Next());
            Assert.True(history.IsLast());

            // Stepping back to a and then adding c drops b, the forward entry. The list becomes a,
            // c and Next has nowhere to go.
            history.Previous();
            history.Add(c);
            Assert.Equal(new IFilePickerContainer[] { a, c }, history.ContainersList);
            Assert.Null(history.Next());
        }

        [Fact]
        public void QuickSearchTextGivesTheFieldsItSearches()
        {
            // The test expects # to start the document number term and @ the owner term. Values
            // are trimmed before comparison, so surrounding spaces don't affect the result. Empty
            // text gives an empty collection.
            var fields = CFilePickerSearchParser.Parse("#12 @ALICE");

            Assert.Equal("12", fields["document_number"]?.Trim());
            Assert.Equal("ALICE", fields["owner"]?.Trim());
            Assert.Empty(CFilePickerSearchParser.Parse(string.Empty));
        }

        [Fact]
        public void KeywordSearchKeepsTheSeparatorsInItsTerm()
        {
            // Only the space right after the first colon goes. The later colon and its space stay
            // in the term.
            Assert.Equal("title:Q3: plan", new SearchItem(SearchType.Documents, "title: Q3: plan").SearchText);
        }

        [Fact]
        public void BrowseSelectionTypesGoBothWays()
        {
            // The flags are written folder first, yet the expected names come workspace first, so
            // the order comes from the conversion, not the argument. Converting the names back
            // gives the same flags, and the list overload turns a single name into a single type.
            ArrayList names = FilePickerDataServiceBase.ConvertToWsTypes(IWEnumObjectSelectionType.kFolder | IWEnumObjectSelectionType.kWorkSpace);

            Assert.Equal(new[] { "workspace", "folder" }, names.ToArray());
            Assert.Equal(IWEnumObjectSelectionType.kFolder | IWEnumObjectSelectionType.kWorkSpace, FilePickerDataServiceBase.ConverFromWsTypes(names));
            Assert.Equal(new[] { WSTypes.WST_FOLDER }, FilePickerDataServiceBase.ConvertToWsTypes(new ArrayList { "folder" }));
        }

        [Fact]
        public void SaveProfileNamesTheChosenFolderAndTheNewDocument()
        {
            var folder = new WFolder { ID = "DB1!7", Database = "DB1", Name = "Contracts", WSType = WSTypes.WST_FOLDER };
            var document = new WDocument { ID = "new", Database = "DB1", Description = "Lease" };

            // The folder's ID comes back as selected, and the document's description as both
            // filename and the profile's name.
            JObject profile = JObject.Parse(WebFormJson.GetFileSaveFormReturnedJson(folder, document));

            Assert.Equal("DB1!7", (string)profile["selected"]);
            Assert.Equal("Lease", (string)profile["filename"]);
            Assert.Equal("Lease", (string)profile["output_data"]["doc_profile"]["name"]);
        }

        [Fact]
        public void WithoutAServerNoSearchOrNewFolderIsMade()
        {
            // A null server is refused with ArgumentNullException before any search or presenter
            // exists.
            Assert.Throws<ArgumentNullException>(() => new FilePickerAdvancedSearch(null, FilePickerAdvancedSearchInfo.CreateInstance()));
            Assert.Throws<ArgumentNullException>(() => new FilePickerNewFolderPresenter(new NewFolderView(), null, new WFolder()));
        }

        /// <summary>
        /// View with no-op events and a dialog that returns null, so only the presenter's
        /// constructor check is exercised.
        /// </summary>
        private sealed class NewFolderView : IFilePickerNewFolderView
        {
            public event EventHandler NotifyPresenter { add { } remove { } }

            public event EventHandler<string> NotifyGrid { add { } remove { } }

            public event EventHandler DisplayErrorMessage { add { } remove { } }

            public object DataContext { get; set; }

            public string AutomationId { get; set; }

            public string AutomationHelpText { get; set; }

            public void LoadModal(FilePickerNewFolderViewModel newFolderViewModel)
            {
            }

            public bool? ShowDialog(object owner) => null;
        }
    }
}
