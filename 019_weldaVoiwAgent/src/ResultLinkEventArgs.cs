using System;

namespace weldaVo.iwAgent
{
    /// <summary>The link of a result's detail the user clicked.</summary>
    public class ResultLinkEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
