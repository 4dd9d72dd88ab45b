// Part of the document-server stand-in (stubs/WorkServer): the cloud email-management service routes (029).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// The cloud email-management service under <c>cem/v1/</c>, found through the discovery route
    /// <c>cem/api/customers/{customer}/mailboxes/{mailbox}</c>. Every request carries the
    /// document-server sign-in token as Cem-Work-Auth (401 when it is missing or expired); the
    /// Cem-Graph-Auth token of the mail service is passed through unchecked (that sign-in service
    /// is not rebuilt). State: the tenant's enrollment (mailbox → user), activated users, linked
    /// folders per mailbox (by the mail folder's graph id; a deleted link is archived, so the sync
    /// list can report it) and filing retries. Each change is done at once and answered 202 with
    /// a job to poll at <c>jobs/{id}</c>; enrolling mailboxes gives one child job per mailbox.
    /// </summary>
    public static class CloudEMRoutes
    {
        /// <summary>
        /// Base path of the service: every route but discovery is built on it, and Discovery hands
        /// it out in absolute form as base_url, so a client finds the rest of the service from the
        /// discovery answer alone.
        /// </summary>
        public const string Api = "cem/v1/";

        /// <summary>
        /// Template of a mailbox's linked folders; the {mailbox} and {folder} placeholders become
        /// call["mailbox"] and call["folder"], and the single-link routes append "/{folder}" to it.
        /// </summary>
        private const string Mailbox = Api + "mailboxes/{mailbox}/linked-folders";

        /// <summary>
        /// Every route is registered anonymous, so the router checks no session. Each handler
        /// checks Cem-Work-Auth itself, either by calling User directly or through OwnMailbox or
        /// ActiveLink, which call it first.
        /// </summary>
        public static void Register(Router router)
        {
            router.Add("GET", "cem/api/customers/{customer}/mailboxes/{mailbox}", Discovery, anonymous: true);
            // Even this read can change the store, because Enrollment creates the record on first
            // use and then sets Changed.
            router.Add("GET", Api + "enrollment", call => { User(call); call.Data(Enrollment(call)); }, anonymous: true);
            router.Add("POST", Api, Enroll, anonymous: true);
            router.Add("GET", Api + "me", Me, anonymous: true);
            router.Add("POST", Api + "me", Activate, anonymous: true);
            router.Add("GET", Api + "jobs/{job}", call =>
            {
                User(call);
                // Job ids are compared as strings, matching the string that Job stores; an unknown
                // id answers 404.
                call.Data(Public(call.Store.Items("cem_jobs").FirstOrDefault(j => (string)j["job_id"] == call["job"]) ?? throw ApiException.NotFound("job " + call["job"])));
            }, anonymous: true);
            // Archived links stay in the store for the sync list but are left out here.
            router.Add("GET", Mailbox, call => call.Data(new JArray(Links(call, OwnMailbox(call)).Where(l => l["archived_date_time"] == null))), anonymous: true);
            router.Add("POST", Mailbox, Link, anonymous: true);
            router.Add("GET", Mailbox + "/{folder}", call => call.Data(Public(ActiveLink(call))), anonymous: true);
            router.Add("PATCH", Mailbox + "/{folder}", ChangeLink, anonymous: true);
            // Deleting only archives the link, so SyncList can report it under deleted. A second
            // DELETE of the same folder answers 404, because ActiveLink skips archived links.
            router.Add("DELETE", Mailbox + "/{folder}", call =>
            {
                JObject link = ActiveLink(call);
                link["archived_date_time"] = Now;
                Job(call, "unlink");
            }, anonymous: true);
            router.Add("GET", Api + "sync/mailboxes/{mailbox}/linked-folders", SyncList, anonymous: true);
            router.Add("POST", Api + "sync/mailboxes/{mailbox}/linked-folders/{folder}", Sync, anonymous: true);
            router.Add("POST", Api + "filings-retry/mailboxes/{mailbox}", RetryFiling, anonymous: true);
        }

        /// <summary>
        /// Round-trip ISO 8601 text of Store.Now; every timestamp in this service is stored and
        /// answered in this form.
        /// </summary>
        private static string Now => Store.Now.ToString("o");

        private static JObject Public(JObject record) => Store.Public(record);

        /// <summary>The signed-in user of the Cem-Work-Auth token.</summary>
        private static JObject User(Call call)
        {
            // Setting call.User here is what lets later steps such as Apply, Link and RetryFiling
            // read call.User["id"], so User must run before them.
            call.User = call.Store.UserForToken(call.RequestHeader("Cem-Work-Auth"));
            return call.User ?? throw new ApiException(401, "unauthorized", "missing or expired Cem-Work-Auth token");
        }

        /// <summary>The tenant's enrollment, made on first use from the store's customer and first library.</summary>
        private static JObject Enrollment(Call call)
        {
            JObject cem = call.Store.Object("cem");
            // The pattern also fails when the value is null or is not an object, and then a fresh
            // enrollment replaces it.
            if (!(cem["enrollment"] is JObject enrollment))
            {
                // With no libraries in the store, library is null and work_tenant.library_id is
                // stored as null.
                JObject library = call.Store.Items("libraries").FirstOrDefault();
                cem["enrollment"] = enrollment = new JObject
                {
                    ["id"] = call.Store.CustomerId,
                    ["par_key"] = "par-" + call.Store.CustomerId,
                    ["work_tenant"] = new JObject { ["customer_id"] = call.Store.CustomerId, ["library_id"] = library?["id"], ["host"] = call.Store.ServerName },
                    ["enrollment"] = new JObject { ["mailboxes"] = new JObject(), ["allow_all"] = false, ["notify_mailbox_id"] = null },
                    ["options"] = new JObject { ["firm_id"] = call.Store.CustomerId, ["old_firm_ids"] = new JArray(), ["database_aliases"] = new JObject(), ["linked_folder_suffix"] = " (linked)", ["old_linked_folder_suffixes"] = new JArray() },
                    ["created_date_time"] = Now,
                    ["modified_date_time"] = Now,
                    ["disabled"] = false,
                    ["client_initiated_enrollment_enabled"] = true
                };
                call.Changed = true;
            }
            return enrollment;
        }

        private static JObject Mailboxes(Call call) => (JObject)Enrollment(call)["enrollment"]["mailboxes"];

        /// <summary>
        /// A user counts as enrolled when any mailbox maps to their id, compared ignoring case; the
        /// mailbox values are the owner ids that Enroll writes.
        /// </summary>
        private static bool Enrolled(Call call, JObject user) => Mailboxes(call).Properties().Any(p => string.Equals((string)p.Value, (string)user["id"], StringComparison.OrdinalIgnoreCase));

        /// <summary>The route's mailbox: enrolled, and the caller's.</summary>
        private static string OwnMailbox(Call call)
        {
            JObject user = User(call);
            // The mailbox key is matched exactly, while the owner is compared ignoring case. A
            // mailbox that is not enrolled answers 404, and one that belongs to another user
            // answers 403.
            string owner = (string)Mailboxes(call)[call["mailbox"]] ?? throw ApiException.NotFound("enrolled mailbox " + call["mailbox"]);
            if (!string.Equals(owner, (string)user["id"], StringComparison.OrdinalIgnoreCase))
            {
                throw new ApiException(403, "forbidden", "mailbox " + call["mailbox"] + " belongs to " + owner);
            }
            return call["mailbox"];
        }

        /// <summary>Records a finished job (or a parent of child jobs) and answers 202 with its query.</summary>
        private static JObject Job(Call call, string category, int status = 200, JArray children = null, JObject error = null, bool answer = true)
        {
            // The id is the store's next number for cem_jobs, kept as text, so that the jobs route
            // can find it by string.
            string id = call.Store.Next("cem_jobs").ToString();
            // Work is finished before the job is recorded, so the default status is 200. A parent
            // job carries its children's relative queries in child_job_queries.
            var job = new JObject { ["job_id"] = id, ["status_code"] = status, ["job_category"] = category, ["job_error"] = error, ["child_job_queries"] = children ?? new JArray() };
            call.Store.Array("cem_jobs").Add(job);
            call.Changed = true;
            // Child jobs pass answer: false, so only their parent answers the request. Call.Bytes
            // would also drop any answer after the first.
            if (answer)
            {
                // job_query is relative ("jobs/" + id) and meant to be resolved against base_url;
                // the job is already done, so the estimate is 0.
                call.Send(202, new JObject { ["data"] = new JObject { ["job_id"] = id, ["job_query"] = "jobs/" + id, ["estimated_completion_time"] = 0, ["job_category"] = category } });
            }
            return job;
        }

        private static void Discovery(Call call)
        {
            User(call);
            // An absolute URL, so the endpoints below need no further joining by the client.
            string baseUrl = call.Url(Api);
            call.Data(new JObject
            {
                ["location"] = new JObject { ["customer_id"] = call.Store.CustomerId, ["mailbox_id"] = call["mailbox"], ["region"] = call.Store.Items("libraries").FirstOrDefault()?["region"] },
                ["versions"] = new JArray(new JObject
                {
                    ["name"] = "cem", ["customer_url"] = call.Url(string.Empty), ["base_url"] = baseUrl, ["self_enrollment_endpoint"] = baseUrl,
                    ["enrollment_url"] = baseUrl + "enrollment", ["enrolled"] = Mailboxes(call)[call["mailbox"]] != null, ["version"] = "1"
                })
            });
        }

        /// <summary>POST {base}/ {"mailboxes":[{id, owner{work_user_id, mailbox_id}}]}: one child job per mailbox; an unknown user fails its job.</summary>
        private static void Enroll(Call call)
        {
            User(call);
            var children = new JArray();
            // The body must hold a mailboxes array, or the request answers 400. Entries that are
            // not objects are skipped by Children<JObject>.
            foreach (JObject mailbox in (call.Json["mailboxes"] as JArray ?? throw ApiException.BadRequest("mailboxes[] is expected")).Children<JObject>())
            {
                string id = (string)mailbox["id"];
                JObject owner = call.Store.FindUser((string)mailbox["owner"]?["work_user_id"]);
                // A mailbox without an id, or whose owner is not found, does not stop the request.
                // It gets a child job with status 404 and an error, while the parent still answers
                // 202. For example, two mailboxes where one has an unknown owner record a 404
                // child, a 200 child, then the parent with both queries.
                if (string.IsNullOrEmpty(id) || owner == null)
                {
                    JObject failed = Job(call, "enrollment", 404, error: new JObject { ["code"] = "not_found", ["message"] = $"mailbox {id} or its owner is unknown" }, answer: false);
                    children.Add("jobs/" + failed["job_id"]);
                    continue;
                }
                // Enrolling a mailbox again overwrites its owner.
                Mailboxes(call)[id] = owner["id"];
                Enrollment(call)["modified_date_time"] = Now;
                children.Add("jobs/" + Job(call, "enrollment", answer: false)["job_id"]);
            }
            // The parent is recorded after its children, with status 202 and their queries, and it
            // is the only job answered.
            Job(call, "enrollment", 202, children);
        }

        private static void Me(Call call)
        {
            // Here migrated is always false, and activated is true once Activate has stored a time
            // under the user's id.
            JObject user = User(call);
            JObject enrollment = Enrollment(call);
            call.Data(new JObject
            {
                ["enrolled"] = Enrolled(call, user),
                ["activated"] = call.Store.Object("cem")["activated"]?[(string)user["id"]] != null,
                ["migrated"] = false,
                ["disabled"] = enrollment["disabled"],
                ["client_initiated_enrollment_enabled"] = enrollment["client_initiated_enrollment_enabled"],
                ["options"] = enrollment["options"]
            });
        }

        private static void Activate(Call call)
        {
            JObject user = User(call);
            // Activation needs at least one enrolled mailbox of the user, or the request answers
            // 409.
            if (!Enrolled(call, user))
            {
                throw ApiException.Conflict("no mailbox of " + user["id"] + " is enrolled");
            }
            JObject cem = call.Store.Object("cem");
            // The activated map is created on first use; activating again overwrites the stored
            // time.
            JObject activated = cem["activated"] as JObject ?? (JObject)(cem["activated"] = new JObject());
            activated[(string)user["id"]] = Now;
            Job(call, "activation");
        }

        private static System.Collections.Generic.IEnumerable<JObject> Links(Call call, string mailbox)
        {
            // Mailbox ids are compared exactly, and archived links are included; callers filter on
            // archived_date_time themselves.
            return call.Store.Items("cem_linked_folders").Where(l => (string)l["mailbox_id"] == mailbox);
        }

        private static JObject ActiveLink(Call call)
        {
            // Only a link that is not archived matches, because one mail folder can have archived
            // records beside its current link.
            return Links(call, OwnMailbox(call)).FirstOrDefault(l => (string)l["id"] == call["folder"] && l["archived_date_time"] == null)
                ?? throw ApiException.NotFound("linked folder " + call["folder"]);
        }

        /// <summary>Takes target and options from the body; the link is broken when the target folder does not exist.</summary>
        private static void Apply(Call call, JObject link, JToken body)
        {
            // A target or options missing from the body keeps the previous value. On creation
            // there is none, so the field stays null.
            link["target"] = body["target"] ?? link["target"];
            link["options"] = body["options"] ?? link["options"];
            // broken is recomputed on each create and change from whether the store finds the
            // folder in target.folder_id. It is not updated later if that folder appears or goes
            // away.
            link["broken"] = call.Store.TryContainer(null, (string)link["target"]?["folder_id"]) == null;
            link["last_user"] = call.User["id"];
            // A missing or null sync_after counts as false.
            if ((bool?)body["sync_after"] ?? false)
            {
                link["last_sync_date_time"] = Now;
            }
        }

        /// <summary>POST mailboxes/{mailbox}/linked-folders {source, target, options, sync_after}: the link's id is source.mail_folder_id.</summary>
        private static void Link(Call call)
        {
            string mailbox = OwnMailbox(call);
            JToken body = call.Json;
            // The mail folder's id becomes the link's id; without it the request answers 400.
            string id = (string)body["source"]?["mail_folder_id"] ?? throw ApiException.BadRequest("source.mail_folder_id is expected");
            // Only active links count as duplicates, so a folder unlinked earlier can be linked
            // again. That leaves its archived record beside the new one.
            if (Links(call, mailbox).Any(l => (string)l["id"] == id && l["archived_date_time"] == null))
            {
                throw ApiException.Conflict("mail folder " + id + " is already linked");
            }
            var link = new JObject
            {
                ["id"] = id, ["mailbox_id"] = mailbox, ["source"] = body["source"], ["inactive"] = false,
                ["created_date_time"] = Now, ["created_by"] = call.User["id"]
            };
            // Apply runs before the link is stored and reads call.User, which OwnMailbox has
            // already set.
            Apply(call, link, body);
            call.Store.Array("cem_linked_folders").Add(link);
            Job(call, "link");
        }

        private static void ChangeLink(Call call)
        {
            Apply(call, ActiveLink(call), call.Json);
            Job(call, "link");
        }

        /// <summary>GET sync/mailboxes/{mailbox}/linked-folders: the links, with the archived and broken ones listed apart.</summary>
        private static void SyncList(Call call)
        {
            // Each listing raises the stored delta counter by one, so successive calls answer
            // delta_token "1", "2" and so on. Every list is built from all of the mailbox's links
            // each time.
            var links = Links(call, OwnMailbox(call)).ToList();
            var active = links.Where(l => l["archived_date_time"] == null).ToList();
            JObject cem = call.Store.Object("cem");
            cem["delta"] = ((long?)cem["delta"] ?? 0) + 1;
            call.Changed = true;
            call.Data(new JObject
            {
                ["delta_token"] = cem["delta"].ToString(),
                ["upserted"] = new JArray(active.Select(Public)),
                ["deleted"] = new JArray(links.Where(l => l["archived_date_time"] != null).Select(l => new JObject { ["id"] = l["id"], ["timestamp"] = l["archived_date_time"] })),
                ["broken"] = new JArray(active.Where(l => (bool?)l["broken"] ?? false).Select(l => new JObject { ["id"] = l["id"], ["timestamp"] = l["last_sync_date_time"] })),
                ["filed"] = new JArray(active.Where(l => l["last_filed_date_time"] != null).Select(l => new JObject { ["id"] = l["id"], ["timestamp"] = l["last_filed_date_time"] })),
                ["last_sync_date_time"] = Now,
                ["inactive_threshold_in_days"] = 30
            });
        }

        /// <summary>POST sync/…/{folder} {delay_sync}: syncs now, or schedules the sync for later.</summary>
        private static void Sync(Call call)
        {
            JObject link = ActiveLink(call);
            // With delay_sync true, the sync is only scheduled 15 minutes after Store.Now and
            // last_sync_date_time stays unchanged. Otherwise the link is marked synced now.
            if ((bool?)call.Json["delay_sync"] ?? false)
            {
                link["next_scheduled_sync_date_time"] = Store.Now.AddMinutes(15).ToString("o");
            }
            else
            {
                link["last_sync_date_time"] = Now;
            }
            Job(call, "sync");
        }

        /// <summary>
        /// The retry request is only recorded with the scope as sent, plus the caller and time, and
        /// is then answered as a finished job.
        /// </summary>
        private static void RetryFiling(Call call)
        {
            string mailbox = OwnMailbox(call);
            JToken body = call.Json;
            call.Store.Array("cem_filing_retries").Add(new JObject { ["mailbox_id"] = mailbox, ["scope"] = body["scope"], ["user"] = call.User["id"], ["date"] = Now });
            Job(call, "filing-retry");
        }
    }
}
