using System.Collections.Generic;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The base of the commands that bring server documents into the active file (insert,
    /// compare, combine): the documents given by the caller or chosen in the picker are fetched
    /// read-only into the local-copy store and handed back in SelectedFiles, on which the add-in
    /// then does the operation (AttemptFileOperation).
    /// </summary>
    public abstract class WAddinFilesCommand : WAddinCommand, IWAddinFilesHandler
    {
        private readonly WAddinFiles _selectedFiles = new WAddinFiles();

        public IWAddinFile ActiveFile { get; set; }

        public IWAddinFiles SelectedFiles => _selectedFiles;

        public abstract IWEnumAttemptFileOperation AttemptFileOperation { get; }

        protected override int ExecuteCommand()
        {
            _selectedFiles.Clear();
            List<IWDocument> documents = SelectDocuments();
            if (documents == null || documents.Count == 0)
            {
                return 1;
            }
            foreach (IWDocument document in documents)
            {
                var file = (WAddinFile)Fetch(document, true);
                file.LinkDisplayText = document.Description;
                file.LinkedTarget = file.WDocument.IWL;
                _selectedFiles.Add(file);
            }
            return 0;
        }
    }
}
