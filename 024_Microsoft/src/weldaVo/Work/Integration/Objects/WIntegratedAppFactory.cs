using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Makes the wrapper of an Office application object, by its type or its process name.</summary>
    public static class WIntegratedAppFactory
    {
        private static readonly Dictionary<string, string> ProgIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "WINWORD", "Word.Application" }, { "EXCEL", "Excel.Application" }, { "POWERPNT", "PowerPoint.Application" },
            { "VISIO", "Visio.Application" }, { "WINPROJ", "MSProject.Application" }
        };

        /// <summary>The application the add-in was started in; stands for the running host where COM cannot find it.</summary>
        private static object _hostApplication;

        /// <summary>The wrapper of an Office application object; null for anything else.</summary>
        public static IWOfficeApplication CreateOfficeApplication(object app)
        {
            return Create(app, false, true);
        }

        /// <summary>
        /// The wrapper of the running application of an Office process (WINWORD, EXCEL, ...);
        /// comRelease makes the wrapper release it on dispose. Any other process name (such as a
        /// host that loads the add-in) gets the application the add-in was started in.
        /// </summary>
        public static IWOfficeApplication CreateOfficeApplicationByName(string processName, bool comRelease)
        {
            object app = null;
            if (!string.IsNullOrEmpty(processName) && ProgIds.TryGetValue(processName, out string progId))
            {
                try
                {
                    app = Marshal.GetActiveObject(progId);
                }
                catch (Exception ex)
                {
                    Log.Debug($"no running {progId}: {ex.Message}");
                }
            }
            return app != null ? Create(app, comRelease, false) : Create(_hostApplication, false, false);
        }

        private static IWOfficeApplication Create(object app, bool comRelease, bool remember)
        {
            IWOfficeApplication wrapper;
            switch (app)
            {
                case Microsoft.Office.Interop.Word.Application word:
                    wrapper = comRelease ? WWordApplication.CreateComReleaseInstance(word) : WWordApplication.CreateInstance(word);
                    break;
                case Microsoft.Office.Interop.Excel.Application excel:
                    wrapper = comRelease ? WExcelApplication.CreateComReleaseInstance(excel) : WExcelApplication.CreateInstance(excel);
                    break;
                case Microsoft.Office.Interop.PowerPoint.Application ppt:
                    wrapper = comRelease ? WPowerPointApplication.CreateComReleaseInstance(ppt) : WPowerPointApplication.CreateInstance(ppt);
                    break;
                case Microsoft.Office.Interop.Visio.Application visio:
                    wrapper = WVisioApplication.CreateInstance(visio);
                    break;
                case Microsoft.Office.Interop.MSProject.Application project:
                    wrapper = WProjectApplication.CreateInstance(project);
                    break;
                default:
                    return null;
            }
            if (remember)
                _hostApplication = app;
            return wrapper;
        }
    }
}
