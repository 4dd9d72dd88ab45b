/*
 * Base class for response handlers. It writes a handler's result stream, or a bare status code, to
 * the listener response and then closes the output stream. Derived handlers build a stream, call
 * ProcessResponse, then release the stream with TryStreamClose and TryDispose, which log failures
 * instead of throwing. Dispose follows the standard pattern but only records the disposed flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IManUtils = weldaVo.Utilities;
using IManObj = weldaVo.iwObjects;

namespace iwZipHttpServer
{
    public class baseResponseHandler : IDisposable
    {
        protected bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets _disposed on the first explicit Dispose; a derived override can check it to avoid
        /// releasing resources twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed && disposing)
                _disposed = true;
        }

        /// <summary>
        /// With a stream, the status sent is 200 whatever statusCode says; headers are set, the
        /// body is copied in 16 KB chunks, and the result is true unless copying throws. Without a
        /// stream, an OK statusCode becomes 404 and the result is false, while any other code is
        /// sent as is and counts as handled. Example: a rejected preflight arrives as 403 with a
        /// null stream, so 403 is written and true is returned.
        /// </summary>
        protected bool ProcessResponse(System.IO.Stream response, string contentType, DateTime lastModified, long Length, IHttpListenerContext context, string filename, System.Net.HttpStatusCode statusCode = System.Net.HttpStatusCode.OK)
        {
            IManUtils.Log.TraceEnter();
            bool bTransmittedOkay = false;
            long lBufferSize = 16384;

            if (response != null)
            {
                try
                {
                    context.Response.StatusCode = (int)System.Net.HttpStatusCode.OK;
                    context.Response.ContentType = contentType;
                    context.Response.ContentLength64 = Length;

                    context.Response.AddHeader("Date", DateTime.Now.ToString("r"));
                    context.Response.AddHeader("Last-Modified", lastModified.ToString("r"));
                    // ContentEncoding is set only for response wrappers that implement the
                    // extended interface.
                    if (context.Response is IHttpListenerResponseEx)
                        ((IHttpListenerResponseEx)context.Response).ContentEncoding = System.Text.Encoding.UTF8;

                    response.CopyTo(context.Response.OutputStream, (int)lBufferSize);
                    response.Close();

                    context.Response.OutputStream.Flush();
                    bTransmittedOkay = true;
                }
                catch (Exception ex)
                {
                    IManUtils.Log.Error("iwZipHttpServer Request Error: " + filename + " - " + ex.Message);
                }
            }
            else
            {
                try
                {
                    context.Response.StatusCode = (statusCode == System.Net.HttpStatusCode.OK) ? (int)System.Net.HttpStatusCode.NotFound : (int)statusCode;
                }
                catch (Exception ex)
                {
                    IManUtils.Log.Debug(string.Format("Error setting status code for response stream: '{0}', statuscode:{1}", filename ?? "null", statusCode), ex);
                }

                bTransmittedOkay = statusCode != System.Net.HttpStatusCode.OK;

                if (bTransmittedOkay)
                {
                    IManUtils.Log.Debug(string.Format("Warning: response stream is null statuscode {0}, '{1}'", statusCode, filename ?? "null"));
                }

            }
            // Closing the output stream ends the response in both branches; an exception here is
            // not caught.
            context.Response.OutputStream.Close();

            IManUtils.Log.TraceExit();

            return bTransmittedOkay;
        }

        protected void TryDispose(object obj)
        {
            try
            {
                if (obj != null)
                {
                    ((IDisposable)obj).Dispose();
                    obj = null;
                }
            }
            catch (Exception e) 
            {
                IManObj.WProdCloudLog.PublishException(IManUtils.ExceptionType.Warning, e, "baseResponseHandler::TryDispose");
            }
        }

        protected void TryStreamClose(System.IO.Stream p)
        {
            if (p != null)
            {
                try
                {
                    p.Close();
                }
                catch (Exception ex)
                {
                    IManUtils.Log.Error("photoStream Stream.Close error", ex);
                }
            }
        }
    }
}
