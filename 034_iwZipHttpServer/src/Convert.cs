using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace iwZipHttpServer
{
    public static class Convert
    {
        private static string StreamToString(Stream stream)
            {
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }

            /// <summary>
            /// We first try to read in the query params from the body, since the 10.7 client POSTs the query params in the body instead of GETting it using query params in the url
            /// </summary>
            public static void GetQueryParamsFromBody(NameValueCollection queryParams, Stream inputStream)
            {
                // The whole stream is read here, so the body cannot be read again afterwards. Bad
                // JSON, or a body without "filters", throws before the first add and leaves
                // queryParams untouched.
                try
                {
                    string sInputRequest = StreamToString(inputStream);

                    JObject jobject = JObject.Parse(sInputRequest);

                    JToken filters = jobject["filters"];

                    AddToQueryParams(queryParams, "type", filters["type"]);
                    AddToQueryParams(queryParams, "owner", filters["owner"]);
                    AddToQueryParams(queryParams, "document_number", filters["document_number"]);
                    AddToQueryParams(queryParams, "anywhere", filters["anywhere"]);
                    AddToQueryParams(queryParams, "name", filters["name"]);
                    AddToQueryParams(queryParams, "description", filters["description"]);
                    // "limit" comes from the top level of the body; every other key comes from
                    // "filters".
                    AddToQueryParams(queryParams, "limit", jobject["limit"]);
                    AddToQueryParams(queryParams, "container_id", filters["container_id"]);
                }
                catch (System.Exception)
                {
                    //ignore any exception. But we really don't expect any exception
                }
            }

            /// <summary>
            /// Returns the "documents" value as JSON text, or an empty string when the body is not
            /// JSON or has no "documents" key.
            /// </summary>
            public static string GetDocumentsArrayFromBody(Stream inputStream)
            {
                string sDocRequest = string.Empty;

                try
                {
                    JObject jobject = JObject.Parse(StreamToString(inputStream));
                    sDocRequest = jobject["documents"].ToString();
                }
                catch
                {
                }

                return sDocRequest;
            }

            /// <summary>
            /// Keys already present, such as those from the URL query, win over body values. Null
            /// tokens and empty strings are never added.
            /// </summary>
            private static void AddToQueryParams(NameValueCollection queryParams, string name, JToken value)
            {
                // Only add to query params if it doesn't exist already
                if (queryParams[name] == null)
                {
                    string sValue = value != null ? value.ToString() : string.Empty;

                    if (!string.IsNullOrEmpty(sValue))
                    {
                        queryParams.Add(name, sValue);
                    }
                }
            }
        
    }
}
