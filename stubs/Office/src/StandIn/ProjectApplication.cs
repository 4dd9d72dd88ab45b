// Stand-in for the Project host (Microsoft.Office.Interop.MSProject.Application): project files on disk, windows, events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.MSProject;

namespace OfficeStandIn
{
	/// <summary>
	/// Project as the add-in sees it. FileSave, FileSaveAs and FileClose (Project's own commands)
	/// and opening projects raise the events Project raises; a host program or test drives it.
	/// </summary>
	public class ProjectApplication : Microsoft.Office.Interop.MSProject.Application
	{
		private readonly List<ProjectFile> _projects = new List<ProjectFile>();
		private ProjectFile _active;

		public event _EProjectApp2_WindowActivateEventHandler WindowActivate;
		public event _EProjectApp2_WindowDeactivateEventHandler WindowDeactivate;
		public event _EProjectApp2_NewProjectEventHandler NewProject;
		public event _EProjectApp2_ProjectBeforeCloseEventHandler ProjectBeforeClose;
		public event _EProjectApp2_ProjectBeforePrintEventHandler ProjectBeforePrint;
		public event _EProjectApp2_ProjectBeforeSaveEventHandler ProjectBeforeSave;
		public event _EProjectApp2_ProjectAfterSaveEventHandler ProjectAfterSave;
		public event _EProjectApp2_ProjectOpenEventHandler ProjectOpen;

		public string Name => "Microsoft Project";
		/// <summary>
		/// This stub always gives a fixed version, while Project reports the version that is
		/// installed.
		/// </summary>
		public string Version => "16.0";
		public bool Visible { get; set; } = true;
		public Project ActiveProject => _active;
		public Microsoft.Office.Interop.MSProject.Window ActiveWindow => _active?.Window;
		public Projects Projects => new ProjectList(this);

		/// <summary>Raises ProjectBeforePrint as printing a project does; true when no handler cancelled it.</summary>
		public bool RaiseProjectBeforePrint(Project project)
		{
			var info = new Info();
			ProjectBeforePrint?.Invoke(project, info);
			return !info.Cancel;
		}

		/// <summary>Saves the active project to its file (ProjectBeforeSave, then ProjectAfterSave).</summary>
		public void FileSave()
		{
			Save(_active.FullName, false);
		}

		/// <summary>Writes the active project's text as PDF or XPS.</summary>
		public void DocumentExport(string FileName, PjDocExportType FileType = PjDocExportType.pjPDF, bool IncludeDocumentProperties = false, bool IncludeDocumentMarkup = false,
			bool ArchiveFormat = false, object FromDate = null, object ToDate = null)
		{
			// This stub exports the project's plain text lines, paged, and ignores
			// IncludeDocumentProperties, IncludeDocumentMarkup, ArchiveFormat, FromDate and
			// ToDate. Project exports its view and uses those arguments to include document
			// properties and markup, to write PDF/A, and to limit the date range.
			List<List<string>> pages = FixedFormat.Paginate(_active.TextLines);
			if (FileType == PjDocExportType.pjXPS)
				FixedFormat.WriteXps(FileName, pages, null);
			else
				FixedFormat.WritePdf(FileName, pages, null);
		}

		public void FileSaveAs(string Name)
		{
			Save(System.IO.Path.GetFullPath(Name), true);
		}

		/// <summary>Closes the active project unless a ProjectBeforeClose handler cancels; save writes it first.</summary>
		public void FileClose(bool save = false)
		{
			ProjectFile project = _active;
			var info = new Info();
			ProjectBeforeClose?.Invoke(project, info);
			if (info.Cancel)
				return;
			if (save && !project.Saved)
				FileSave();
			_projects.Remove(project);
			SetActive(_projects.LastOrDefault());
		}

		private void Save(string path, bool saveAsUi)
		{
			var info = new Info();
			ProjectBeforeSave?.Invoke(_active, saveAsUi, info);
			if (info.Cancel)
				return;
			_active.Write(path);
			ProjectAfterSave?.Invoke();
		}

		internal void SetActive(ProjectFile project)
		{
			if (_active == project)
				return;
			if (_active != null)
				WindowDeactivate?.Invoke(_active.Window);
			_active = project;
			if (project != null)
				WindowActivate?.Invoke(project.Window);
		}

		private class Info : EventInfo
		{
			public bool Cancel { get; set; }
		}

		private class ProjectList : Projects
		{
			private readonly ProjectApplication _app;

			public ProjectList(ProjectApplication app)
			{
				_app = app;
			}

			public int Count => _app._projects.Count;
			public IEnumerator GetEnumerator() => _app._projects.ToList().GetEnumerator();

			public Project Add()
			{
				var project = new ProjectFile(_app, null);
				_app._projects.Add(project);
				_app.NewProject?.Invoke(project);
				_app.SetActive(project);
				return project;
			}

			public Project Open(string Name)
			{
				string fullName = System.IO.Path.GetFullPath(Name);
				ProjectFile project = _app._projects.FirstOrDefault(p => string.Equals(p.FullName, fullName, StringComparison.OrdinalIgnoreCase));
				if (project == null)
				{
					project = new ProjectFile(_app, fullName);
					_app._projects.Add(project);
					_app.ProjectOpen?.Invoke(project);
				}
				_app.SetActive(project);
				return project;
			}
		}
	}

	/// <summary>A project kept in its file, with its one window.</summary>
	public class ProjectFile : HostDocument, Project
	{
		private readonly ProjectApplication _app;
		internal readonly ProjectWindow Window;

		internal ProjectFile(ProjectApplication app, string fullName)
			: base(fullName, "Project", false)
		{
			_app = app;
			Window = new ProjectWindow(app);
		}

		public Microsoft.Office.Interop.MSProject.Application Application => _app;
		public bool ReadOnly => IsReadOnly;

		internal void Write(string path)
		{
			WriteTo(path);
		}
	}

	public class ProjectWindow : Microsoft.Office.Interop.MSProject.Window
	{
		internal ProjectWindow(ProjectApplication app)
		{
			Application = app;
		}

		public Microsoft.Office.Interop.MSProject.Application Application { get; }
		public bool Visible { get; set; } = true;
	}
}
