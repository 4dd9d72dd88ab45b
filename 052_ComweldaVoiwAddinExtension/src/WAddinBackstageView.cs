/*
 * Keeps one list of objects for the current filter, read from the local work folder or from the
 * server, and answers the backstage's per-control callbacks from it. Item controls map to list
 * entries by the number after ItemPrefix, counted from 1. UpdateOpenMenu must fill the list before
 * those callbacks can return entries. The filter last given is remembered, so ExecuteCommand and
 * the invalidate calls reread the same view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The backstage Open page ("weldaVo.BackstageViewOpenMenu"): the list of the view the filter
    /// selects (the user's recent documents, all or the latest ten, their recent matters, or the
    /// local copies when offline), one backstage item per entry ("grpBoxWOpen.Recent.IMG.Open&lt;n&gt;",
    /// from 1); choosing an item opens it (a document) through "weldaVo.BSWorkSiteOpen", and a
    /// backstage button runs the command of its own ID.
    /// </summary>
    public class WAddinBackstageView : WAddinCommand, IWAddinBackstageView
    {
        public const string ItemPrefix = "grpBoxWOpen.Recent.IMG.Open";
        /// <summary>
        /// Cap for the LIMITED filters: only the first ten entries, in the server's order, are
        /// listed.
        /// </summary>
        private const int LimitedCount = 10;
        private readonly List<IWObject> _items = new List<IWObject>();
        /// <summary>
        /// None until a filter is given; None falls to the default case, so the first read lists
        /// recent documents.
        /// </summary>
        private IWEnumBackStageViewFilter _filter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None;

        protected override int ExecuteCommand()
        {
            UpdateOpenMenu(_filter);
            return 0;
        }

        /// <summary>Reads the list of the filter's view.</summary>
        public void UpdateOpenMenu(IWEnumBackStageViewFilter filter)
        {
            _filter = filter;
            // Cleared first, so an unreachable server or a filter with no list leaves no entries
            // from the previous view.
            _items.Clear();
            switch (filter)
            {
                case IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LOCAL:
                case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LOCAL:
                    // The local filters need no server: every file under the document root, in all
                    // subfolders and except .prf and .bak files, is mapped to its document record.
                    // Files without a record are dropped, and the rest are sorted newest first by
                    // the write time of the document's FilePath. Both local filters give this same
                    // list.
                    _items.AddRange(Directory.EnumerateFiles(SysWorkFolder.DocumentRoot, "*", SearchOption.AllDirectories)
                        .Where(f => !f.EndsWith(".prf", StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
                        .Select(WDocProfileManager.GetWDocumentFromPath).Where(d => d != null)
                        .OrderByDescending(d => File.GetLastWriteTimeUtc(d.FilePath)));
                    break;
                case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_ALL:
                case IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED:
                    // When Connect fails the list stays empty, so no item controls are shown.
                    if (Connect(Server))
                    {
                        // A null answer from the server is taken as no matters.
                        IEnumerable<IWObject> matters = Server.RestAgency.WorkspaceAgent.GetRecentWorkspaces(Server.LoginUserID, null) ?? new IWWorkspace[0];
                        _items.AddRange(filter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_MATTERS_LIMITED ? matters.Take(LimitedCount) : matters);
                    }
                    break;
                // These views have no list here; their item controls stay hidden.
                case IWEnumBackStageViewFilter.ENUM_VF_DOCUMENT_FOLDER:
                case IWEnumBackStageViewFilter.ENUM_OPEN_VF_FAVORITES:
                    break;
                default:
                    // Any other filter, including None and both recent-document filters, lists the
                    // user's recent documents from the server.
                    if (Connect(Server))
                    {
                        IEnumerable<IWObject> documents = Server.RestAgency.DocumentAgent.GetRecentDocuments(new Dictionary<string, object>()) ?? new IWDocument[0];
                        _items.AddRange(filter == IWEnumBackStageViewFilter.ENUM_VF_RECENT_DOCUMENTS_LIMITED ? documents.Take(LimitedCount) : documents);
                    }
                    break;
            }
        }

        /// <summary>The ids of the listed objects, comma-separated.</summary>
        public string GetSelectedObjectIds() => string.Join(",", _items.Select(i => i.ID));

        private IWObject Item(string controlId)
        {
            // Returns null for ids without the prefix or without a number after it. For
            // "grpBoxWOpen.Recent.IMG.Open3" the index is 3, which maps to _items[2].
            if (controlId == null || !controlId.StartsWith(ItemPrefix, StringComparison.Ordinal) || !int.TryParse(controlId.Substring(ItemPrefix.Length), out int index))
            {
                return null;
            }
            // Index 0, negatives and numbers past the list give null, so controls for unused slots
            // find no entry.
            return index >= 1 && index <= _items.Count ? _items[index - 1] : null;
        }

        /// <summary>
        /// A document shows its Description and a workspace its Name; anything else shows its ID. A
        /// null item gives null, so callers fall through to their own default.
        /// </summary>
        private static string NameOf(IWObject item) => (item as IWDocument)?.Description ?? (item as IWWorkspace)?.Name ?? item?.ID;

        /// <summary>The label of the backstage's own tab, group and buttons (the ribbon's labels for them); null for other ids.</summary>
        private static string LabelOf(string controlId)
        {
            switch (controlId)
            {
                case "weldaVo.BSTabWorkSite":
                    return LocalizableResources._WELDAVO_NORMAL;
                case "weldaVo.BSGroupWorkSite":
                    return LocalizableResources.LABEL_OPENSAVE;
                case "weldaVo.BSWorkSiteOpen":
                    return LocalizableResources.LABEL_IMAN_WORKSITESOPEN;
                case "weldaVo.BSWorkSiteSave":
                    return LocalizableResources.LABEL_IMAN_WORKSITESAVE;
                case "weldaVo.BSWorkSiteSaveAsVersion":
                    return LocalizableResources.LABEL_IMAN_WORKSITESAVEASVER;
                default:
                    return null;
            }
        }

        /// <summary>
        /// An item's name comes first, then the fixed label of a backstage control, else empty
        /// text, e.g. for an item slot with no entry.
        /// </summary>
        public string GetControlLabel(string controlId, IWEnumBackStageViewFilter filter) => NameOf(Item(controlId)) ?? LabelOf(controlId) ?? string.Empty;

        public bool GetControlEnabled(string controlId, IWEnumBackStageViewFilter filter) => true;

        /// <summary>
        /// An item slot is visible only while an entry sits at its index, so surplus slots hide
        /// after the list shrinks. Every other control is always visible.
        /// </summary>
        public bool GetControlVisible(string controlId, IWEnumBackStageViewFilter filter) => !controlId.StartsWith(ItemPrefix, StringComparison.Ordinal) || Item(controlId) != null;

        public string GetControlSupertip(string controlId, IWEnumBackStageViewFilter filter) => Item(controlId)?.ID ?? string.Empty;

        public string GetControlScreentip(string controlId, IWEnumBackStageViewFilter filter) => GetControlLabel(controlId, filter);

        public bool GetControlPressed(string controlId, IWEnumBackStageViewFilter filter) => false;

        /// <summary>
        /// Only documents give helper text, their local file path; workspaces and other controls
        /// get empty text.
        /// </summary>
        public string GetControlHelperText(string controlId, IWEnumBackStageViewFilter filter) => (Item(controlId) as IWDocument)?.FilePath ?? string.Empty;

        public object GetControlImage(string controlId, IWEnumBackStageViewFilter filter) => null;

        public void OnControlAction(string controlId, IWEnumBackStageViewFilter filter, out WAddinBackstageViewActionParams actionParams)
        {
            // Defaults, kept for workspace entries and empty slots: the action stays undefined.
            actionParams = new WAddinBackstageViewActionParams { ActionType = IWEnumBackstageViewActions.IW_BSVA_UNDEFINED, ActionId = string.Empty, WSType = WSTypes.WST_UNKNOWN };
            if (Item(controlId) is IWDocument document)
            {
                actionParams.ActionType = IWEnumBackstageViewActions.IW_BSVA_COMMAND;
                actionParams.ActionId = "weldaVo.BSWorkSiteOpen";
                actionParams.WSType = document.WSType;
                actionParams.WObject = document;
            }
            else if (!controlId.StartsWith(ItemPrefix, StringComparison.Ordinal))
            {
                // A backstage button (Open, Save, Save as Version) runs its own command.
                actionParams.ActionId = controlId;
            }
        }

        public void OnControlPressed(string controlId, bool pressed)
        {
        }

        public void InitializeView(IWEnumBrowseObjectType objectType)
        {
            _items.Clear();
        }

        /// <summary>
        /// Without refreshCache the current list is kept as it is.
        /// </summary>
        public void InvalidateView(bool refreshCache)
        {
            if (refreshCache)
            {
                UpdateOpenMenu(_filter);
            }
        }

        public void InvalidateCurrentView() => UpdateOpenMenu(_filter);

        /// <summary>
        /// Dropping the list is all that shutdown and dispose need; nothing else is held.
        /// </summary>
        public void OnShutDown() => _items.Clear();

        public void DisposeObject() => _items.Clear();
    }
}
