using weldaVo.IWInterfaces;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Makes the wrapper of an open Office document, by its native object or by its name in an application.</summary>
    public static class WOfficeDocumentFactory
    {
        /// <summary>The wrapper of a Word document, workbook, presentation, drawing or project; null for anything else.</summary>
        public static IWOfficeDocument CreateOfficeDocument(object document, object application)
        {
            switch (document)
            {
                case Microsoft.Office.Interop.Word.Document doc:
                    return WWordDocument.CreateInstance(doc, application as Microsoft.Office.Interop.Word.Application);
                case Microsoft.Office.Interop.Excel.Workbook wb:
                    return WExcelDocument.CreateInstance(wb, application as Microsoft.Office.Interop.Excel.Application);
                case Microsoft.Office.Interop.PowerPoint.Presentation pres:
                    return WPowerPointDocument.CreateInstance(pres, application as Microsoft.Office.Interop.PowerPoint.Application);
                case Microsoft.Office.Interop.Visio.Document drawing:
                    return WVisioDocument.CreateInstance(drawing, application as Microsoft.Office.Interop.Visio.Application);
                case Microsoft.Office.Interop.MSProject.Project project:
                    return WProjectDocument.CreateInstance(project, application as Microsoft.Office.Interop.MSProject.Application);
                default:
                    return null;
            }
        }

        /// <summary>The wrapper of the file open in the application (protected view included when asked).</summary>
        public static IWOfficeDocument CreateOfficeDocument(IWOfficeApplication application, string fileName, bool includeProtectedFile)
        {
            return string.IsNullOrEmpty(fileName) ? null : application?.GetOfficeDocument(fileName, includeProtectedFile);
        }

        /// <summary>As CreateOfficeDocument, but the wrapper releases the native document on dispose.</summary>
        public static WOfficeDocument CreateComReleaseOfficeDocument(object document, object application)
        {
            switch (document)
            {
                case Microsoft.Office.Interop.Word.Document doc:
                    return (WOfficeDocument)WWordDocument.CreateComReleaseInstance(doc, application as Microsoft.Office.Interop.Word.Application);
                case Microsoft.Office.Interop.Excel.Workbook wb:
                    return (WOfficeDocument)WExcelDocument.CreateComReleaseInstance(wb, application as Microsoft.Office.Interop.Excel.Application);
                case Microsoft.Office.Interop.PowerPoint.Presentation pres:
                    return (WOfficeDocument)WPowerPointDocument.CreateComReleaseInstance(pres, application as Microsoft.Office.Interop.PowerPoint.Application);
                default:
                    return CreateOfficeDocument(document, application) as WOfficeDocument;
            }
        }

        /// <summary>The OLE link handler of the file open in the application, or null.</summary>
        public static IWOleLinkHandler CreateOleLinkHandler(IWOfficeApplication application, string fileName)
        {
            IWOfficeDocument doc = CreateOfficeDocument(application, fileName, false);
            if (doc is IWOleLinkHandler handler)
                return handler;
            doc?.Dispose();
            return null;
        }

        public static IWOleLinkHandler CreateOleLinkHandlerByNativeObjects(object document, object application)
        {
            IWOfficeDocument doc = CreateOfficeDocument(document, application);
            if (doc is IWOleLinkHandler handler)
                return handler;
            doc?.Dispose();
            return null;
        }
    }
}
