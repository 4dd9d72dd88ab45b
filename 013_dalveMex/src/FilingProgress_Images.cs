/*
 * Numbers the filing progress images from 1, so default value 0 matches no member.
 */
namespace dalveMex
{
    public enum FilingProgress_Images
    {
        FilingProgressCollecting = 1,
        FilingProgressUpload,
        FilingProgressFiling,
        FilingProgressComplete_White,
        FilingProgressComplete_Grey,
        FilingProgressCreatingTasks,
    }
}
