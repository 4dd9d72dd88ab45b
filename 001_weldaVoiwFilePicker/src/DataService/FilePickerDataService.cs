/*
 * Wraps the REST agency's workspace, folder, document, search and user agents for the file picker.
 * The async members run each blocking agent call on a thread-pool task. They check the
 * cancellation token only after the call returns, and return null if cancellation was requested by
 * then. Most members also swallow any exception and return null. A null result can therefore mean
 * failure, cancellation or a null answer from the agent. The search and user methods are
 * synchronous and call the agents directly on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using weldaVo.IWInterfaces;

using IWRestQuery = weldaVo.IWInterfaces.IWRestQuery;

namespace weldaVo.iwFilePicker.DataService
{
    public class FilePickerDataService: IFilePickerDataService
    {
        /// <summary>
        /// Set once by the constructor and shared by every method; all calls go through the
        /// workspace, folder, document, search or user agent it exposes.
        /// </summary>
        private readonly IWRestAgency _agency;
        public FilePickerDataService(IWRestAgency agency)
        {
            _agency = agency;
        }

        /// <summary>
        /// Task.Run keeps the blocking agent call off the calling thread; the token cannot
        /// interrupt the call itself, it only decides whether the finished result is kept.
        /// </summary>
        public async Task<IWWorkspace[]> GetRecentWorkspaces(CancellationToken cancelToken)
        {
            return await Task.Run(() =>
            {
                IWWorkspace[] recentWorkspaces = null;
                try
                {
                    recentWorkspaces = _agency.WorkspaceAgent.GetRecentWorkspaces("", null);

                    // Checked after the call, so a cancellation during a slow request still waits
                    // for the request to finish and then discards its result.
                    if (cancelToken.IsCancellationRequested)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                }
                // Also reached after a swallowed exception, so the caller receives null instead of
                // a faulted task.
                return recentWorkspaces;
            });
        }

        /// <summary>
        /// Same pattern as the recent-workspace lookup: the agent result is dropped if cancellation
        /// was requested by the time it returns.
        /// </summary>
        public async Task<IWSecurity> GetWorkspaceSecurity(IWWorkspace wkspace, CancellationToken cancelToken)
        {
            return await Task.Run(() =>
            {
                IWSecurity workspaceSecurity = null;
                try
                {
                    workspaceSecurity = _agency.WorkspaceAgent.GetWorkspaceSecurity(wkspace);

                    if (cancelToken.IsCancellationRequested)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                }
                return workspaceSecurity;
            });
        }

        /// <summary>
        /// Folder counterpart of the workspace security lookup, with the same late cancellation
        /// check and swallowed exceptions.
        /// </summary>
        public async Task<IWSecurity> GetFolderSecurity(IWFolder folder, CancellationToken cancelToken)
        {
            return await Task.Run(() =>
            {
                IWSecurity folderSecurity = null;
                try
                {
                    folderSecurity = _agency.FolderAgent.GetFolderSecurity(folder);
                    if (cancelToken.IsCancellationRequested)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                }
                return folderSecurity;
            });
        }

        public async Task<IWWorkspace> GetWorkspaceProperties(IWWorkspace wkspace, CancellationToken cancelToken)
        {
            return await Task.Run(() =>
            {
                IWWorkspace workspaceProps = null;
                try
                {
                    workspaceProps = _agency.WorkspaceAgent.GetWorkspaceProperties(wkspace);
                    if (cancelToken.IsCancellationRequested)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                }
                return workspaceProps;
            });
        }

        /// <summary>
        /// Passes null as the agent's only argument; cancellation and errors both yield null.
        /// </summary>
        public async Task<IWDocument[]> GetRecentDocuments(CancellationToken cancelToken)
        {
            return await Task.Run(() =>
            {
                IWDocument[] recentDocs = null;
                try
                {
                    recentDocs = _agency.DocumentAgent.GetRecentDocuments(null);
                    if (cancelToken.IsCancellationRequested)
                    {
                        return null;
                    }
                }
                catch (Exception)
                {
                }
                return recentDocs;
            });
        }

        /// <summary>
        /// Unlike the other async lookups this has no try/catch, so an agent exception faults the
        /// returned task and surfaces at the caller's await.
        /// </summary>
        public async Task<IWObject[]> GetMyMatters(string sDatabase, string sUser, CancellationToken cancelToken)
        {
            return await Task.Run(() =>
            {
                IWObject[] myMatters = null;
                myMatters = _agency.WorkspaceAgent.GetMyMatters(sDatabase, sUser, null);
                if (cancelToken.IsCancellationRequested)
                {
                    return null;
                }
                return myMatters;
            });
        }

        /// <summary>
        /// Runs synchronously; any agent exception is swallowed and null is returned.
        /// </summary>
        public IWCustomAttribute[] SearchCustomProperty(WCustomAttributType attributeType, IWRestQuery query)
        {
            IWCustomAttribute[] customProperties = null;
            try
            {
                customProperties = _agency.SearchAgent.SearchCustomProperty(attributeType, query);
            }
            catch (Exception)
            {
            }
            return customProperties;
        }

        /// <summary>
        /// Passes a fixed 500 to the agent with the filters and profile fields; the agent's
        /// more-results flag is discarded, so callers cannot tell whether it reported further
        /// matches. Exceptions are not caught.
        /// </summary>
        public IWDocument[] SearchDocuments(string database, Dictionary<string, object> filterParameters, List<string> profileFields)
        {
            bool moreResults;
            return _agency.DocumentAgent.SearchDocuments(database, filterParameters , 500, out moreResults ,profileFields);
        }

        /// <summary>
        /// The more-results flag is discarded here as well, and agent exceptions propagate to the
        /// caller.
        /// </summary>
        public IWFolder[] SearchFolders(string database, IWRestQuery query)
        {
            bool moreResults;
            return _agency.FolderAgent.SearchFolders(database, query , out moreResults );
        }

        public IWUser[] GetMyMattersUsers(string database, string strUserID)
        {
            return _agency.UserAgent.GetMyMattersUsers(database, strUserID);
        }
    }
}
