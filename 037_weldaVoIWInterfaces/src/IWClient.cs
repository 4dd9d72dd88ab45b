/*
 * A client object of the store. It adds an activity date, a description, a type, an enabled flag
 * and an IsHipaa flag to the IWObject members.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A client, the level above matters.</summary>
    public interface IWClient : IWObject
    {
        /// <summary>
        /// This is nullable, so a client may carry no activity date at all.
        /// </summary>
        DateTime? ActivityDate { get; set; }
        string Description { get; set; }
        WSTypes WSType { get; set; }
        bool Enabled { get; set; }
        bool IsHipaa { get; set; }
    }
}
