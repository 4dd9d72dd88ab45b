/*
 * Contract for handling one REST SDK request and reporting whether it was handled.
 */
using iwZipHttpServer;

namespace weldaVo.iwlBackground
{
    public interface IRestSdkService
    {
        bool Execute(WHttpServerRestSdkRequestEventArgs e);
    }
}
