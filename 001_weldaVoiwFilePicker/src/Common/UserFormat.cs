namespace weldaVo.iwFilePicker.Common
{
    /// <summary>How a user is shown: id, full name, or both in either order.</summary>
    public static class UserFormat
    {
        public const int USER_ID_FULL_NAME = 0;
        public const int USER_ID = 1;
        public const int USER_FULL_NAME = 2;
        public const int USER_FULL_NAME_ID = 3;
    }
}
