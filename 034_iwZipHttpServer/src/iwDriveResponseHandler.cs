using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using weldaVo.Utilities;

namespace iwZipHttpServer
{
    public class iwDriveResponseHandler : baseResponseHandler, IResponseHandler, IDisposable
    {
        // We check the request against these patterns. When a match is found we return this response
        private static readonly string[] RESTCallPatterns = {
            @"^work\/api\/v2\/customers\/[^\/]+?\/(|libraries\/[^\/]+?\/)recent-documents",// recent documents
            @"^work\/api\/v2\/customers\/[^\/]+?\/(|libraries\/[^\/]+?\/)recent-workspaces",//recent workspaces
            @"^work\/api\/v2\/customers\/[^\/]+?\/(|libraries\/[^\/]+?\/)documents\/my-checked-out",// my checked out
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces\/.+?\/children", // get matter children
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces\/.+?\/operations", // get matter operations
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces\/search", //search for workspaces
            @"^work\/api\/v2\/customers\/[^\/]+?\/workspaces\/search",// search for workspaces //for some reason the client adds duplicate routes to the library, but skips the library. For eg. 'work\api\v2\customers\<customer>\libraries\<library>\workspaces\search' is the correct route, but the client hits 'work\api\v2\customers\<customer>\<library>\workspaces\search'
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces\/.+?",//get matter attributes
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces", // This should capture the above two routes too but they're included anyways so it doesn't break if these routes change
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/documents\/.+?\/operations",//// get document operations but if I miss get document, I at least get dummy response
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/documents\/.+?\/versions", // document versions
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/.+?\/documents\/search",//search for documents
            @"^work\/api\/v2\/customers\/[^\/]+?\/documents\/search",//This should capture the above search for documents but it's included anyways so it doesn't break if that route changes
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/.+?\/documents\/.+?",//get document attributes and document properties also this covers checkout/download/get url for downloading files
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/users\/[^\/]+?\/my-matters\/children",// recent workspaces
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/users\/[^\/]+?\/my-matters\/subscriptions",// recent workspaces
            @"^work\/api\/v2\/customers\/[^\/]+?\/(|libraries\/[^\/]+?\/)users",//recent users
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/search\/filters",//return empty array of filters
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?\/children\/browse", //browse for folder contents of a workspace
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?\/path", 
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?\/name-value-pairs",
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?\/operations",
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/groups\/[^\/]+?\/members", //group members of a user
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/(|[^\/]+?\/|\/)classes(|\/+?)",
            @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?",//get folder metadata
            @"^work\/api\/v2\/customers\/[^\/]+?\/search\/filters\/",
            @"^work\/api\/v2\/customers\/[^\/]+?\/folders\/recent",
            @"^work\/web\/user-preferences" //used in case of file version downloads in the drive dialog
        };

            private static readonly string DRIVE_URL_PREFIX = "http://127.0.0.1:8010/";

            public bool IsHandledCall(string filename)
            {
                return (filename.StartsWith("work/api/v2/") || filename == @"work/web/user-preferences");
            }

            /// <summary>
            /// Some calls just need to be redirected to iwdrive. Doing it this way means the HTTP headers, content etc will be returned seamlessly as if it makes the REST call itself
            /// </summary>
            private string GetRedirectUrl(string filename, string sMatchingPattern, IHttpListenerRequest request)
            {
                return null;
            }


