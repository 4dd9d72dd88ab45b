using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A document handed between applications, and how long the hand-over holds.</summary>
    public interface IWDocumentInteropContext
    {
        DateTime ContextExpiry { get; }
        bool OpenThisVersion { get; }
    }
}
