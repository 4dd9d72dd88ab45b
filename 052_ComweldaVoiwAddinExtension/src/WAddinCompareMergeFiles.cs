using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>Compare and combine: as compare, the other version's changes are combined into one document.</summary>
    public class WAddinCompareMergeFiles : WAddinCompareFiles
    {
        public override IWEnumAttemptFileOperation AttemptFileOperation => IWEnumAttemptFileOperation.WAddinCombineDocumentAttemptOp;
    }
}
