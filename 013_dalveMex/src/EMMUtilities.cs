using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace dalveMex
{
    /// <summary>
    /// Helpers the filing parts share: folder look-up by moniker ("DB1!2"), the number part of a
    /// moniker, attribute captions and the message classes that can be filed.
    /// </summary>
    public static class EMMUtilities
    {
        /// <summary>The folder of a moniker, read from its server; null when it cannot be had. Replaceable.</summary>
        public static Func<string, IWFolder> GetFolderFromMoniker = sMoniker =>
        {
            IWWeldaVoServer oServer = ConnectionMgr.GetServerByID(sMoniker);
            return oServer?.RestAgency?.FolderAgent?.GetFolder(WIDManager.DatabaseOf(sMoniker), sMoniker);
        };

        /// <summary>
        /// The number of the library's folder whose email address is the prefix (the part of a
        /// folder address before ".DB1@"), asked of the library's server; 0 when there is none.
        /// </summary>
        public static int GetFolderIDFromServerByEmailAddressPrefix(string sPrefix, string sDatabase)
        {
            IWWeldaVoServer oServer = ConnectionMgr.GetServerByDatabase(sDatabase, out bool _);
            IWFolder[] folders = oServer?.RestAgency?.FolderAgent?.SearchFolders(sDatabase, new WRestQuery().Add("email", sPrefix), out bool _);
            return folders?.Length > 0 && int.TryParse(ObjectIDFromMoniker(folders[0].ID), out int nFolderID) ? nFolderID : 0;
        }

        /// <summary>The text after the first '!' ("DB1!2" gives "2"); the whole text when there is none.</summary>
        public static string ObjectIDFromMoniker(string sMoniker)
        {
            int nIndex = sMoniker?.IndexOf('!') ?? -1;
            return nIndex >= 0 ? sMoniker.Substring(nIndex + 1) : sMoniker ?? string.Empty;
        }

        /// <summary>The caption the preferred server gives the attribute, else its name.</summary>
        public static string GetCaption(WSProfileAttributeID attributeID)
        {
            IWCaptionInfos oCaptions = ConnectionMgr.CurrentServer?.Captions;
            return oCaptions?.GetLabelByID(attributeID) ?? attributeID.ToString();
        }

        /// <summary>
        /// The mail classes whose class filing may replace: IPM.Note and its sub-classes (the
        /// filed, queued and error classes included), but not the S/MIME ones.
        /// </summary>
        public static bool IsMessageClassSupported(string sMessageClass)
        {
            if (string.IsNullOrEmpty(sMessageClass) || sMessageClass.StartsWith(MessageClasses.SMIME, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return sMessageClass.Equals(MessageClasses.IPMNote, StringComparison.OrdinalIgnoreCase)
                || sMessageClass.StartsWith(MessageClasses.IPMNote + ".", StringComparison.OrdinalIgnoreCase);
        }
    }
}
