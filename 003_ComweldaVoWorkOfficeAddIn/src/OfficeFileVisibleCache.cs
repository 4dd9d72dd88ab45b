using System;
using System.Collections;
using IwCmds = Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Integration.Objects;

namespace Com.weldaVo.WorkOfficeAddIn
{
    //1. No entry in the list for document -- no action and open it normally
    //2. Document opened as hidden - create an entry 
    //3. Document opened as visible first -- no entry; create one with visible
    //4. Open an existing document which is already cached and wasn't closed earlier, modify status to visible
    //5. File_Close -- remove the item from the document cache irrespective of visible / non-visible
    public class OfficeFileVisibleCache
    {
        /// <summary>
        /// Both lists hold lower-cased full names, so C:\A.docx and c:\a.docx are the same entry.
        /// Names are added only through OnFileNewOrOpen, which first removes the name from both
        /// lists, so a name is in at most one list.
        /// </summary>
        private readonly ArrayList _aOpenedHiddenDocument;
        private readonly ArrayList _aOpenedVisibleDocument;

        public OfficeFileVisibleCache()
        {
            _aOpenedHiddenDocument = new ArrayList();
            _aOpenedVisibleDocument = new ArrayList();
        }

        /// <summary>
        /// Wraps the raw COM document and application. The wrapper is returned so the caller can
        /// reuse it.
        /// </summary>
        public IWOfficeDocument OnFileNewOrOpen(object oDoc, object oApp)
        {
            if (oDoc == null)
                throw new ArgumentNullException("oDoc");

            if (oApp == null)
                throw new ArgumentNullException("oApp");

            IWOfficeDocument doc = WOfficeDocumentFactory.CreateOfficeDocument(oDoc, oApp);
            OnFileNewOrOpen(doc);

            return doc;
        }

        public void OnFileNewOrOpen(IWOfficeDocument officeDocument)
        {
            //Try to remove the document from @aOpenedDocument;
            RemoveCachedFile(officeDocument, null);
            // When the document or its IsVisible is null, nothing is added.
            AddFile2Cache(officeDocument, officeDocument?.IsVisible);
        }

        public void RemoveCache(object oDoc, object oApp)
        {
            if (oDoc == null)
                throw new ArgumentNullException("oDoc");

            if (oApp == null)
                throw new ArgumentNullException("oApp");

            IWOfficeDocument doc = WOfficeDocumentFactory.CreateOfficeDocument(oDoc, oApp);
            RemoveCache(doc);
        }

        public void RemoveCache(IWOfficeDocument officeDocument)
        {
            // This removes only from the list matching the current visibility. If the visibility
            // changed since opening, the entry stays in the other list.
            RemoveCachedFile(officeDocument, officeDocument?.IsVisible);
        }

        //Checks whether Office handler needs to do any work on the document
        //and returns false if it doesn't need to do anything, true otherwise
        public bool ShouldHandleFile(object oDoc, object oApp)
        {
            if (oDoc == null)
                throw new ArgumentNullException("oDoc");

            if (oApp == null)
                throw new ArgumentNullException("oApp");

            IWOfficeDocument doc = WOfficeDocumentFactory.CreateOfficeDocument(oDoc, oApp);
            return ShouldHandleFile(doc);
        }

        //Checks whether Office handler needs to do any work on the document
        //and returns false if it doesn't need to do anything, true otherwise
        public bool ShouldHandleFile(IWOfficeDocument officeDocument)
        {
            // Only documents cached as hidden are skipped. Visible, uncached and null documents
            // all return true.
            string strFileName;
            if (HasHiddenFile(officeDocument, out strFileName))
            {
                Log.Debug("Do not need to handle invisible file '" + officeDocument.FullName + "'."); 
                return false;
            }

            return true;
        }

        public void ClearCache()
        {
            _aOpenedHiddenDocument.Clear();
            _aOpenedVisibleDocument.Clear();
        }

        #region Private functions

        private bool HasHiddenFile(IWOfficeDocument doc, out string lcFileName)
        {
            lcFileName = string.Empty;
            if (doc == null)
                return false;

            lcFileName = doc.FullName?.ToLowerInvariant();
            if (_aOpenedHiddenDocument.Contains(lcFileName))
                return true;

            return false;
        }

        private bool HasVisibleFile(IWOfficeDocument doc, out string lcFileName)
        {
            lcFileName = string.Empty;
            if (doc == null)
                return false;

            lcFileName = doc.FullName?.ToLowerInvariant();
            if (_aOpenedVisibleDocument.Contains(lcFileName))
                return true;

            return false;
        }


        private void AddFile2Cache(IWOfficeDocument doc, bool? visible)
        {
            // A document whose visibility is unknown is not cached.
            if (doc == null || !visible.HasValue) return;

            string lcLocalFile;
            if (visible.Value)
            {
                // The name is already present, so it is skipped to keep each name once per list.
                if (HasVisibleFile(doc, out lcLocalFile))
                    return;

                _aOpenedVisibleDocument.Add(lcLocalFile);
            }
            else
            {
                if (HasHiddenFile(doc, out lcLocalFile))
                    return;
                _aOpenedHiddenDocument.Add(lcLocalFile);
            }
        }

        private void RemoveCachedFile(IWOfficeDocument doc, bool? visible)
        {
            if (doc == null) return;

            if (!visible.HasValue)
            {
                if (HasVisibleFile(doc, out string lcVisible)) _aOpenedVisibleDocument.Remove(lcVisible);
                if (HasHiddenFile(doc, out string lcHidden)) _aOpenedHiddenDocument.Remove(lcHidden);
            }
            else
            {
                // if it is in the container, then remove it but do not close the file.
                if (visible.Value)  //1. for the visible file
                {
                    if (HasVisibleFile(doc, out string lcVisible))
                    {
                        _aOpenedVisibleDocument.Remove(lcVisible);
                        Log.Debug("Will not handle closing the visible file " + lcVisible + ".");
                    }
                }
                else //2. for the hidden file
                {
                    if (HasHiddenFile(doc, out string lcHidden))
                    {
                        _aOpenedHiddenDocument.Remove(lcHidden);
                        Log.Debug("Will not handle closing the hidden file " + lcHidden + ".");
                    }
                }
            }
           
        }
        #endregion
    }
}
