using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>Sends messages of type T to a service's pipe (see <see cref="WIPCServer"/>).</summary>
    public static class WIPCClient<T>
    {
        /// <summary>How long a sender waits for the service's pipe, in ms.</summary>
        private const int ConnectTimeout = 1000;

        /// <summary>True when the service took the message; false when it does not run or refused it.</summary>
        public static bool Send(string pipeName, T message)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", WIPCServer.InSession(pipeName), PipeDirection.InOut))
                {
                    pipe.Connect(ConnectTimeout);
                    var writer = new StreamWriter(pipe, new UTF8Encoding(false), 1024, true);
                    writer.WriteLine(message.GetType().AssemblyQualifiedName);
                    writer.WriteLine(JsonConvert.SerializeObject(message));
                    writer.Flush();
                    return new StreamReader(pipe, Encoding.UTF8).ReadLine() == "1";
                }
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Debug($"no delivery to pipe '{pipeName}': {ex.Message}");
                return false;
            }
        }
    }
}
