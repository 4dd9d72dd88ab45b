/*
 * Data contract for a session's user id and watermark-management permission; EmitDefaultValue
 * false drops a null userId or false flag when serializing.
 */
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.Share.Rest
{
    /// <summary>
    /// Session class.
    /// </summary>
    [DataContract, ExcludeFromCodeCoverage]
    public class Session
    {
        #region Data Members

        [DataMember(EmitDefaultValue = false)]
        public string userId;

        [DataMember(EmitDefaultValue = false)]
        public bool manageWatermarkAllowed;
        
        #endregion
    }
}
