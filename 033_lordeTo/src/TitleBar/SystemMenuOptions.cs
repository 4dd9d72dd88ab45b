/*
 * Win32 system menu command identifiers, as carried by WM_SYSCOMMAND messages.
 */
namespace lordeTo.TitleBar
{
    internal enum SystemMenuOptions
    {
        SC_RESTORE = 0xF120,
        SC_MOVE = 0xF010,
        SC_SIZE = 0xF000,
        SC_MINIMIZE = 0xF020,
        SC_MAXIMIZE = 0xF030,
        SC_CLOSE = 0xF060,
    }
}
