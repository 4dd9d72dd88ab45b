using System.Linq;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The settings the server keeps per user: the picker grid's columns and whether mailbox sync is on.</summary>
    public class WRestSettingAgent : WRestAgent, IWRestSettingAgent
    {
        public WRestSettingAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        /// <summary>The columns the user saved per kind of object (fields by name); null when none are saved.</summary>
        public IWGridViewFields GetGridColumnHeaders(string userId)
        {
            if (!(Setting(string.IsNullOrEmpty(userId) ? "me" : userId, "grid_columns") is JObject columns))
            {
                return null;
            }
            IWGridViewField[] List(string kind) => (columns[kind] as JArray)?.Select(field =>
                (IWGridViewField)new CWGridViewField(AttributeOf(field) ?? default(WSProfileAttributeID), field is JObject entry ? (string)entry["name"] ?? (string)entry["id"] : (string)field)).ToArray();
            return new WGridViewFields
            {
                DocumentList = List("document"),
                EMailList = List("email"),
                FolderList = List("folder"),
                Custom1List = List("custom1"),
                WorkspaceList = List("workspace"),
                Workspace_ShortcutList = List("workspace_shortcut"),
                Document_ShortcutList = List("document_shortcut")
            };
        }

        public bool GetMailboxSyncSetting() => (bool?)Setting("me", "mailbox_sync") ?? false;

        private JToken Setting(string user, string name) => Get($"{CustomerUrl}users/{Escape(user)}/settings/{name}")?["data"];
    }
}
