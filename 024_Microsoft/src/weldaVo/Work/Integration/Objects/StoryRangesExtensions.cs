/*
 * Extension method that reports whether a Word StoryRanges collection holds any range of the given
 * story type, scanning linearly.
 */
using Microsoft.Office.Interop.Word;

namespace weldaVo.Work.Integration.Objects
{
    public static class StoryRangesExtensions
    {
        public static bool Contains (this StoryRanges storyRanges, WdStoryType storyType)
        {
            foreach (object o in storyRanges) {
                Range range = (Range) o;
                if (range.StoryType == storyType)
                    return true;
            }

            // An empty collection yields false.
            return false;
        }

    }
}
