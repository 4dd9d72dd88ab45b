using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A shortcut to a folder or workspace, with the target's database, id and type.</summary>
    public class WFolderShortcut : WFolder, IWFolderShortcut
    {
        public WFolderShortcut()
        {
            WSType = WSTypes.WST_FOLDER_SHORTCUT;
        }

        /// <summary>Reads a shortcut from its JSON, the target from its "target" object.</summary>
        public WFolderShortcut(string json, string serverUrl)
            : base(json, serverUrl)
        {
            var target = string.IsNullOrEmpty(json) ? null : Newtonsoft.Json.Linq.JObject.Parse(json)["target"];
            if (target != null && target.HasValues)
            {
                TargetDatabase = (string)target["database"];
                TargetID = (string)target["id"];
                TargetSubType = (string)target["subtype"];
                TargetFolder_Type = (string)target["folder_type"];
                TargetWStype = WSTypeNames.Parse((string)target["wstype"]);
            }
        }

        /// <summary>The target folder as far as the shortcut knows it.</summary>
        public IWFolder Resolve() => new WFolder { ID = TargetID, Database = TargetDatabase, ServerName = ServerName, WSType = TargetWStype, Folder_Type = TargetFolder_Type };

        public string TargetFolder_Type { get; set; }

        public string TargetSubType { get; set; }

        public string TargetDatabase { get; set; }

        public string TargetID { get; set; }

        public WSTypes TargetWStype { get; set; }
    }
}
