using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>A document held in a synchronised drive folder, with its server profile.</summary>
    public interface IWDriveDocument
    {
        IWDocument DocumentProfile { get; }
        IEnumerable<string> Paths { get; }
        bool SetAsWorkOleLinkDocument();
    }
}
