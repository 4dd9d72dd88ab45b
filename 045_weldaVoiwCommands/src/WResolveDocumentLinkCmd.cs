using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Finds the document a partly translated link names: with the method "profile.search"
    /// ("weldaVo.ResolveDocumentLinkMethod"), the documents of the library
    /// ("weldaVo.DocumentProfileSearchDatabase") whose profile has the values of the search
    /// ("weldaVo.DocumentProfileSearch", attribute to value) are looked up on the selected server;
    /// the one found goes to "weldaVo.SelectedWObject". Returns -1 when none (or more than one) matches.
    /// </summary>
    public class WResolveDocumentLinkCmd : WDocumentCommand
    {
        private const string METHOD_PROFILE_SEARCH = "profile.search";

        protected override int ExecuteCommand()
        {
            try
            {
                string method = ContextItems.ObjectByName("weldaVo.ResolveDocumentLinkMethod") as string;
                if (!string.Equals(method, METHOD_PROFILE_SEARCH, StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException($"resolve method '{method}'");
                }
                string database = ContextItems.ObjectByName("weldaVo.DocumentProfileSearchDatabase") as string;
                var search = ContextItems.ObjectByName("weldaVo.DocumentProfileSearch") as Dictionary<WSProfileAttributeID, string>;
                if (string.IsNullOrEmpty(database) || search == null || search.Count == 0)
                {
                    throw new ArgumentException("missing profile search");
                }
                IWWeldaVoServer server = GetServer(new WObject(database, null));
                var filters = search.ToDictionary(s => WProfile.FieldOf(s.Key), s => (object)s.Value);
                IWDocument[] found = server.RestAgency.DocumentAgent.SearchDocuments(database, filters, 2, out _, null);
                if (found.Length != 1)
                {
                    Log.Warn($"profile search in {database} found {found.Length} documents");
                    CommandExecuteStatus = IWCommandExecuteStatus.Failed;
                    return (int)EIWCmdErrorCodes.iwCmdErrFailed;
                }
                Log.Info($"resolved link to {found[0].ID}");
                ContextItems.Add("weldaVo.SelectedWObject", found[0]);
                CommandExecuteStatus = IWCommandExecuteStatus.Completed;
                return (int)EIWCmdErrorCodes.iwCmdErrOK;
            }
            catch (Exception ex)
            {
                Log.Error($"{GetType().Name} failed", ex);
                OnExecuteFailed(ex);
                return (int)EIWCmdErrorCodes.iwCmdErrFailed;
            }
        }
    }
}
