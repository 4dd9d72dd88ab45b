using System.Text;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// An iwl link to a document version, "iwl:dms=server&amp;lib=library&amp;num=n&amp;ver=v", with the
    /// command to run on it (verb), a suffix and a parameter appended when given. Values are
    /// taken as they are: callers escape what needs escaping.
    /// </summary>
    public class IWLink
    {
        private readonly StringBuilder _link;

        public IWLink(string serverName, string library, long number, long version)
        {
            _link = new StringBuilder(string.Format("iwl:dms={0}&lib={1}&num={2}&ver={3}", serverName, library, number, version));
        }

        private IWLink(string iwl)
        {
            _link = new StringBuilder(iwl);
        }

        /// <summary>The link a document's iwl property holds, to append a command to.</summary>
        public static IWLink FromIWL(string iwl) => new IWLink(iwl ?? string.Empty);

        /// <summary>A link to no document, for the commands that take only their parameter (iwl:dms=dummy&amp;lib=dummy&amp;num=1&amp;ver=1).</summary>
        public static IWLink Dummy => new IWLink("dummy", "dummy", 1, 1);

        public IWLink AppendCommand(string command) => Append("verb", command);

        public IWLink AppendSuffix(string suffix) => Append("suffix", suffix);

        public IWLink AppendParam(string param) => Append("param", param);

        public override string ToString() => _link.ToString();

        /// <summary>Opens the link through the shell (its registered program runs the command); null when nothing started.</summary>
        public IfVelveMexProcess Start() => VelveMexProcess.Start(ToString());

        private IWLink Append(string key, string value)
        {
            _link.Append('&').Append(key).Append('=').Append(value);
            return this;
        }
    }
}
