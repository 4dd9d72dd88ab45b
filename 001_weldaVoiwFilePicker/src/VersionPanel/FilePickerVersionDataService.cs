/*
 * Builds the list of version rows that the version panel binds to for one document. The public
 * method checks its arguments, then the private async method fetches up to 500 versions on a
 * thread-pool task. It falls back to the document alone when the server is unreachable or the
 * agent returns null. Each version becomes a row view model with localized captions, formatted
 * values and a wrapper that keeps the owning server.
 */
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace weldaVo.iwFilePicker.VersionPanel
{
    public class FilePickerVersionDataService : FilePickerDataServiceBase, IFilePickerVersionDataService
    {
        private static IFilePickerVersionDataService _instance;

        /// <summary>
        /// Passed to GetDocumentVersions as the limit on how many versions one request asks for.
        /// </summary>
        private const int LIMIT = 500;

        private FilePickerVersionDataService()
        {
        }

        /// <summary>
        /// Singleton for data service
        /// </summary>
        public static IFilePickerVersionDataService Instance
        {
            // Created lazily on first read; later reads return the same instance.
            get { return _instance ?? (_instance = new FilePickerVersionDataService()); }
        }

        public Task<FilePickerVersionsViewModel> DocumentVersionViewModel(IWRestDocumentAgent agent,
            IWDocument document, CancellationToken token)
        {
            if (agent == null)
            {
                throw new ArgumentNullException(nameof(agent));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // The checks stay outside the async method so a null argument throws at the call
            // itself instead of being stored in the returned task.
            return DocumentVersionViewModelAsync(agent, document, token);
        }

        private static async Task<FilePickerVersionsViewModel> DocumentVersionViewModelAsync(IWRestDocumentAgent agent, IWDocument document, CancellationToken token)
        {
            IWDocument[] ret = new []{ document };

            // The token only keeps the task from starting: a token cancelled beforehand makes this
            // await throw OperationCanceledException, but a running GetDocumentVersions call is
            // not interrupted.
            IWDocument[] revisions = await Task.Run(() =>
            {
                return document.Server.IsReachable ? agent.GetDocumentVersions(document, LIMIT) : ret;
            }, token);

            if (revisions == null)
            {
                revisions = ret;
            }
            
            FilePickerVersionsViewModel modelList = new FilePickerVersionsViewModel();

            foreach (IWDocument rev in revisions)
            {
                // Cancellation after the fetch ends the loop early and returns the rows built so
                // far rather than throwing.
                if (token.IsCancellationRequested)
                {
                    break;
                }

                // Captions are looked up against the requested document, not the revision, so
                // every row gets the same captions. A missing external or records attribute counts
                // as false. The N0 format groups digits in the current culture, so version 1234
                // becomes "1,234" under en-US before it is placed into the localized label.
                FilePickerVersionViewModel viewModel = new FilePickerVersionViewModel
                {
                    Id = rev.ID,
                    IsLocked = rev.IsCheckedOut,
                    IsExternal = rev.GetAttributeValueByID(WSProfileAttributeID.imProfileIsExternal) != null && (bool)rev.GetAttributeValueByID(WSProfileAttributeID.imProfileIsExternal),
                    IsRecord = rev.GetAttributeValueByID(WSProfileAttributeID.WS_DOC_ATTR_HAS_RECORDS) != null && (bool)rev.GetAttributeValueByID(WSProfileAttributeID.WS_DOC_ATTR_HAS_RECORDS),
                    Version = string.Format(LocalizableResources.LABEL_VERSION_NUM, $"{rev.VersionNumber:N0}"),
                    Caption = GetCaptionByAttributeId(document, WSProfileAttributeID.imProfileComment, LocalizableResources.DESCRIPTION),
                    Description = rev.Description,
                    LastUserCaption = LocalizableResources.TOOLTIP_LASTUSER,
                    LastUser = FormatUserIdFullName(rev.GetAttributeValueByID(WSProfileAttributeID.imProfileAuthor)?.ToString(), rev.GetAttributeValueByID(WSProfileAttributeID.imProfileAuthorDescription)?.ToString()),
                    DateModifiedCaption = GetCaptionByAttributeId(document, WSProfileAttributeID.imProfileEditDate, LocalizableResources.NATIVE_FILE_PICKER_EDIT__DATE_LABEL),
                    DateModified = rev.EditDate.ToLocalTime().ToString(CultureInfo.CurrentCulture),
                    FileSizeCaption = GetCaptionByAttributeId(document, WSProfileAttributeID.imProfileSize, LocalizableResources.NATIVE_FILE_PICKER_SIZE_LABEL),
                    FileSize = FileUtil.DeriveFileSizeString(rev.Size),
                    CommentsCaption = GetCaptionByAttributeId(document, WSProfileAttributeID.WS_DOC_ATTR_ABSTRACT, LocalizableResources.NATIVE_FILE_PICKER_COMMENT_LABEL),
                    Comments = rev.GetAttributeValueByID(WSProfileAttributeID.WS_DOC_ATTR_ABSTRACT)?.ToString(),
                    Extension = rev.DocExtension,
                    LockedTooltip = LocalizableResources.IDS_CHECKEDOUT,
                    ExternalTooltip = LocalizableResources.NATIVE_FILE_PICKER_EXTERNAL_LABEL,
                    RecordTooltip = LocalizableResources.NATIVE_FILE_PICKER_RECORD_LABEL,
                    WObject = new WDocumentWrapper(rev, document.Server)
                };

                modelList.Add(viewModel);
            }

            return modelList;
        }

    }
}
