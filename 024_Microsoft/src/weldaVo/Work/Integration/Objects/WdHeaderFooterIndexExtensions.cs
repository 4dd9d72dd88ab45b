/*
 * Maps a Word header/footer index to its footer seek view or footer story type. Both methods map
 * to footer variants only, never headers, and throw on any index outside the three handled cases.
 */
using Microsoft.Office.Interop.Word;
using System;

namespace weldaVo.Work.Integration.Objects {
    public static class WdHeaderFooterIndexExtensions
    {
        /// <summary>
        /// Example: wdHeaderFooterFirstPage gives wdSeekFirstPageFooter, the view for moving into
        /// that footer.
        /// </summary>
        public static WdSeekView ToSeekView (this WdHeaderFooterIndex footerIndex)
        {
            switch (footerIndex) {
                case WdHeaderFooterIndex.wdHeaderFooterPrimary:
                    return WdSeekView.wdSeekPrimaryFooter;
                case WdHeaderFooterIndex.wdHeaderFooterFirstPage:
                    return WdSeekView.wdSeekFirstPageFooter;
                case WdHeaderFooterIndex.wdHeaderFooterEvenPages:
                    return WdSeekView.wdSeekEvenPagesFooter;
                default:
                    // Any other value, such as an undefined integer cast to the enum, throws.
                    throw new ArgumentOutOfRangeException ("footerIndex", footerIndex, "Unsupported footer index");
            }
        }

        /// <summary>
        /// The result has the WdStoryType that StoryRanges.Contains takes, so the two can be
        /// combined to test whether that footer story exists.
        /// </summary>
        public static WdStoryType ToStoryType (this WdHeaderFooterIndex footerIndex)
        {
            switch (footerIndex) {
                case WdHeaderFooterIndex.wdHeaderFooterPrimary:
                    return WdStoryType.wdPrimaryFooterStory;
                case WdHeaderFooterIndex.wdHeaderFooterFirstPage:
                    return WdStoryType.wdFirstPageFooterStory;
                case WdHeaderFooterIndex.wdHeaderFooterEvenPages:
                    return WdStoryType.wdEvenPagesFooterStory;
                default:
                    throw new ArgumentOutOfRangeException ("footerIndex", footerIndex, "Unsupported footer index");
            }
        }

    }
}
