using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A configuration or setting file the server lists: its name, type and download address.</summary>
    public class WConfigFileInfo : IWConfigFileInfo
    {
        public string content { get; set; }
        public string extension { get; set; }
        public string filename { get; set; }
        public DateTime last_modified { get; set; }
        public string type { get; set; }
        public string uri { get; set; }
    }
}
