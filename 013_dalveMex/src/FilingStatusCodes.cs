/*
 * StatusError is -1, so default(FilingStatusCodes) is StatusNone (0), ending at StatusSent (3).
 */
namespace dalveMex
{
    public enum FilingStatusCodes
    {
        StatusError = -1,
        StatusNone,
        StatusQueued,
        StatusFiled,
        StatusSent
    }
}
