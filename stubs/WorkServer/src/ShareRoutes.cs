// Part of the document-server stand-in (stubs/WorkServer): the secure-share service routes (002, 030).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// The secure-share service under <c>share/api/v2/</c> (its web address is <c>share/</c>).
    /// A session is opened by POST sessions with an X-SSO-Token: the stand-in takes a live
    /// document-server sign-in token as the single sign-on token (the product's token issuer is
    /// not rebuilt), and answers a share X-Auth-Token and an X-Client-Id in the headers. Both go
    /// with every later request; the share session ends with its sign-in token (so
    /// <c>admin/expire-tokens</c> ends it too), and then the routes answer 401.
    /// State: draft e-mails with attachments (content under files/share/), sent secure messages
    /// with a web link (<c>share/messages/{link}</c>, answered without a session until it expires),
    /// and documents uploaded into the document server's folders.
    /// </summary>
    public static class ShareRoutes
    {
        public const string Api = "share/api/v2/";

        /// <summary>Share token → (sign-in token, client id); in memory only, like the sign-in tokens.</summary>
        private static readonly Dictionary<string, (string Sso, string ClientId)> Sessions = new Dictionary<string, (string, string)>();

        public static void Register(Router router)
        {
            router.Add("POST", Api + "sessions", OpenSession, anonymous: true);
            router.Add("POST", Api + "emails", call => call.Send(201, EmailView(call, NewDraft(call, Session(call)))), anonymous: true);
            router.Add("GET", Api + "emails", call =>
            {
                JObject user = Session(call);
                call.Send(200, new JObject { ["emails"] = new JArray(Emails(call).Where(e => Owns(user, e)).Select(e => EmailView(call, e))) });
            }, anonymous: true);
            router.Add("GET", Api + "emails/{email}", call => call.Send(200, EmailView(call, Email(call, Session(call), call["email"]))), anonymous: true);
            router.Add("PUT", Api + "emails/{email}/attachment", UploadAttachment, anonymous: true);
            router.Add("PUT", Api + "emails/{email}/content", CreateMessage, anonymous: true);
            router.Add("DELETE", Api + "email-attachments/{email}/{attachment}", DeleteAttachment, anonymous: true);
            router.Add("POST", Api + "documents/{folder}", UploadDocument, anonymous: true);
            router.Add("GET", "share/messages/{link}", OpenLink, anonymous: true);
        }

        private static string NewToken()
        {
            var bytes = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        private static void OpenSession(Call call)
        {
            string sso = call.RequestHeader("X-SSO-Token");
            JObject user = call.Store.UserForToken(sso) ?? throw new ApiException(401, "unauthorized", "missing or expired X-SSO-Token");
            string token = NewToken();
            Sessions[token] = (sso, NewToken());
            call.Header(Call.TokenName, token);
            call.Header("X-Client-Id", Sessions[token].ClientId);
            call.Send(200, new JObject { ["userId"] = user["id"] });
        }

        /// <summary>The session's user: a known share token whose sign-in is live, with its client id.</summary>
        private static JObject Session(Call call)
        {
            if (call.Token != null && Sessions.TryGetValue(call.Token, out var session) && session.ClientId == call.RequestHeader("X-Client-Id"))
            {
                call.User = call.Store.UserForToken(session.Sso);
                if (call.User != null)
                {
                    return call.User;
                }
                Sessions.Remove(call.Token);
            }
            throw new ApiException(401, "unauthorized", "missing, unknown or expired share X-Auth-Token");
        }

        private static IEnumerable<JObject> Emails(Call call) => call.Store.Items("share_emails");

        private static bool Owns(JObject user, JObject email) => string.Equals((string)email["owner"], (string)user["id"], StringComparison.OrdinalIgnoreCase);

        private static JObject Email(Call call, JObject user, string id)
        {
            return Emails(call).FirstOrDefault(e => (string)e["id"] == id && Owns(user, e)) ?? throw ApiException.NotFound("email " + id);
        }

        private static JObject Draft(Call call, JObject user, string id)
        {
            JObject email = Email(call, user, id);
            if ((string)email["status"] != "draft")
            {
                throw ApiException.Conflict("email " + id + " is already sent");
            }
            return email;
        }

        private static string Link(Call call, JObject email) => call.Url("share/messages/" + email["_link"]);

        private static JObject EmailView(Call call, JObject email)
        {
            var view = Store.Public(email);
            view["link"] = Link(call, email);
            view["attachments"] = new JArray(((JArray)view["attachments"]).Children<JObject>().Select(a => AttachmentView(email, a)));
            return view;
        }

        private static JObject AttachmentView(JObject email, JObject attachment)
        {
            var view = Store.Public(attachment);
            view["emailId"] = email["id"];
            return view;
        }

        /// <summary>The uploaded body: its length must be the fileSize query value; the name comes from Content-Disposition.</summary>
        private static (byte[] Content, string Name, string Extension) ReadFile(Call call)
        {
            byte[] content = call.Body;
            if (call.Q("fileSize") != content.LongLength.ToString())
            {
                throw ApiException.BadRequest($"fileSize {call.Q("fileSize")} does not match the {content.LongLength} bytes sent");
            }
            string disposition = call.RequestHeader("Content-Disposition") ?? string.Empty;
            int at = disposition.IndexOf("filename*=UTF-8''", StringComparison.OrdinalIgnoreCase);
            string name = at < 0 ? null : Uri.UnescapeDataString(disposition.Substring(at + 17).Split(';')[0].Trim());
            if (string.IsNullOrWhiteSpace(name))
            {
                throw ApiException.BadRequest("the upload has no file name (Content-Disposition filename*)");
            }
            int dot = name.LastIndexOf('.');
            return (content, name, dot < 0 ? string.Empty : name.Substring(dot + 1).ToLowerInvariant());
        }

        /// <summary>PUT emails/{email}/attachment?fileSize=: the e-mail "null" is a new draft, made by this upload.</summary>
        private static void UploadAttachment(Call call)
        {
            JObject user = Session(call);
            var file = ReadFile(call);
            JObject email = call["email"] == "null" ? NewDraft(call, user) : Draft(call, user, call["email"]);
            var attachment = new JObject
            {
                ["id"] = call.Store.Next("share_attachments").ToString(),
                ["name"] = file.Name,
                ["library"] = email["library"],
                ["extension"] = file.Extension
            };
            call.Store.WriteContent(attachment, $"files/share/{email["id"]}/{attachment["id"]}", file.Content);
            ((JArray)email["attachments"]).Add(attachment);
            call.Changed = true;
            call.Header("Location", Link(call, email));
            call.Send(201, AttachmentView(email, attachment));
        }

        private static JObject NewDraft(Call call, JObject user)
        {
            var email = new JObject
            {
                ["id"] = call.Store.Next("share_emails").ToString(),
                ["owner"] = user["id"],
                ["library"] = user["preferred_database"] ?? call.Store.Items("libraries").FirstOrDefault()?["id"],
                ["status"] = "draft",
                ["created"] = Store.Now,
                ["attachments"] = new JArray(),
                ["_link"] = NewToken()
            };
            call.Store.Array("share_emails").Add(email);
            call.Changed = true;
            return email;
        }

        /// <summary>PUT emails/{email}/content: sends the draft as a secure message; answers it with its web link.</summary>
        private static void CreateMessage(Call call)
        {
            JObject email = Draft(call, Session(call), call["email"]);
            if (!((JArray)email["attachments"]).Any())
            {
                throw ApiException.BadRequest("email " + email["id"] + " has no attachments");
            }
            JToken body = call.Json;
            foreach (string key in new[] { "subject", "to", "cc", "bcc", "body", "resharing", "watermark" })
            {
                email[key] = body[key];
            }
            long expiration = (long?)body["expirationTime"] ?? 0;
            email["expires"] = expiration > 0 ? (JToken)DateTimeOffset.FromUnixTimeMilliseconds(expiration).UtcDateTime : null;
            email["status"] = "sent";
            email["sent"] = Store.Now;
            call.Changed = true;
            call.Send(200, EmailView(call, email));
        }

        private static void DeleteAttachment(Call call)
        {
            JObject email = Draft(call, Session(call), call["email"]);
            JObject attachment = ((JArray)email["attachments"]).Children<JObject>().FirstOrDefault(a => (string)a["id"] == call["attachment"])
                ?? throw ApiException.NotFound("attachment " + call["attachment"]);
            call.Store.DeleteContent(attachment);
            attachment.Remove();
            call.Changed = true;
            call.Send(200, new JObject { ["deleted"] = call["attachment"] });
        }

        /// <summary>POST documents/{folder}?collision=rename&amp;fileSize=: the folder is a document-server folder id (LIB!n).</summary>
        private static void UploadDocument(Call call)
        {
            JObject user = Session(call);
            JObject folder = call.Store.TryContainer(null, call["folder"]) ?? throw ApiException.NotFound("folder " + call["folder"]);
            var file = ReadFile(call);
            var taken = new HashSet<string>(call.Store.Items("share_documents").Where(d => (string)d["folderId"] == (string)folder["id"]).Select(d => (string)d["name"]), StringComparer.OrdinalIgnoreCase);
            string name = file.Name;
            if (taken.Contains(name) && call.Q("collision") != "rename")
            {
                throw ApiException.Conflict(name + " exists in folder " + folder["id"]);
            }
            string stem = file.Extension.Length == 0 ? name : name.Substring(0, name.Length - file.Extension.Length - 1);
            for (int i = 2; taken.Contains(name); i++)
            {
                name = file.Extension.Length == 0 ? $"{stem} ({i})" : $"{stem} ({i}).{file.Extension}";
            }
            var document = new JObject
            {
                ["documentId"] = call.Store.CustomerId + "!" + call.Store.Next("share_documents"),
                ["folderId"] = folder["id"],
                ["name"] = name,
                ["library"] = folder["database"],
                ["extension"] = file.Extension,
                ["owner"] = user["id"]
            };
            call.Store.WriteContent(document, "files/share/documents/" + ((string)document["documentId"]).Replace('!', '_'), file.Content);
            call.Store.Array("share_documents").Add(document);
            call.Changed = true;
            call.Send(201, Store.Public(document));
        }

        /// <summary>GET share/messages/{link}: what the recipient sees, until the message expires.</summary>
        private static void OpenLink(Call call)
        {
            JObject email = Emails(call).FirstOrDefault(e => (string)e["_link"] == call["link"] && (string)e["status"] == "sent")
                ?? throw ApiException.NotFound("message");
            if (email["expires"]?.Type == JTokenType.Date && (DateTime)email["expires"] < Store.Now)
            {
                throw new ApiException(410, "expired", "the message expired on " + email["expires"]);
            }
            var view = EmailView(call, email);
            view.Remove("bcc");
            call.Send(200, view);
        }
    }
}
