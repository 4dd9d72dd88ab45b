/*
 * Restores message icons to the filing status they had before filing. The batch form opens each
 * message by its entry, store and folder IDs through one retriever. It reverts each message with
 * its recorded status, logs a failure for that message and moves on to the next. The
 * single-message form can work out the status from the message's original class.
 */
using weldaVo.Utilities;
using Interop.MIVONOR;
using dalveMex;
using weldaVo.iwObjects;
using System;
using System.Collections.Generic;

namespace seldeRel
{
    public static class RollbackHandler
    {
        public static void RevertMessageIcons(IMAPIExSession oMXSession, List<ItemFilingInfo> listInfo)
        {
            using (var messageRetriever = MapiMessageRetriever.GetInstance(oMXSession))
            {
                foreach (var info in listInfo)
                {
                    MapiMessageWrapper messageWrapper = null;
                    try
                    {
                        messageWrapper = messageRetriever.OpenMessage(info.EntryId, info.StoreId, info.FolderId);
                        if (messageWrapper is object)
                        {
                            messageWrapper.RevertMessageIcon(info.OriginalFilingStatus);
                        }
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
                    }
                    finally
                    {
                        // Runs in finally, so each opened message is detached even when reverting
                        // it throws.
                        messageWrapper?.SafeDetach();
                    }
                }
            }
        }

        /// <summary>
        /// Any exception is swallowed, so a failed revert never stops the caller.
        /// </summary>
        public static void RevertMessageIcon(MAPIExMessage oMessage, string sOriginalFilingStatus)
        {
            try
            {
                MapiMessageWrapper.GetInstance(oMessage)?.RevertMessageIcon(sOriginalFilingStatus);
            }
            catch
            {
            }
        }

        public static void RevertMessageIcon(MAPIExMessage oMessage)
        {
            // A missing or non-string original class is treated as "", which maps to not filed.
            RevertMessageIcon(oMessage, GetOriginalFilingStatus((oMessage.FilingOriginalClass as string)??""));           
        }

        public static string GetOriginalFilingStatus(string sMessageClass)
        {
            // All comparisons are case-sensitive. Plain "IPM.Note", empty and any unmatched class
            // such as "IPM.Note.Other" all give not filed.
            if (sMessageClass == "IPM.Note" || string.IsNullOrEmpty(sMessageClass))
            {
                return FilingStatus.NotFiled();
            }

            // Classes that start with the filed prefix and classes that start with the sent prefix
            // both count as filed.
            if (sMessageClass.StartsWith("IPM.Note.WorkSite.Ems.Filed")
                || sMessageClass.StartsWith("IPM.Note.WorkSite.Ems.Sent"))
            {
                return FilingStatus.Filed();
            }
            if (sMessageClass.StartsWith("IPM.Note.WorkSite.Ems.Queued"))
            {
                return FilingStatus.Queued();
            }
            // Unlike the checks above, the error class must match exactly, so a suffixed error
            // class falls through to not filed.
            if (sMessageClass == "IPM.Note.WorkSite.Ems.Error")
            {
                return FilingStatus.Error();
            }
            return FilingStatus.NotFiled();
        }
    }
}
