namespace iwZipHttpServer
{
    /// <summary>
    /// The kinds of server HttpServerFactory makes.
    /// </summary>
    public enum HttpServerType
    {
        FullServer,
        IconServerSingleUse,
        IWLServer
    }

    /// <summary>
    /// What a handler asks the server's owner to do through IHttpServerNotify.Request.
    /// </summary>
    public enum EHttpServerRequest
    {
        LaunchIWL,
        LaunchPostIWL,
        CheckTaskStatus,
        RestSdk
    }

    /// <summary>
    /// Task states reported in the context item weldaVo.TaskStatus (0 running, -1 failed).
    /// </summary>
    public enum WTaskStatus
    {
        Fail = -1,
        Executing = 0
    }

    public delegate void WHttpServerRequestEventHandler(object sender, WHttpServerRequestEventArgs e);
}
