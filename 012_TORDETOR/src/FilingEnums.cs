namespace TORDETOR
{
    /// <summary>
    /// The status kept in TaskStatus (filing requests and tasks) and Status (tracker jobs).
    /// </summary>
    public enum Status
    {
        PENDING = 0,
        COMPLETED = 1
    }

    /// <summary>
    /// Who files the e-mails of a status update ("ServerSide" value): the agent files whole
    /// requests, the client files one task at a time.
    /// </summary>
    public enum ServerSide
    {
        CLIENT = 0,
        AGENT = 1
    }
}
