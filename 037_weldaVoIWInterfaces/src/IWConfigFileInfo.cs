using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A configuration file listed by the server.</summary>
    public interface IWConfigFileInfo
    {
        string extension { get; }
        string filename { get; set; }
        DateTime last_modified { get; }
        string uri { get; }
    }
}