            private string GetProxiedResponse(string url)
            {
                string sResponse = string.Empty;

                try
                {
                    Uri uri = new Uri(url);

                    using (var client = new WebClient())
                    {
                        client.Proxy = imWebRequest.GetSystemWebProxy();

                        byte[] data = client.DownloadData(uri);
                        sResponse = Encoding.UTF8.GetString(data, 0, data.Length);
                    }

                }
                catch
                {

                }

                return sResponse;
            }
            private string GetStaticResponse(string sMatchingPattern, IHttpListenerRequest request, string filename)
            {
                NameValueCollection queryParameters = request.QueryString;
                string customerId = GetIDBetween(filename, "customers/", "/");
                string weldaVoEndpoint = "api/v2/customers/" + customerId + "/"; // The specific REST endpoint filled in at runtime
                switch (sMatchingPattern)
                {
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/(|libraries\/[^\/]+?\/)recent-documents":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/(|libraries\/[^\/]+?\/)documents\/my-checked-out":
                        if (IsFacetsCall(queryParameters))
                        {
                            return GetResponseForFacetsCall(queryParameters);
                        }
                        return GetProxiedResponse(DRIVE_URL_PREFIX + weldaVoEndpoint + @"documents/recent");
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/(|libraries\/[^\/]+?\/)recent-workspaces":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/users\/[^\/]+?\/my-matters\/children":
                        if (IsFacetsCall(queryParameters))
                        {
                            return GetResponseForFacetsCall(queryParameters);
                        }
                        return GetProxiedResponse(DRIVE_URL_PREFIX + weldaVoEndpoint + @"workspaces/recent");
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces\/search":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/workspaces\/search":
                        string libraryID = GetIDBetween(filename, "/libraries/", "/workspaces");
                        if (request.HttpMethod == "POST")
                        {
                            Convert.GetQueryParamsFromBody(queryParameters, request.InputStream);
                        }
                        string redirectURL = DRIVE_URL_PREFIX + weldaVoEndpoint + (libraryID.Length > 0 ? "libraries/" + libraryID + "/" : string.Empty) + "workspaces/search" + queryParameters.ToQueryString();
                        return GetProxiedResponse(redirectURL);
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/.+?\/documents\/search":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/documents\/search":
                        libraryID = GetIDBetween(filename, "/libraries/", "/documents");
                        if (request.HttpMethod == "POST")
                        {
                            Convert.GetQueryParamsFromBody(queryParameters, request.InputStream);
                        }
                        redirectURL = DRIVE_URL_PREFIX + weldaVoEndpoint + (libraryID.Length > 0 ? "libraries/" + libraryID + "/" : string.Empty) + "documents/search" + queryParameters.ToQueryString();
                        return GetProxiedResponse(redirectURL);
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces":
                        return GetResponseForFacetsCall(queryParameters);// If it is an empty facets call then facets is empty. If is has some key string then it should return one with no facet values
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/.+?\/documents\/.+?":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces\/.+?":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces\/.+?\/children":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?":// when downloading a folder, it must return results from the url with /children appended to the end too
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/documents\/.+?\/versions":
                        string drive_endpoint = DRIVE_URL_PREFIX + RemoveWorkPrefix(filename);
                        return GetProxiedResponse(drive_endpoint);
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?\/children\/browse":
                        drive_endpoint = DRIVE_URL_PREFIX + TrimEnd(RemoveWorkPrefix(filename), 7);//the endpoint contains /children/browse at the end so we trim off /browse since its redundant
                        return GetProxiedResponse(drive_endpoint);
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/search\/filters":
                        return "{ \"data\": [], \"owners\": [], \"custom1\": [] }";
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/(|libraries\/[^\/]+?\/)users":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/users\/[^\/]+?\/my-matters\/subscriptions":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/folders\/recent":
                        return "{ \"data\": [], \"total_count\": 0 }";
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/(|[^\/]+?\/|\/)classes(|\/+?)":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?\/operations":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/groups\/[^\/]+?\/members":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/workspaces\/.+?\/operations":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/documents\/.+?\/operations":
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/search\/filters\/":
                    case @"^work\/web\/user-preferences":
                        return "{}";
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?\/path":
                        return "{ \"data\": {} }";
                    case @"^work\/api\/v2\/customers\/[^\/]+?\/libraries\/[^\/]+?\/folders\/.+?\/name-value-pairs":
                        return "{ \"data\": [] }";
                    default:
                        return string.Empty;
                }
            }

            //Used to trim off the specified length from the end of a string
            private string TrimEnd(string input, int trimLength)
            {
                return input.Substring(0, input.Length - trimLength);
            }

