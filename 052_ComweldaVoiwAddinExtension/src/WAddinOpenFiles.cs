using System.Collections.Generic;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Open from the server (ribbon, backstage, File > Open): the documents the caller gave, else
    /// those chosen in the open picker, are brought into the local-copy store (checked out for
    /// editing, read-only for a read-only open) for the host to open. With nothing given and no
    /// dialog allowed, no file is returned and the host's own open dialog shows. An open from the
    /// backstage opens the item chosen there.
    /// </summary>
    public class WAddinOpenFiles : WAddinCommand, IWAddinOpenFiles, IWAddinBackstageViewAction
    {
        private readonly WAddinFiles _filesToOpen = new WAddinFiles();

        public IWEnumAttemptFileOperation FileOpenType { get; set; } = IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT;

        public IWAddinFiles FilesToOpen => _filesToOpen;

        public IWDocuments FilesToReopen => null;

        public override bool Enabled => true;

        /// <summary>The backstage item chosen, when the open comes from the backstage.</summary>
        public WAddinBackstageViewActionParams ActionParams { get; set; }

        protected override int ExecuteCommand()
        {
            _filesToOpen.Clear();
            if (ContextItems.ObjectByName("weldaVo.SelectedCommand") is IWEnumAttemptFileOperation selectedCommand)
            {
                FileOpenType = selectedCommand;
            }
            if (ActionParams.WObject is IWDocument chosen)
            {
                ContextItems.Add("weldaVo.SelectedWObject", chosen);
            }
            List<IWDocument> documents = SelectDocuments();
            if (documents == null)
            {
                return 1;
            }

            bool readOnly = FileOpenType == IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY;
            foreach (IWDocument document in documents)
            {
                _filesToOpen.Add(Fetch(document, readOnly));
            }
            return 0;
        }
    }
}
