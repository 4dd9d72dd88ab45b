using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The offline documents pane ("weldaVo.SyncOffline"): the local copies with changes not yet on
    /// the server (changed, or checked out to the user), listed in the pane (the "ParentControl"
    /// the add-in hands in) with their count in "weldaVo.OfflineDocumentCount". The pane's Sync
    /// button checks each changed copy in as its document's next version and releases the
    /// check-outs of the others.
    /// </summary>
    public class WAddinSyncOffline : WAddinCommand
    {
        public override bool Enabled => Server?.IsReachable == true;

        protected override int ExecuteCommand()
        {
            List<IWDocument> pending = PendingDocuments();
            ContextItems.Add("weldaVo.OfflineDocumentCount", pending.Count);
            if (ContextItems.ObjectByName("ParentControl") is Control host)
            {
                Show(host, pending);
            }
            return 0;
        }

        /// <summary>The local copies whose documents need the server: changed, or checked out to the user.</summary>
        private List<IWDocument> PendingDocuments()
        {
            return Directory.EnumerateFiles(SysWorkFolder.DocumentRoot, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".prf", StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
                .Select(WDocProfileManager.GetWDocumentFromPath)
                .Where(d => d != null && !d.IsVirtual && (WDocumentManager.IsWorkSiteFileModified(d, Options, false) || IsMine(d)))
                .ToList();
        }

        private bool IsMine(IWDocument document) =>
            document.IsCheckedOut && string.Equals(document.in_use_by, ServerOf(document)?.LoginUserID, StringComparison.OrdinalIgnoreCase);

        private void Show(Control host, List<IWDocument> pending)
        {
            host.Controls.Clear();
            var list = new ListBox { Name = "OfflineDocuments", Dock = DockStyle.Fill };
            list.Items.AddRange(pending.Select(d => (object)$"{d.Description} ({d.ID})").ToArray());
            var sync = new Button { Name = "Sync", Text = "Sync", Dock = DockStyle.Bottom };
            sync.Click += (sender, e) =>
            {
                Sync(pending);
                Show(host, PendingDocuments());
            };
            host.Controls.Add(list);
            host.Controls.Add(sync);
        }

        /// <summary>Checks in the changed copies and releases the others; a document whose server does not answer stays.</summary>
        private void Sync(IEnumerable<IWDocument> pending)
        {
            foreach (IWDocument document in pending)
            {
                IWWeldaVoServer server = ServerOf(document);
                if (!Connect(server) || FileUtil.IsInUse(document.FilePath))
                {
                    continue;
                }
                if (WDocumentManager.IsWorkSiteFileModified(document, Options, false))
                {
                    if (CheckInNewVersion(server, document, document.FilePath) == null)
                    {
                        Log.Warn($"sync of {document.FilePath} refused");
                    }
                }
                else if (server.RestAgency.DocumentAgent.UnlockDocument(document))
                {
                    document.IsCheckedOut = false;
                    WDocProfileManager.WriteDocumentProfile(document, document.FilePath);
                }
            }
        }
    }
}
