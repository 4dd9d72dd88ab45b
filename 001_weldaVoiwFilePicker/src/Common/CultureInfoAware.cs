using System;
using System.Globalization;
using System.Threading;
using weldaVo.Utilities;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// While it lives, the thread's UI culture is the user's display language, so that the
    /// picker's resources come in that language; disposing it puts the previous culture back.
    /// </summary>
    public sealed class CultureInfoAware : IDisposable
    {
        private readonly CultureInfo _previous = Thread.CurrentThread.CurrentUICulture;

        public CultureInfoAware()
        {
            try
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(Locale.GetUserDefaultUILanguageName());
            }
            catch (CultureNotFoundException)
            {
            }
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = _previous;
        }
    }
}
