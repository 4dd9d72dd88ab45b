using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>The properties of a new folder.</summary>
    public interface IWFolderProfile
    {
        string DefaultSecurity { get; }
        string Description { get; }
        DateTime EditDate { get; }
        string Name { get; }
        string Owner { get; }
    }
}
