/*
 * Holds one agent per REST area for a single server, and every agent gets the server given to the
 * constructor. A Lazy makes each agent on the first read of its property, and later reads return
 * that same agent. Lazy's default thread-safe mode means that concurrent first reads still build
 * only one agent. If an agent's constructor throws, Lazy keeps the exception and throws it again
 * on each later read of that property.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The REST agents of one server, one per area, each made on first use.</summary>
    public class WRestAgency : IWRestAgency
    {
        private readonly Lazy<WRestAnalyticsAgent> _analytics;
        private readonly Lazy<WRestDocumentAgent> _document;
        private readonly Lazy<WRestEmailAgent> _email;
        private readonly Lazy<WRestFolderAgent> _folder;
        private readonly Lazy<WRestFormAgent> _form;
        private readonly Lazy<WRestGroupAgent> _group;
        private readonly Lazy<WRestMiscAgent> _misc;
        private readonly Lazy<WRestSearchAgent> _search;
        private readonly Lazy<WRestSettingAgent> _setting;
        private readonly Lazy<WRestUserAgent> _user;
        private readonly Lazy<WRestWorkspaceAgent> _workspace;

        /// <summary>
        /// No agent is built here. The lambdas only capture the server, so making an agency costs
        /// nothing until an area is used.
        /// </summary>
        public WRestAgency(IWWeldaVoServer server)
        {
            _analytics = new Lazy<WRestAnalyticsAgent>(() => new WRestAnalyticsAgent(server));
            _document = new Lazy<WRestDocumentAgent>(() => new WRestDocumentAgent(server));
            _email = new Lazy<WRestEmailAgent>(() => new WRestEmailAgent(server));
            _folder = new Lazy<WRestFolderAgent>(() => new WRestFolderAgent(server));
            _form = new Lazy<WRestFormAgent>(() => new WRestFormAgent(server));
            _group = new Lazy<WRestGroupAgent>(() => new WRestGroupAgent(server));
            _misc = new Lazy<WRestMiscAgent>(() => new WRestMiscAgent(server));
            _search = new Lazy<WRestSearchAgent>(() => new WRestSearchAgent(server));
            _setting = new Lazy<WRestSettingAgent>(() => new WRestSettingAgent(server));
            _user = new Lazy<WRestUserAgent>(() => new WRestUserAgent(server));
            _workspace = new Lazy<WRestWorkspaceAgent>(() => new WRestWorkspaceAgent(server));
        }

        /// <summary>
        /// Reading Value runs the factory the first time and returns the stored agent afterwards.
        /// </summary>
        public IWRestAnalyticsAgent AnalyticsAgent => _analytics.Value;
        public IWRestDocumentAgent DocumentAgent => _document.Value;
        public IWRestEmailAgent EmailAgent => _email.Value;
        public IWRestFolderAgent FolderAgent => _folder.Value;
        public IWRestFormAgent FormAgent => _form.Value;
        public IWRestGroupAgent GroupAgent => _group.Value;
        public IWRestMiscAgent MiscAgent => _misc.Value;
        public IWRestSearchAgent SearchAgent => _search.Value;
        public IWRestSettingAgent SettingAgent => _setting.Value;
        public IWRestUserAgent UserAgent => _user.Value;
        public IWRestWorkspaceAgent WorkspaceAgent => _workspace.Value;
    }
}
