/*
 * MAPI property tags: the high word is the property id and the low word its type. 0x0040 is
 * PT_SYSTIME for the two times, and 0x001F is PT_UNICODE for the strings.
 */
namespace dalveMex
{
    public static class MAPIProperties
    {
        public const uint PR_MESSAGE_DELIVERY_TIME = 0x0E060040;
        public const uint PR_CLIENT_SUBMIT_TIME = 0x00390040;
        public const uint PR_SENDER_NAME = 0x0C1A001F;
        public const uint PR_DISPLAY_CC_W = 0x0E03001F;
        public const uint PR_DISPLAY_BCC_W = 0x0E02001F;
        public const uint PR_SUBJECT_PREFIX_W = 0x003D001F;
        public const uint PR_SENDER_EMAIL_ADDRESS = 0x0C1F001F;
    }
}
