using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Receives the messages sent to a named pipe (see <see cref="WIPCClient{T}"/>): one message
    /// per connection, the message's assembly-qualified type name on the first line and its JSON
    /// on the second; the server answers "1" once the message is handed to
    /// <see cref="ReceivedMessage"/>. Only types derived from <see cref="WIPCMessageBase"/> are read.
    /// </summary>
    public class WIPCServer : IDisposable
    {
        private readonly object _lock = new object();
        private Thread _thread;
        private volatile bool _stopping;

        public WIPCServer(string pipeName)
        {
            PipeName = InSession(pipeName);
        }

        /// <summary>
        /// The pipe of that name in this session, for the server and its senders alike: like the
        /// programs (one instance per session, <see cref="VelveMexProcess.RunsAlready"/>), their pipes
        /// are per session (under Mono a pipe is the socket CoreFxPipe_&lt;name&gt; in the temporary folder).
        /// </summary>
        internal static string InSession(string pipeName) => pipeName + " " + VelveMexProcess.GetCurrentProcess().SessionId;

        public string PipeName { get; }

        public event Action<WIPCMessageBase> ReceivedMessage;

        /// <summary>True once the server listens (also when it already did).</summary>
        public bool Start()
        {
            lock (_lock)
            {
                if (_thread != null)
                {
                    return true;
                }
                _stopping = false;
                _thread = new Thread(Listen) { IsBackground = true, Name = PipeName };
                _thread.Start();
                return true;
            }
        }

        /// <summary>Stops listening; a connection of its own wakes the waiting listener. True once stopped.</summary>
        public bool Stop()
        {
            Thread thread;
            lock (_lock)
            {
                thread = _thread;
                _thread = null;
                _stopping = true;
            }
            if (thread == null)
            {
                return true;
            }
            try
            {
                using (var wake = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                {
                    wake.Connect(500);
                }
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
            }
            thread.Join(2000);
            return true;
        }

        public void Dispose() => Stop();

        /// <summary>
        /// One pipe serves the connections one after the other (disconnected after each answer),
        /// so a sender that comes while another is answered waits instead of being dropped.
        /// </summary>
        private void Listen()
        {
            while (!_stopping)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1))
                    {
                        while (!_stopping)
                        {
                            pipe.WaitForConnection();
                            if (_stopping)
                            {
                                return;
                            }
                            var reader = new StreamReader(pipe, Encoding.UTF8, false, 1024, true);
                            WIPCMessageBase message = Read(reader.ReadLine(), reader.ReadLine());
                            if (message != null)
                            {
                                ReceivedMessage?.Invoke(message);
                            }
                            var writer = new StreamWriter(pipe, new UTF8Encoding(false), 16, true);
                            writer.WriteLine(message != null ? "1" : "0");
                            writer.Flush();
                            try
                            {
                                pipe.WaitForPipeDrain();
                            }
                            catch (PlatformNotSupportedException)
                            {
                            }
                            pipe.Disconnect();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"pipe '{PipeName}': {ex.Message}");
                    if (!_stopping)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
        }

        /// <summary>The message of the type named; null for an unknown type or one that is no message.</summary>
        internal static WIPCMessageBase Read(string typeName, string json)
        {
            Type type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName, false);
            if (type == null || !typeof(WIPCMessageBase).IsAssignableFrom(type) || string.IsNullOrEmpty(json))
            {
                Log.Error($"ignored message of type '{typeName}'");
                return null;
            }
            return (WIPCMessageBase)JsonConvert.DeserializeObject(json, type);
        }
    }
}
