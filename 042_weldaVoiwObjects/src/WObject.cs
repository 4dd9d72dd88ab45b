using System.Text.RegularExpressions;

namespace weldaVo.iwObjects
{
    /// <summary>An object known only by its id and library, e.g. the target of a link.</summary>
    public class WObject : WObjectBase
    {
        /// <summary>The kinds of ids an id string can be checked against.</summary>
        public enum WObjectIdKind
        {
            /// <summary>A document version, "DB!123.4".</summary>
            DocumentVersion
        }

        public WObject()
        {
        }

        public WObject(string database, string id)
        {
            ID = id;
            Database = database;
        }

        /// <summary>An object of the server with this name (a link's target).</summary>
        public WObject(string database, string id, string serverName)
            : this(database, id)
        {
            ServerName = serverName;
        }

        /// <summary>The object an id names, with the library the id starts with.</summary>
        public static WObject FromID(string id) => new WObject(WIDManager.DatabaseOf(id), id);

        /// <summary>The object an id names on the given server.</summary>
        public static WObject FromID(string id, string serverName) => new WObject(WIDManager.DatabaseOf(id), id) { ServerName = serverName };

        public static bool IsWellFormedIdString(string id, WObjectIdKind kind)
        {
            return id != null && kind == WObjectIdKind.DocumentVersion && Regex.IsMatch(id, @"^[^!\s]+![0-9]+\.[0-9]+$");
        }
    }
}
