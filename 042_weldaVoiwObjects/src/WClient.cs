using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A client: the level above matters, an entry of the custom1 table.</summary>
    public class WClient : WObjectBase, IWClient
    {
        public WClient()
        {
            WSType = WSTypes.WST_Client;
        }

        public DateTime? ActivityDate { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public bool IsHipaa { get; set; }
    }
}
