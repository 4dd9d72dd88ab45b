using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// A mailed copy of a server document, opened from the mail ("weldaVo.CompareMergeMailedFile"):
    /// the document's latest version is fetched for the add-in to compare and merge the copy into.
    /// </summary>
    public class WAddinCompareMergeMailedFile : WAddinFilesCommand
    {
        public override IWEnumAttemptFileOperation AttemptFileOperation => IWEnumAttemptFileOperation.CompareAndMergeMailedFile;

        protected override int ExecuteCommand()
        {
            IWDocument mailed = ActiveFile?.WDocument;
            if (mailed == null)
            {
                return 1;
            }
            ContextItems.Add("weldaVo.SelectedWObject", $"{mailed.Database}!{mailed.DocNum}");
            int result = base.ExecuteCommand();
            ContextItems.RemoveByName("weldaVo.SelectedWObject");
            return result;
        }
    }
}