            // Given a url /a/b/c234/d this returns what's between the two segments specified. Given '/a/', '/d', it would return c234
            private string GetIDBetween(string path, string leftString, string rightString)
            {
                string returnValue = string.Empty;

                int pos1 = path.IndexOf(leftString, System.StringComparison.InvariantCulture);//including left string
                if (pos1 > -1)
                {
                    pos1 = pos1 + leftString.Length;
                    int pos2 = path.IndexOf(rightString, pos1 + 1, System.StringComparison.InvariantCulture);
                    if (pos2 > -1)
                    {
                        int count = pos2 - pos1;
                        if (count > 0)
                        {
                            returnValue = path.Substring(pos1, count);
                        }
                    }
                }
                return returnValue;
            }

            private bool HasKey(NameValueCollection queryParameters, string key)
            {
                return (queryParameters.Get(key) != null);
            }

            private bool IsFacetsCall(NameValueCollection queryParameters)
            {
                return HasKey(queryParameters, "facets");
            }

            // 'facets' key in the call to workspaces REST endpoint is what gets called when the owners/type/creation_date/location/last_activity/size/extension dropdowns must be populated on the left.
            // It has all the facets that are available on each of these drop downs
            private string GetResponseForFacetsCall(NameValueCollection queryParameters)
            {
                // Empty facets call is made to fill the filter dropdowns in the drowser. We don't need to return values there. It was only for static data before

                if (!HasKey(queryParameters, "facets"))
                {
                    return null;
                }
                return "{ \"data\": { \"facets\": { \"" + queryParameters.Get("facets") + "\":[] } } }";
            }

            /// <summary>
            /// Process the request. Returns true if the request should handle it and false if it should pass it on to WClient to process
            /// </summary>
            public bool ProcessRequest(string filename, IHttpListenerContext context)
            {
                bool bSuccess = false;

                string sMatchingPattern = GetMatchingPattern(filename);

                string redirectURL = GetRedirectUrl(filename, sMatchingPattern, context.Request);
                if (!string.IsNullOrEmpty(redirectURL))
                {
                    bSuccess = Redirect(context.Response, redirectURL);
                }
                else
                {
                    bSuccess = ReturnStaticResponse(sMatchingPattern, context, filename);
                }

                return bSuccess;
            }

            private bool Redirect(IHttpListenerResponse response, string redirectUrl)
            {
                response.Redirect(DRIVE_URL_PREFIX + redirectUrl); //creates a warning if it remains in the header, therefore it is set here as well as within this class
                response.StatusCode = 302; // moved
                response.ContentLength64 = 0;
                response.AddHeader("Date", DateTime.Now.ToString("r"));

                response.OutputStream.Close();
                response.OutputStream.Flush();

                return true;
            }

            private bool ReturnStaticResponse(string sMatchingPattern, IHttpListenerContext context, string filename)
            {
                bool bSuccess = false;

                string response = GetStaticResponse(sMatchingPattern, context.Request, filename);
                if (!string.IsNullOrEmpty(response))
                {
                    using (MemoryStream stream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(response)))
                    {
                        long length = stream != null ? stream.Length : 0;
                        bSuccess = ProcessResponse(stream, "application/json", DateTime.Now, length, context, filename, HttpStatusCode.OK);
                    }
                }
                else
                {
                    bSuccess = ProcessResponse(null, "application/json", DateTime.Now, 0, context, filename, HttpStatusCode.NotFound);
                }

                return bSuccess;
            }
            private string GetMatchingPattern(string filename)
            {
                foreach (string regex in RESTCallPatterns)
                {
                    if (Regex.IsMatch(filename, regex))
                    {
                        return regex;
                    }
                }

                return string.Empty;
            }

            //Removes string  'work/' from the start of the string
            private string RemoveWorkPrefix(string filename)
            {
                return filename.Substring(5, filename.Length - 5);// strip off 'work/' from the start
            }
        
    }
}
