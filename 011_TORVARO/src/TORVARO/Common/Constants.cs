/*
 * Length limits a stored database password must meet when it is read back.
 */
namespace TORVARO.Common
{
    public static class Constants
    {
        public const int MIN_PASSWORD_LENGTH = 6;
        public const int MAX_PASSWORD_LENGTH = 32;
    }
}
