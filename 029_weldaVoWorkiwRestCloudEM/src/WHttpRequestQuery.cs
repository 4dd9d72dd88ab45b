using System;
using System.Collections.Generic;
using System.Linq;

namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// The query parameters of a request; ToString gives "?name=value&amp;…" (escaped), or "" when
    /// there are none.
    /// </summary>
    public class WHttpRequestQuery : Dictionary<string, string>
    {
        public override string ToString()
        {
            return Count == 0 ? string.Empty : "?" + string.Join("&", this.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
        }
    }
}
