/*
 * Builds a single-path chain of Folder nodes, from a database root down through each folder added.
 * The first AddFolder call creates the root. For a workspace with the configured custom tab
 * enabled and a non-empty custom value, it also inserts a client node before the workspace. Each
 * later call walks down first children to the deepest node and hangs the new folder there, so
 * callers must add folders from outermost to innermost.
 */
using weldaVo.iwFilePicker.DataService;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.DisplayLocation
{
    [ExcludeFromCodeCoverage]
    public class Folder
    {
        private Folder _rootFolder;
        /// <summary>
        /// When the custom tab is enabled, this must be a key in both tables below; otherwise the
        /// lookups in AddToRootFolder throw.
        /// </summary>
        private readonly string _customTable;
        private readonly bool _isCustomTabEnable;

        /// <summary>
        /// Maps the configured name to the attribute holding the custom value. Both this table and
        /// the next list the same fourteen keys: custom1 to custom12, custom29 and custom30.
        /// </summary>
        private static readonly Dictionary<string, WSProfileAttributeID> CustomTabMetadataField =
            new Dictionary<string, WSProfileAttributeID>
            {
                {"custom1", WSProfileAttributeID.imProfileCustom1},
                {"custom2", WSProfileAttributeID.imProfileCustom2},
                {"custom3", WSProfileAttributeID.imProfileCustom3},
                {"custom4", WSProfileAttributeID.imProfileCustom4},
                {"custom5", WSProfileAttributeID.imProfileCustom5},
                {"custom6", WSProfileAttributeID.imProfileCustom6},
                {"custom7", WSProfileAttributeID.imProfileCustom7},
                {"custom8", WSProfileAttributeID.imProfileCustom8},
                {"custom9", WSProfileAttributeID.imProfileCustom9},
                {"custom10", WSProfileAttributeID.imProfileCustom10},
                {"custom11", WSProfileAttributeID.imProfileCustom11},
                {"custom12", WSProfileAttributeID.imProfileCustom12},
                {"custom29", WSProfileAttributeID.imProfileCustom29},
                {"custom30", WSProfileAttributeID.imProfileCustom30}
            };

        private static readonly Dictionary<string, WSProfileAttributeID> CustomTabMetadataDescription =
            new Dictionary<string, WSProfileAttributeID>
            {
                {"custom1", WSProfileAttributeID.imProfileCustom1Description},
                {"custom2", WSProfileAttributeID.imProfileCustom2Description},
                {"custom3", WSProfileAttributeID.imProfileCustom3Description},
                {"custom4", WSProfileAttributeID.imProfileCustom4Description},
                {"custom5", WSProfileAttributeID.imProfileCustom5Description},
                {"custom6", WSProfileAttributeID.imProfileCustom6Description},
                {"custom7", WSProfileAttributeID.imProfileCustom7Description},
                {"custom8", WSProfileAttributeID.imProfileCustom8Description},
                {"custom9", WSProfileAttributeID.imProfileCustom9Description},
                {"custom10", WSProfileAttributeID.imProfileCustom10Description},
                {"custom11", WSProfileAttributeID.imProfileCustom11Description},
                {"custom12", WSProfileAttributeID.imProfileCustom12Description},
                {"custom29", WSProfileAttributeID.imProfileCustom29Description},
                {"custom30", WSProfileAttributeID.imProfileCustom30Description}
            };

        /// <summary>
        /// Nodes created inside this class run this constructor too, but only the object whose
        /// AddFolder is called uses the two values.
        /// </summary>
        public Folder()
        {
            FilePickerConfiguration filePickerConfiguration = new FilePickerConfiguration();
            _customTable = filePickerConfiguration.CustomTabMetadataField;
            _isCustomTabEnable = filePickerConfiguration.IsCustomTabEnabled;
        }

        /// <summary>
        /// Example with the custom tab off: adding a workspace, then folder A, then folder B, gives
        /// the chain database → workspace → A → B.
        /// </summary>
        public void AddFolder(IWFolder ifolder)
        {
            if (_rootFolder == null)
            {
                AddToRootFolder(ifolder);
            }
            else
            {
                // AddToRootFolder always gives the root exactly one child, so index 0 exists.
                var folder = _rootFolder.SubFolders[0];

                while (folder.HasChildren)
                {
                    folder = folder.SubFolders[0];
                }

                // The deepest node's list is replaced rather than appended to. It is empty here,
                // because new nodes start with an empty list.
                folder.SubFolders = AddFolderChild(ifolder);
                // Without this flag, the next call's walk would stop one level higher and replace
                // this folder.
                folder.HasChildren = true;
            }
        }

        private void AddToRootFolder(IWFolder wFolder)
        {
            _rootFolder = CreateRootFolder(wFolder);

            if (wFolder is IWWorkspace workspace)
            {
                if (_isCustomTabEnable)
                {
                    workspace = GetWorkspaceWithProperties(workspace);
                    // ?. turns a missing attribute into null, which the checks below treat like an
                    // empty value.
                    string field = workspace.GetAttributeValueByID(CustomTabMetadataField[_customTable])?.ToString();
                    string description = workspace.GetAttributeValueByID(CustomTabMetadataDescription[_customTable])?.ToString();

                    // With a custom value, the root gets a client node. The recursive AddFolder
                    // then sees _rootFolder set, walks to that client and adds the workspace
                    // beneath it.
                    _rootFolder.SubFolders = !string.IsNullOrEmpty(field) ?
                        AddClient(workspace.Database, field, description) :
                        AddFolderChild(workspace);

                    if (!string.IsNullOrEmpty(field))
                    {
                        AddFolder(workspace);
                    }
                }
                else
                {
                    _rootFolder.SubFolders = AddFolderChild(workspace);
                }
            }
            else
            {
                _rootFolder.SubFolders = AddFolderChild(wFolder);
            }
        }

        private static Folder CreateRootFolder(IWFolder wFolder)
        {
            return new Folder
            {
                FolderId = new WObject(wFolder.Database, wFolder.ServerName),
                IsHead = true,
                FolderName = wFolder.Database,
                HasChildren = true,
                ImagePath = "../images/Database24.png",
                ToggleHorizontalDisplay = "../images/ChevronRightMed.png",
                ToggleVerticalDisplay = "../images/ChevronDownMed.png"
            };
        }

        /// <summary>
        /// Re-reads the workspace's properties through the server's workspace agent, except when
        /// the field is custom1 on a cloud connection. Because || short-circuits, the IWConnector
        /// cast is only evaluated for custom1.
        /// </summary>
        private IWWorkspace GetWorkspaceWithProperties(IWWorkspace workspace)
        {
            if (_customTable != "custom1" || !((IWConnector)workspace.Server).CloudWeldaVo)
            {
                workspace = workspace.Server.RestAgency.WorkspaceAgent.GetWorkspaceProperties(workspace);
            }
            return workspace;
        }

        /// <summary>
        /// Shows the description, or the ID when the description is null; an empty description
        /// stays blank.
        /// </summary>
        private static List<Folder> AddClient(string database, string id, string description)
        {
            return new List<Folder>
            {
                new Folder
                {
                    FolderId = new WClient
                    {
                        Database = database,
                        ID = id,
                        Description = description
                    },
                    FolderName = description ?? id,
                    SubFolders = new List<Folder>(),
                    ImagePath = "../images/Client24.png",
                    NodeSeparator = @"\"
                }
            };
        }

        /// <summary>
        /// HasChildren stays false, so AddFolder's walk stops at this node until something is added
        /// beneath it.
        /// </summary>
        private List<Folder> AddFolderChild(IWFolder ifolder)
        {
            return new List<Folder>
            {
                new Folder
                {
                    FolderId = ifolder,
                    FolderName = ifolder.Name,
                    SubFolders = new List<Folder>(),
                    ImagePath = GetImagePath(ifolder),
                    NodeSeparator = @"\"
                }
            };
        }

        /// <summary>
        /// Types not listed below get an empty path. Custom folders get the category icon only when
        /// Folder_Type is exactly "category", matching case.
        /// </summary>
        private static string GetImagePath(IWFolder folder)
        {
            var path = "";
            switch (folder.WSType)
            {
                case WSTypes.WST_WORKSPACE:
                    path = "../images/Matter.png";
                    break;
                case WSTypes.WST_FOLDER: //Regular folder
                    path = "../images/Folder.png";
                    break;
                case WSTypes.CustomFolder: // Custom Folder
                    if (folder.Folder_Type == "category")
                    {
                        path = "../images/Categories24.png";
                    }
                    else
                    {
                        path = "../images/TabFolder24.png";
                    }
                    break;
                case WSTypes.WST_Client: // Client folder
                    path = "../images/Client24.png";
                    break;
            }

            return path;
        }

        /// <summary>
        /// Null until AddFolder has been called once.
        /// </summary>
        public Folder RootFolder
        {
            get { return _rootFolder; }
        }

        public IList<Folder> SubFolders { get; private set; }
        public IWObject FolderId { get; private set; }
        public bool HasChildren { get; private set; }
        public bool IsHead { get; private set; }
        public string FolderName { get; private set; }
        public string ImagePath { get; private set; }
        public string ToggleHorizontalDisplay { get; private set; }

        /// <summary>
        /// The only property here that code outside this class can set.
        /// </summary>
        public string ToggleVerticalDisplay { get; set; }

        public string NodeSeparator { get; private set; }
    }

}
