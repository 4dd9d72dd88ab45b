using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>The properties of a new folder: name, description, owner, default security and date.</summary>
    public class WFolderProfile : IWFolderProfile
    {
        public string DefaultSecurity { get; set; }
        public string Description { get; set; }
        public DateTime EditDate { get; set; } = DateTime.UtcNow;
        public string Name { get; set; }
        public string Owner { get; set; }
    }
}
