/*
 * Parses an iwl link string into a document target and the command to run on it. Parse checks the
 * scheme and splits the rest on '&' into key=value pairs. It keeps the known keys in properties or
 * locals and the others as custom properties. It then requires a server, library and number before
 * building the document id and choosing the command. CreateInstance is a settable factory, so the
 * protected-by-default choice is fixed when the link object is made.
 */
using System;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.Work.Link
{
    /// <summary>
    /// An iwl link, "iwl:dms=&lt;server&gt;&amp;lib=&lt;library&gt;&amp;num=&lt;number&gt;&amp;ver=&lt;version&gt;&amp;verb=&lt;command&gt;&amp;param=&lt;value&gt;",
    /// with "latest=Y|N" optional (as in .nrl files): one document of a server and the command to run on it. A verb
    /// without a namespace is one of weldaVo.iwCommands; without a verb the link opens the
    /// document (protected, unless the caller is allowed to edit). Values may be URL-escaped.
    /// </summary>
    public class LinkIwl : LinkBase
    {
        protected const string COMMAND_NAMESPACE = "weldaVo.iwCommands.";
        protected const string FILE_OPEN_COMMAND = COMMAND_NAMESPACE + "WShellFileOpenCmd";
        protected const string FILE_OPEN_PROTECTED_COMMAND = COMMAND_NAMESPACE + "WProtectedFileOpenCmd";

        public static Func<bool, LinkBase> CreateInstance { get; set; } = protectedByDefault => new LinkIwl { ProtectedByDefault = protectedByDefault };

        protected bool ProtectedByDefault { get; set; }

        /// <summary>The command the link names, with its namespace.</summary>
        protected string Verb { get; set; }

        public override bool Parse(string input)
        {
            // The scheme check ignores case. The Substring(4) below skips exactly the four
            // characters of "iwl:".
            if (input == null || !input.StartsWith("iwl:", StringComparison.OrdinalIgnoreCase))
            {
                Log.Error($"not an iwl link: {input}");
                return false;
            }

            string database = null;
            string number = null;
            string version = null;
            foreach (string pair in input.Substring(4).Split('&'))
            {
                int eq = pair.IndexOf('=');
                // Pairs with no '=', or with an empty key (eq is 0), are skipped. Only the first
                // '=' splits the pair, so a value may itself contain '='.
                if (eq <= 0)
                {
                    continue;
                }
                // Only the value is unescaped. The key is matched lower-cased, so "DMS" and "dms"
                // are the same key, and a repeated key keeps its last value.
                string value = Uri.UnescapeDataString(pair.Substring(eq + 1));
                switch (pair.Substring(0, eq).ToLowerInvariant())
                {
                    case "dms":
                        Server = value;
                        break;
                    case "lib":
                        database = value;
                        break;
                    case "num":
                        number = value;
                        break;
                    case "ver":
                        version = value;
                        break;
                    case "verb":
                        // A verb containing any dot is taken as already namespaced. Otherwise
                        // "Foo" becomes "weldaVo.iwCommands.Foo".
                        Verb = value.Contains(".") ? value : COMMAND_NAMESPACE + value;
                        break;
                    case "latest":
                        // Only "Y" or "y" gives 1, and any other value, even an empty one, gives
                        // 0. Without the key the property is left as it was.
                        AlwaysLatestVersion = string.Equals(value, "Y", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                        break;
                    default:
                        // Unknown keys keep their original case in CustomProperties.
                        CustomProperties[pair.Substring(0, eq)] = value;
                        break;
                }
            }

            // Server is checked as well because it is set only when a dms pair appears.
            if (string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(database) || string.IsNullOrEmpty(number))
            {
                Log.Error($"server, library or number missing in iwl link {input}");
                return false;
            }

            // For example, lib=DOCS, num=123 and ver=2 give "DOCS!123.2"; without ver the id is
            // "DOCS!123".
            string id = $"{database}!{number}" + (string.IsNullOrEmpty(version) ? string.Empty : "." + version);
            LinkTarget = ELinkTargetType.Document;
            LinkTargetObjects.AddItem(new WObject(database, id, Server));
            // An explicit verb wins. Otherwise ProtectedByDefault chooses between the protected
            // and the plain open command.
            ManagedCommand = !string.IsNullOrEmpty(Verb) ? Verb : ProtectedByDefault ? FILE_OPEN_PROTECTED_COMMAND : FILE_OPEN_COMMAND;
            return true;
        }
    }
}
