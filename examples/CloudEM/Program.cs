/*
 * Signs in through ConnectionMgr, asks the server's own URL which email-management service serves
 * the mailbox, and then sends every later call to that service's connector. Each change (enroll,
 * link, edit, unlink) returns a job that Done reports on, and Print lists the mailbox's linked
 * folders after each group of steps. The links array built for the create step is reused for the
 * change and the delete.
 */
using System;
using System.Linq;
using dalveMex;
using weldaVo.IWInterfaces;
using weldaVo.Work.iwRestCloudEM;

namespace CloudEM
{
    /// <summary>
    /// Plays the mail client's side of the cloud email-management connector (029): signs in to the
    /// preferred server through ConnectionMgr (as 029 signs in again after a 401), finds the
    /// mailbox's service, enrolls the mailbox, links two mail folders to a server folder, lists
    /// them, changes one, deletes one, and prints what the service lists after each step.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Exit codes: 2 for too few arguments, 1 for a failed sign-in, otherwise 0, even when a
        /// step is refused.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: CloudEM.exe mailbox mailFolderId mailFolderId [server folder id, default DB1!2]");
                return 2;
            }
            // With the arguments "box m1 m2", workFolder is "DB1!2"; a fourth argument replaces
            // it, and any further arguments are ignored.
            string mailbox = args[0], workFolder = args.Length > 3 ? args[3] : "DB1!2";

            string token = ConnectionMgr.GetToken(false);
            IWWeldaVoServer server = ConnectionMgr.CurrentServer;
            if (token == null)
            {
                Console.Error.WriteLine("sign-in failed (README: the Servers and SignIn settings)");
                return 1;
            }
            // The first entry in Versions gives the service URL and enrollment state used from
            // here on.
            WRestResponseContracts.RespDiscoveryAPIData found = WRestCloudEMConnector.CreateInstance(server.Url).GetDiscoveryAPI(token, server.CustomerID, mailbox);
            IWCloudEMConnector cem = WRestCloudEMConnector.CreateInstance(found.Versions[0].URL);
            Console.WriteLine($"signed in to {server.Url} as {server.LoginUserID}; service {found.Versions[0].URL}, enrolled: {found.Versions[0].Enrolled}");

            Done("enroll " + mailbox, cem, cem.EnrollUserMailbox(token, server.LoginUserID, mailbox));
            // Each mail folder id fills both MailFolderGraphID and MailFolderID; the token comes
            // from the connector's AuthToken, not the sign-in token.
            MappedFolderInfo[] links = args.Skip(1).Take(2).Select(id => new MappedFolderInfo
            {
                Token = cem.AuthToken, MailboxID = mailbox, MailFolderGraphID = id, MailFolderID = id, WorkFolderID = workFolder
            }).ToArray();
            foreach (MappedFolderInfo link in links)
            {
                Done("link " + link.MailFolderGraphID + " to " + workFolder, cem, cem.CreateALinkedFolder(link));
            }
            Print("listed", cem, mailbox);

            // Reads the connector's AuthToken again instead of keeping the one copied when the
            // link was built.
            links[1].Token = cem.AuthToken;
            // The change is sent through CreateALinkedFolder with EditMode set, not through a
            // separate update call.
            links[1].EditMode = true;
            links[1].FileAsPrivate = true;
            links[1].DeleteAfterFiling = true;
            Done("change " + links[1].MailFolderGraphID + " (private, delete after filing)", cem, cem.CreateALinkedFolder(links[1]));
            Print("after the change", cem, mailbox);

            Done("delete " + links[0].MailFolderGraphID, cem, cem.UnLinkALinkedFolder(cem.AuthToken, mailbox, links[0].MailFolderGraphID));
            Print("after the delete", cem, mailbox);
            return 0;
        }

        /// <summary>Waits for the step's job, as the caller does, and prints its status.</summary>
        private static void Done(string step, IWCloudEMConnector cem, WRestResponseContracts.JobPostResponseData job)
        {
            // A null job counts as refused and shows the connector's last return code and
            // response; otherwise the job's status is queried once.
            string status = job == null ? $"refused ({cem.LastReturnCode}: {cem.LastResponse})" : cem.GetJobStatus(cem.AuthToken, job.JobQuery).ToString();
            Console.WriteLine($"{step}: job {job?.JobQuery} status {status}");
        }

        private static void Print(string step, IWCloudEMConnector cem, string mailbox)
        {
            WRestResponseContracts.SyncLinkedFoldersGetData all = cem.GetAllLinkedFolders(cem.AuthToken, mailbox);
            Console.WriteLine($"{step}: {all.Folders.Length} linked folder(s) of {mailbox}");
            foreach (WRestResponseContracts.LinkedFilingFolder folder in all.Folders)
            {
                Console.WriteLine($"  {folder.Id} -> {folder.Target.FolderId} private={folder.Options.FileAsPrivate} deleteAfterFiling={folder.Options.DeleteAfterFiling} broken={folder.Broken} by {folder.LastUser}");
            }
            // DeletedFolders can be null; the empty array makes the loop print nothing.
            foreach (WRestResponseContracts.ChangedLinkedFilingFolder deleted in all.DeletedFolders ?? new WRestResponseContracts.ChangedLinkedFilingFolder[0])
            {
                Console.WriteLine($"  deleted {deleted.Id} at {deleted.Timestamp}");
            }
        }
    }
}
