// Stand-in for the Project object model (Microsoft.Office.Interop.MSProject): the interfaces and events the add-in calls.
using System.Collections;

namespace Microsoft.Office.Interop.MSProject
{
	public delegate void _EProjectApp2_WindowActivateEventHandler(Window activatedWindow);
	public delegate void _EProjectApp2_WindowDeactivateEventHandler(Window deactivatedWindow);
	public delegate void _EProjectApp2_NewProjectEventHandler(Project pj);
	public delegate void _EProjectApp2_ProjectBeforeCloseEventHandler(Project pj, EventInfo Info);
	public delegate void _EProjectApp2_ProjectBeforePrintEventHandler(Project pj, EventInfo Info);
	public delegate void _EProjectApp2_ProjectBeforeSaveEventHandler(Project pj, bool SaveAsUi, EventInfo Info);
	public delegate void _EProjectApp2_ProjectAfterSaveEventHandler();
	public delegate void _EProjectApp2_ProjectOpenEventHandler(Project pj);

	/// <summary>
	/// The events Project raises to an add-in; the Connect class handles them with these signatures.
	/// </summary>
	public interface _EProjectApp2_Event
	{
		event _EProjectApp2_WindowActivateEventHandler WindowActivate;
		event _EProjectApp2_WindowDeactivateEventHandler WindowDeactivate;
		event _EProjectApp2_NewProjectEventHandler NewProject;
		event _EProjectApp2_ProjectBeforeCloseEventHandler ProjectBeforeClose;
		event _EProjectApp2_ProjectBeforePrintEventHandler ProjectBeforePrint;
		event _EProjectApp2_ProjectBeforeSaveEventHandler ProjectBeforeSave;
		event _EProjectApp2_ProjectAfterSaveEventHandler ProjectAfterSave;
		event _EProjectApp2_ProjectOpenEventHandler ProjectOpen;
	}

	public interface _MSProject
	{
		Project ActiveProject { get; }
		Window ActiveWindow { get; }
		string Name { get; }
		Projects Projects { get; }
		string Version { get; }
		bool Visible { get; set; }
		void DocumentExport(string FileName, PjDocExportType FileType = PjDocExportType.pjPDF, bool IncludeDocumentProperties = false, bool IncludeDocumentMarkup = false,
			bool ArchiveFormat = false, object FromDate = null, object ToDate = null);
		/// <summary>
		/// Project's FileClose takes a PjSaveType that defaults to prompting the user, plus a
		/// NoAuto flag; this stub takes one bool that defaults to false.
		/// </summary>
		void FileClose(bool save = false);
		void FileSave();
		/// <summary>
		/// Project's FileSaveAs has many optional arguments, such as format, backup and password;
		/// this stub accepts only the name.
		/// </summary>
		void FileSaveAs(string Name);
	}

	public enum PjDocExportType { pjPDF, pjXPS }

	public interface Application : _MSProject, _EProjectApp2_Event { }

	public interface Project
	{
		Application Application { get; }
		string FullName { get; }
		string Name { get; }
		string Path { get; }
		bool ReadOnly { get; }
		bool Saved { get; set; }
	}

	public interface Projects : IEnumerable
	{
		int Count { get; }
		Project Add();
		Project Open(string Name);
	}

	public interface Window
	{
		Application Application { get; }
		bool Visible { get; set; }
	}

	public interface EventInfo
	{
		bool Cancel { get; set; }
	}
}
