/*
 * Splits the moniker at '!' into segments such as "document:12,1:", splits each at ':' and keeps
 * the second field of the session, database, document and folder segments; a segment with no
 * colon, or of another kind, is skipped. A database plus a document or folder becomes LinkObject
 * with an ID such as "DB1!12.1" or "DB1!34". Each call clears LinkObject first, but Session keeps
 * its previous value when the moniker has no session segment.
 */
using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Reads the object a link moniker names: "!nrtdms:0:!session:SRV:!database:DB1:!document:12,1:"
    /// is version 1 of document 12 in DB1, "…!folder:ordinary,34:" folder 34. LinkObject is null
    /// when the moniker names neither.
    /// </summary>
    public class ParseNrl
    {
        public IWObject LinkObject { get; private set; }

        public string Session { get; private set; }

        public void ParseMoniker(string sMoniker)
        {
            LinkObject = null;
            string database = null, document = null, folder = null;
            foreach (string part in (sMoniker ?? string.Empty).Split(new[] { '!' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = part.Split(':');
                if (fields.Length < 2)
                {
                    continue;
                }
                switch (fields[0].ToLowerInvariant())
                {
                    case "session":
                        Session = fields[1];
                        break;
                    case "database":
                        database = fields[1];
                        break;
                    case "document":
                        string[] numberAndVersion = fields[1].Split(',');
                        // "12,1" becomes "12.1", while a value without exactly one comma, such as
                        // "12" or "12,1,2", sets document to null.
                        document = numberAndVersion.Length == 2 ? $"{numberAndVersion[0]}.{numberAndVersion[1]}" : null;
                        break;
                    case "folder":
                        string[] kindAndNumber = fields[1].Split(',');
                        folder = kindAndNumber.Length == 2 ? kindAndNumber[1] : null;
                        break;
                }
            }
            // The document wins when both are named. A repeated segment overwrites the earlier
            // one, so a malformed later document segment clears an earlier valid one.
            if (!string.IsNullOrEmpty(database) && (document ?? folder) != null)
            {
                LinkObject = new WObject(database, $"{database}!{document ?? folder}");
            }
        }
    }
}
