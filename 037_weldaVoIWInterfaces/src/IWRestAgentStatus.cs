using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>Result of an agent's last request.</summary>
    public interface IWRestAgentStatus
    {
        Exception LastRequestException { get; }
        int LastReturnCode { get; }
        bool Succeeded { get; }
    }
}
