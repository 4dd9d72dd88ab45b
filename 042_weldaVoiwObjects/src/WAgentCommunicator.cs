namespace weldaVo.iwObjects
{
    /// <summary>Reports activities and requests of a client process to the agent.</summary>
    public static class WAgentCommunicator
    {
    }
}
