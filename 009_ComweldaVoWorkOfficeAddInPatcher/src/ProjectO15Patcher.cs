using System;
using System.IO;
using Microsoft.Office.Interop.MSProject;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>Project's file types, save as, PDF/XPS export and closing; Project's commands act on the active project.</summary>
    internal static class ProjectO15Patcher
    {
        internal static readonly Tuple<string, int>[] NativeTypes = { Tuple.Create("mpp", 0), Tuple.Create("mpt", 1) };

        internal static readonly Tuple<string, int>[] OtherTypes = { Tuple.Create("pdf", -1), Tuple.Create("xps", -1) };

        /// <summary>Makes the project the active one (opening an open project activates it).</summary>
        private static void Activate(Application app, Project project)
        {
            if (!ReferenceEquals(app.ActiveProject, project))
                app.Projects.Open(project.FullName);
        }

        internal static void SaveAs(Application app, Project project, string fileName)
        {
            Activate(app, project);
            app.FileSaveAs(fileName);
        }

        internal static bool SaveAsFixedFormat(Application app, Project project, IExportAsFixedFormatParams exportParams)
        {
            string output = exportParams.OutputFileName;
            FileUtil.EnsureDirectoryExists(output, true);
            Activate(app, project);
            app.DocumentExport(output, string.Equals(Path.GetExtension(output), ".xps", StringComparison.OrdinalIgnoreCase) ? PjDocExportType.pjXPS : PjDocExportType.pjPDF);
            return FileUtil.FileExists(output) == 1;
        }

        /// <summary>Closes every open project, saving each one's changes.</summary>
        internal static void CloseAllFiles(Application app)
        {
            for (int count = app.Projects.Count; count > 0 && app.ActiveProject != null; count--)
                app.FileClose(true);
        }
    }
}
