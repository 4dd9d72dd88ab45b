/*
 * Presents a server folder, folder shortcut or category as a container in a file-picker grid, and
 * loads its children on demand. The constructor wraps the incoming object in a shortcut or folder
 * wrapper, and the WObject setter keeps _wObject, _oFolder and NonShortCutName in step.
 * GetChildren builds column lists and filters, then asks the workspace agent for children in one
 * of three ways: by category, by shortcut target, or by the folder itself. It records the JSON
 * response and turns each returned item into a workspace, folder, email or document entry in
 * _listItems. Path is fetched from the folder agent once and cached, and Parent is looked up
 * within it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwObjects;
using weldaVo.Utilities;

using System.Windows.Input;
using System.Web;
namespace weldaVo.iwFilePicker.DataGrid
{
	public class CFilePickerFolder : CFilePickerContainer, IFilePickerFolder
	{
		weldaVo.IWInterfaces.IWObject _wObject;
		weldaVo.IWInterfaces.IWFolder _oFolder;
		IFilePickerContainer _parent;
		IFilePickerContainer[] _path;
		readonly IWRestAgency _agency;
		IWWeldaVoServer _serverInstance;
		/// <summary>
		/// Column keys reported as filterable through FilterableColumns. Only custom21 to custom24
		/// have from/to/relative variants, matching the relative mappings in TransformFilter.
		/// </summary>
		readonly HashSet<string> _supportedFilterableColumns =
			new HashSet<string>() { "checked_out", "create_date", "create_date_from", "create_date_to", "edit_date", "edit_date_from", "edit_date_to", "sent_date", "sent_date_from", "sent_date_to", "received_date", "received_date_from", "received_date_to", "sender", "recipient", "cc", "bcc", "author", "last_user", "operator", "class", "subclass", "type", "has_attachment", "custom1", "custom2", "custom3", "custom4", "custom5", "custom6", "custom7", "custom8", "custom9", "custom10", "custom11", "custom12", "custom13", "custom14", "custom15", "custom16", "custom17", "custom18", "custom19", "custom20", "custom21", "custom21_from", "custom21_to", "custom21_relative", "custom22", "custom22_from", "custom22_to", "custom22_relative", "custom23", "custom23_from", "custom23_to", "custom23_relative", "custom24", "custom24_from", "custom24_to", "custom24_relative", "custom25", "custom26", "custom27", "custom28", "custom29", "custom30" };
		/// <summary>
		/// Read once from the wrapper in the constructor. Name returns it, and its setter throws.
		/// </summary>
		readonly string _name = string.Empty;
		public CFilePickerFolder(weldaVo.IWInterfaces.IWRestAgency agency, IWWeldaVoServer serverInstance, weldaVo.IWInterfaces.IWObject oWObject)
		{
			_agency = agency;
			_serverInstance = serverInstance;
			// The setter runs here on the raw object and again below on the wrapper. The wrapper
			// assigned below replaces whatever the setter put in _oFolder.
			WObject = oWObject ?? throw new ArgumentNullException(nameof(oWObject));
			if (oWObject is IWFolderShortcut folderShortcut)
			{
				_oFolder = new WFolderShortcutWrapper(folderShortcut, _serverInstance);
				IsShortCut = true;
			}
			else
			{
				_oFolder = new WFolderWrapper(oWObject as IWFolder, _serverInstance);
			}
			_name = _oFolder.Name;
			// Makes WObject and _oFolder the same wrapper instance, and recomputes NonShortCutName
			// from the wrapper.
			WObject = _oFolder;
			DefaultFilters = FilterFunctions.GetFolderDefaultFilters();
			FilterableColumns = _supportedFilterableColumns;
		}
		public string Owner { get { return _oFolder.Owner; } set { _oFolder.Owner = value; } }
		public string EMail { get { return _oFolder.FullEmail; } set { throw new NotImplementedException(); } }
		public string WorkspaceId => _oFolder.Workspace_ID;
		public override string Name { get { return _name; } set { throw new NotImplementedException(); } }
		public string WorkspaceName { get { return _oFolder.Workspace_Name; } set { throw new NotImplementedException(); } }
		public override weldaVo.IWInterfaces.IWObject WObject
		{
			get { return _wObject; }
			set
			{
				_wObject = value;
				// Any value that is not an IWFolder leaves _oFolder null. ViewType and IsCategory
				// guard against that, but most other members dereference it directly.
				_oFolder = value as weldaVo.IWInterfaces.IWFolder;
				if (value == null)
				{
					NonShortCutName = string.Empty;
				}
				else if (value is weldaVo.IWInterfaces.IWFolderShortcut shortcut)
				{
					NonShortCutName = shortcut.Name;
				}
				else if (value is IWFolder folder)
				{
					NonShortCutName = folder.Name;
				}
				else
				{
					NonShortCutName = string.Empty;
				}
			}
		}
		public override IFilePickerContainer Parent
		{
			get
			{
				if (_parent != null)
				{
					return _parent;
				}
				// Parent_ID is matched against the IDs in Path, ignoring case. A null result is
				// not stored, so the search runs again on the next read.
				_parent = Path.FirstOrDefault(folder => string.Equals(folder.WObject.ID, _oFolder.Parent_ID, StringComparison.OrdinalIgnoreCase));
				return _parent;
			}
		}
		public override List<Dictionary<string, object>> GetRawObjectFieldData()
		{
			return GetRawObjectFieldDataWithNoResult();
		}
		public override string ImageKey
		{
			get
			{
				// Type names are compared ignoring case, so "Category" yields "imCategory". A null
				// or unmatched type falls through to "imFolder". The setter discards assignments.
				if (string.Compare(_oFolder.Folder_Type, "category", true) == 0) // case insensitive
					return "imCategory";
				else if (string.Compare(_oFolder.Folder_Type, "tab", true) == 0) // case insensitive
					return "imTab";
				else if (string.Compare(_oFolder.Folder_Type, "Search", true) == 0) // case insensitive
					return "imSearch";

				return "imFolder";
			}
			set{}
		}
		public override string Author { get { return string.Empty; } set { throw new NotImplementedException(); } }
		public override string Description { get { return _oFolder.Description; } set { throw new NotImplementedException(); } }
		public override DateTime? CreatedDate { get { return null; } set { throw new NotImplementedException(); } }
		public override DateTime ModifiedDate { get { return _oFolder.EditDate; } set { throw new NotImplementedException(); } }
		public override void GetChildren()
		{
			try
			{
				var agent = _agency.WorkspaceAgent;
				IWObject[] folders;
				// Folder columns are the folder profile mapping keys. parent_id and folder_type
				// are appended when absent, so returned folders carry their parent link and type.
				List<string> workspaceColumns = MasterProfileMapping.SFolderProfileMapping.Select(item => item.Key).ToList();
				if (!workspaceColumns.Contains("parent_id")) {
					workspaceColumns.Add("parent_id");
				}
				if (!workspaceColumns.Contains("folder_type")) {
					workspaceColumns.Add("folder_type");
				}
				// Document columns skip InvalidDocumentColumns and the two workspace fields.
				// Remove does nothing if a key is absent.
				List<string> documentColumns = (from item
												 in MasterProfileMapping.SDocumentProfileMapping
												 where !InvalidDocumentColumns.Contains(item.Key)
												 select item.Key).ToList();
				documentColumns.Remove("workspace_id");
				documentColumns.Remove("workspace_name");
				Dictionary<string, object>? filters = FilterFunctions.TransformFilters(SelectedFilters);
				// A folder with an email address (FullEmail) turns conversation grouping off in
				// the request.
				if (!string.IsNullOrEmpty(EMail))
				{
					filters["group_by_conversation"] = false;
				}
				if (filters.ContainsKey("libraries"))
				{
					filters.Remove("libraries");
				}

				// Categories use a separate call that takes the login user ID and a query built
				// from SelectedFilters, not the transformed dictionary. Overflow is left unchanged
				// in this branch.
				if (string.Equals(_oFolder.Folder_Type, "category", StringComparison.OrdinalIgnoreCase)) // case insensitive
				{
					folders = agent.GetCategoryChildren(_oFolder.Database, _serverInstance.LoginUserID, _oFolder.ID, FilterFunctions.GetFilterQuery(SelectedFilters));
					ResponseAsJson = agent.ResponseAsJson;
				}
				else
				{
					// A shortcut's children are read from its target database and target ID rather
					// than the shortcut's own.
					if (_oFolder is IWFolderShortcut folderShortcut)
					{
						folders = agent.GetFolderChildren(folderShortcut.TargetDatabase, folderShortcut.TargetID, filters, Limit, out bool overflow, workspaceColumns, documentColumns);
						ResponseAsJson = agent.ResponseAsJson;
						Overflow = overflow;
					}
					else
					{
						folders = agent.GetFolderChildren(_oFolder.Database, _oFolder.ID, filters, Limit, out bool overflow, workspaceColumns, documentColumns);
						ResponseAsJson = agent.ResponseAsJson;
						Overflow = overflow;
					}
				}
				// Appends the converted items to _listItems.
				GetFolderListItems(folders);
			}
			catch (Exception ex)
			{
				// Any failure is logged and swallowed. Callers see no error, and _listItems keeps
				// whatever was added before the exception.
				Log.PublishException(ExceptionType.Error, ex);
			}
		}
		private void GetFolderListItems(IWObject[] folderArray)
		{
			if (folderArray == null)
			{
				return;
			}
			for (int i = 0; i < folderArray.Length; i++)
			{
				if (folderArray[i].ID == null)
				{
					continue;
				}

				// Workspace types are tested before the interface checks, so a workspace object
				// that is also an IWFolder becomes a CFilePickerWorkspace. Items with a null ID,
				// or matching none of the four cases, are skipped.
				if ((int)folderArray[i].ObjectType == (int)WSTypes.WST_WORKSPACE || folderArray[i].ObjectType == WSTypes.OLD_WORKSPACE_OBJECT)
				{
					CFilePickerWorkspace oWOrkspaceObject = new CFilePickerWorkspace(_serverInstance, folderArray[i]);
					_listItems.Add(oWOrkspaceObject);
				}
				else if (folderArray[i] is IWFolder folderItem)
				{
					CFilePickerFolder oFolderObject = new CFilePickerFolder(_agency, _serverInstance, folderItem);
					_listItems.Add(oFolderObject);
				}
				else if (folderArray[i] is IWEmail emailItem)
				{
					CFilePickerEMail oEmailObject = new CFilePickerEMail(_serverInstance, emailItem);
					_listItems.Add(oEmailObject);
				}
				else if (folderArray[i] is IWDocument docItem)
				{
					CFilePickerDocument oDocObject = new CFilePickerDocument(_serverInstance, docItem);
					_listItems.Add(oDocObject);
				}
			}
		}
		/// <summary>
		/// Columns are image, name, workspace name and author, with localized headers.
		/// CFilePickerGridColumn leaves its properties unset for any value key that
		/// CFilePickerGridColumns does not know.
		/// </summary>
		public override IFilePickerGridColumn[] GetColumns()
		{
			return new List<IFilePickerGridColumn>
			{
				new CFilePickerGridColumn("ImageKey", "ImageKey", DataGridColumnType.Image),
				new CFilePickerGridColumn(LocalizableResources.NATIVE_FILE_PICKER_NAMELABEL, "name", DataGridColumnType.Text),
				new CFilePickerGridColumn(LocalizableResources.NATIVE_FILE_PICKER_WORKSPACE_NAME, "workspacename", DataGridColumnType.Text),
				new CFilePickerGridColumn(LocalizableResources.NATIVE_FILE_PICKER_AUTHOR_LABEL, "author", DataGridColumnType.Text),
			}.ToArray();
		}
		/// <summary>
		/// Mutates and returns the same filter instance. For a description filter, the column label
		/// comes from the server captions, falling back to the existing ColumnName when Captions or
		/// the label is null. Custom21 to custom24 map to their relative variants, and every other
		/// filter type passes through unchanged.
		/// </summary>
		public override IFilterProperty TransformFilter(IFilterProperty filter)
		{
			switch (filter.FilterType)
			{
				case FilterType.imProfileDescription:
					filter.ControlCenterProperty = new[] { "name" };
					filter.ColumnBasedFilterJsonValueId = "name";
					filter.ColumnName = _serverInstance.Captions?.GetLabelByID(filter.ProfileAttributeID, null) ?? filter.ColumnName;
					break;
				case FilterType.imProfileEmailFrom:
					filter.ControlCenterProperty = new[] { "sender" };
					filter.ColumnBasedFilterJsonValueId = "from";
					break;
				case FilterType.imProfileEmailTo:
					filter.ControlCenterProperty = new[] { "recipient" };
					filter.ColumnBasedFilterJsonValueId = "to";
					break;
				case FilterType.imProfileCustom21:
					filter.ControlCenterProperty = new[] { "custom21_relative" };
					break;
				case FilterType.imProfileCustom22:
					filter.ControlCenterProperty = new[] { "custom22_relative" };
					break;
				case FilterType.imProfileCustom23:
					filter.ControlCenterProperty = new[] { "custom23_relative" };
					break;
				case FilterType.imProfileCustom24:
					filter.ControlCenterProperty = new[] { "custom24_relative" };
					break;
				default:
					break;
			}
			return filter;
		}
		public string ViewType
		{
			get
			{
				if (_oFolder != null)
					return _oFolder.View_Type;
				else
					return string.Empty;
			}
		}
		/// <summary>
		/// The match here is exact, so a Folder_Type of "Category" is false here, even though
		/// ImageKey and GetChildren ignore case.
		/// </summary>
		public bool IsCategory => _oFolder != null && !string.IsNullOrEmpty(_oFolder.Folder_Type) && _oFolder.Folder_Type == "category";
		public string DefaultSecurity => _oFolder.DefaultSecurity;
		public string FolderType => _oFolder.Folder_Type;
		public override IFilePickerContainer[] Path
		{
			get
			{
				if (_path != null)
				{
					return _path;
				}
				// A null server instance or agency gives an empty array. That empty array is
				// cached like any other result, so the agent is not asked again.
				IWFolder[]? folderPath = GetFolderPath();
				_path = (folderPath == null)
					? Array.Empty<IFilePickerContainer>()
					: ConvertToContainers(folderPath);
				return _path;
			}
		}
		private IWFolder[]? GetFolderPath()
		{
			return _serverInstance?.RestAgency?.FolderAgent.GetFolderPath(WObject);
		}
		private IFilePickerContainer[] ConvertToContainers(IWFolder[] folders)
		{
			if (folders == null || folders.Length == 0)
			{
				return Array.Empty<IFilePickerContainer>();
			}
			// Keeps the agent's order and drops any entry CreateContainer cannot map.
			return folders.Select(CreateContainer)
						  .Where(container => container != null)
						  .ToArray();
		}
		private IFilePickerContainer CreateContainer(IWFolder folder)
		{
			// Only OLD_WORKSPACE_OBJECT and WST_FOLDER produce containers. Unlike
			// GetFolderListItems, WST_WORKSPACE maps to null here and is filtered out.
			switch (folder.ObjectType)
			{
				case WSTypes.OLD_WORKSPACE_OBJECT:
					return new CFilePickerWorkspace(_serverInstance, folder);
				case WSTypes.WST_FOLDER:
					return new CFilePickerFolder(_agency, _serverInstance, folder);
				default:
					return null;
			}
		}
		public bool IncludeEmailFilter => true;
	}
}
