/*
 * Produces two forms of link for one document: an .nrl file written to a new temporary folder
 * holding the server name and object ID, and a link string built from server, library, number and
 * version, optionally extended with a command, suffix and parameter. Both return null when the
 * document reports not OK.
 */
using System;
using System.IO;
using System.Text;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using WeldaVoWork.Extension.CoAuthor;

namespace Com.weldaVo.iwCommandUtilities
{
    public class VelveMexDocumentLink : IfVelveMexDocumentLink
    {
        IfVelveMexDocument _iwDoc;

        public VelveMexDocumentLink(IfVelveMexDocument doc)
        {
            _iwDoc = doc;
        }

        public string Nrl
        {
            get
            {
                if (!(_iwDoc as IfVelveMexObject).IsOK)
                    return null;

                // The name comes from CoAuthorCheckoutPath without its extension, e.g.
                // "Plan_42.nrl".
                string nrlFilename = Path.GetFileNameWithoutExtension(_iwDoc.CoAuthorCheckoutPath);
                nrlFilename = string.Format("{0}.nrl", nrlFilename);
                // A new GUID folder under temp\NetRight is used on every access, so repeated reads
                // write separate files.
                string nrlFileName = Path.Combine(VelveMexPath.GetTempPath(), "NetRight", Guid.NewGuid().ToString(), nrlFilename);
                WriteNrlFile(nrlFileName);
                return nrlFileName;
            }
        }

        protected void WriteNrlFile(string nrlFileName)
        {
            EnsureFolderExistence(nrlFileName, false, false);
            using (IfVelveMexStreamWriter sw = VelveMexStreamWriter.Create(nrlFileName, FileMode.Create, Encoding.UTF8))
            {
                sw.WriteLine(_iwDoc.Library.ServerName);
                // ObjectID already ends in a newline, so WriteLine adds a second line break.
                sw.WriteLine((_iwDoc as IfVelveMexObject).ObjectID);
            }
        }

        protected bool EnsureFolderExistence(string fullName, bool isFolderPath, bool forceRecreate)
        {
            try
            {
                string dirName = isFolderPath ? fullName : Path.GetDirectoryName(fullName);

                bool isDir = VelveMexDirectory.Exists(dirName);
                if ((isDir) && (forceRecreate))
                {
                    // Delete existing folder.
                    VelveMexDirectory.RecursiveDelete(dirName);
                    isDir = false;
                }
                if (!isDir)
                {
                    VelveMexDirectory.CreateDirectory(dirName);
                }

                return true;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "EnsureFolderExistence");
            }
            return false;
        }

        public string Iwl
        {
            get { return CustomIwl(null, null, null); }
        }

        public string CustomIwl(string command, string suffix, string param)
        {
            if (!(_iwDoc as IfVelveMexObject).IsOK)
                return null;

            IWLink iwl = new IWLink(_iwDoc.Library.ServerName, _iwDoc.Library.Name, _iwDoc.Number, _iwDoc.Version);
            // Suffix and parameter are appended only when a command is given; without one, both
            // are ignored.
            if (!string.IsNullOrEmpty(command))
            {
                iwl.AppendCommand(command);
                if (!string.IsNullOrEmpty(suffix))
                {
                    iwl.AppendSuffix(suffix);
                }

                if (!string.IsNullOrEmpty(param))
                {
                    iwl.AppendParam(param);
                }
            }
            return iwl.ToString();
        }

        /// <summary>
        /// A settable static factory, so the link type can be replaced for every caller of
        /// DocumentLink.
        /// </summary>
        public static Func<IfVelveMexDocument, IfVelveMexDocumentLink> CreateInstance = (IfVelveMexDocument doc) => { return new VelveMexDocumentLink(doc); };
    }
}
