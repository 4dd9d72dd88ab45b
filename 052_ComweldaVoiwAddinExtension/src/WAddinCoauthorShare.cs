/*
 * Asks the document's server to lock the active document again, carrying the co-author list, this
 * machine's name and the local path. On success it marks the document checked out to the login
 * user and writes that state to the local copy's record through Record.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Invite co-authors ("weldaVo.CoauthorShare"): the document stays checked out to the user,
    /// shared with the users given in "weldaVo.Coauthors".
    /// </summary>
    public class WAddinCoauthorShare : WAddinCoauthorCommand
    {
        protected override int ExecuteCommand()
        {
            // A missing entry, a value that is not a string array, or an empty array returns 1
            // without contacting the server.
            if (!(ContextItems.ObjectByName("weldaVo.Coauthors") is string[] coauthors) || coauthors.Length == 0)
            {
                return 1;
            }
            IWCheckoutInfo checkout = new WCheckoutInfo { checkout_path = ActiveFile.FullName, checkout_location = System.Environment.MachineName, co_authors = coauthors };
            string json = null;
            // Any nonzero result from LockDocument returns -1 and leaves the document's local
            // state unchanged.
            if (Client(DocumentServer).LockDocument(ActiveDocument, ref checkout, ref json) != 0)
            {
                return -1;
            }
            ActiveDocument.IsCheckedOut = true;
            ActiveDocument.in_use_by = DocumentServer.LoginUserID;
            Record(ActiveDocument);
            return 0;
        }
    }
}
