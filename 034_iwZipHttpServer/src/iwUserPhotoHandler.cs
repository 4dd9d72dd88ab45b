/*
 * Answers image requests from the UserPhotos folder: IsHandledCall picks requests by extension,
 * and ProcessRequest reduces the path to a bare file name and hands the file, or a bodiless 404,
 * to ProcessResponse.
 */
using System;
using System.IO;
using System.Net;
using weldaVo.Utilities;

namespace iwZipHttpServer
{
    /// <summary>
    /// Serves the users' photos kept in the UserPhotos folder of the work folder, by file name
    /// (e.g. GET /ALICE.png); a missing photo is a 404.
    /// </summary>
    public class iwUserPhotoHandler : baseResponseHandler, IResponseHandler
    {
        private static readonly string[] ImageTypes = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

        public static string PhotoFolder => Path.Combine(SysWorkFolder.Root, "UserPhotos");

        public bool IsHandledCall(string filename)
        {
            // The match ignores case, so "ALICE.PNG" matches ".png"; a name without an extension
            // gives "" and is not handled.
            return Array.IndexOf(ImageTypes, Path.GetExtension(filename).ToLowerInvariant()) >= 0;
        }

        public bool ProcessRequest(string filename, IHttpListenerContext context)
        {
            // Decoding comes before Path.GetFileName, so an encoded "a%2Fb.png" still reduces to
            // "b.png" inside PhotoFolder.
            string path = Path.Combine(PhotoFolder, Path.GetFileName(WebUtility.UrlDecode(filename)));
            if (!File.Exists(path))
            {
                return ProcessResponse(null, null, DateTime.Now, 0, context, filename, HttpStatusCode.NotFound);
            }

            string extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
            using (Stream photo = File.OpenRead(path))
            {
                // "jpg" becomes "image/jpeg" and other extensions map directly, e.g. "bmp" to
                // "image/bmp"; the stream closes once ProcessResponse returns.
                return ProcessResponse(photo, "image/" + (extension == "jpg" ? "jpeg" : extension), File.GetLastWriteTime(path), photo.Length, context, filename);
            }
        }
    }
}
