namespace iwZipHttpServer
{
    /// <summary>
    /// The HTTP listener under a server (System.Net or Mono.Net).
    /// </summary>
    public interface IHttpListener
    {
        void PrefixesAdd(string value);
        void Start();
        void Stop();
        void Close();
        IHttpListenerContext GetContext();
        bool IsListening { get; }
    }
}
