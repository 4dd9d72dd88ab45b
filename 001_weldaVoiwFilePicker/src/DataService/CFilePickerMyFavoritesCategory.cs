/*
 * Lists the children of a favorites category by asking the server's workspace agent for them and
 * turning each returned object into a picker item. A shortcut is kept only when its target
 * database matches one of the selected libraries, and it is wrapped as a workspace, document or
 * folder item according to its shortcut type. A sub-folder of category type becomes a nested
 * instance of this class, so the favorites tree can be walked one level at a time. Every other
 * returned object is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.DataGrid;

namespace weldaVo.iwFilePicker.DataService
{
    public class CFilePickerMyFavoritesCategory : CFilePickerFolder
    {
        private readonly IWWeldaVoServer   _server;
        private readonly IWObject   _wObject;

        /// <summary>
        /// The base constructor receives the arguments before these null checks run. Agency is not
        /// checked here, and children are fetched through the server's own RestAgency instead.
        /// </summary>
        public CFilePickerMyFavoritesCategory(IWRestAgency agency, IWWeldaVoServer serverInstance, IWObject oWObject)
            : base(agency, serverInstance, oWObject)
        {
            _server     = serverInstance ?? throw new ArgumentNullException(nameof(serverInstance));
            _wObject    = oWObject ?? throw new ArgumentNullException(nameof(oWObject));
        }

        /// <summary>
        /// Queries the server on every read, so two reads make two requests and can return
        /// different arrays.
        /// </summary>
        public override IFilePickerItem[] Children
        {
            get
            {
                var results = _server.RestAgency.WorkspaceAgent.GetMyFavoritesCategoryChildren(_wObject.Database, _wObject.ID);
                // Read right after the call that produced it, so it holds the response to this
                // children request.
                ResponseAsJson = _server.RestAgency.WorkspaceAgent.ResponseAsJson;

                var returnValue = new List<IFilePickerItem>();
                foreach (var wObject in results)
                {
                    switch (wObject)
                    {
                        case IWObjectShortcut wShortcut:
                            var shortcut = FiltereredShortcuts(wShortcut, SelectedLibraries);
                            if (shortcut == null)
                            {
                                continue;
                            }
                            returnValue.Add(shortcut);
                            break;
                        case IWFolder wFolder:
                            // Only folders of category type are kept, each becoming a nested
                            // favorites category built on the same server. Other folders are
                            // skipped.
                            if (wFolder.WSType == WSTypes.kWSCATEGORY)
                            {
                                returnValue.Add(new CFilePickerMyFavoritesCategory(_server.RestAgency, _server, wObject));
                            }
                            break;
                    }
                }
                return returnValue.ToArray();
            }
        }

        /// <summary>
        /// Returns null, which the caller treats as skip, when the shortcut fails the library
        /// filter or is not one of the three handled shortcut kinds.
        /// </summary>
        private IFilePickerItem FiltereredShortcuts(IWObjectShortcut wObject, HashSet<string> selectedLibraries)
        {
            // Each selected library is upper-cased and compared exactly with TargetDatabase. For
            // example, {"lib1"} keeps a shortcut whose TargetDatabase is "LIB1" but not one whose
            // TargetDatabase is "lib1". With an empty set, All is true, so every shortcut is
            // dropped.
            if (selectedLibraries.All(s => s.ToUpper() != wObject.TargetDatabase))
            {
                return null;
            }

            switch (wObject)
            {
                case IWWorkspaceShortcut wWorkspace:
                    return new CFilePickerWorkspace(_server, wWorkspace); //WorkSPace shortcut here

                case IWDocumentShortcut wDocument:
                    return new CFilePickerDocument(_server, wDocument); //Document shortcut here

                case IWFolderShortcut wFolder:
                    return new CFilePickerFolder(_server.RestAgency, _server, wFolder); //Folder shortcut here
            }
            return null;
        }

    }
}
