/*
 * Static helpers that mark messages as filing errors through MapiMessageWrapper. The two
 * MarkMessageAsError overloads wrap a message that is already open. MarkEMailAsError opens one
 * store and opens each listed message from it. It marks each message, detaches it, and detaches
 * the store at the end.
 */
using System.Collections;
using System.Collections.Generic;
using Interop.MIVONOR;
using dalveMex;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace seldeRel
{
    public static class MarkAsErrorHandler
    {
        #region "Mark As Error Callbacks"

        public static bool MarkMessageAsError(MAPIExMessage mxMessage, List<LocationInfo> listLocInfo, string errorMessage = null)
        {
            var bSucceed = false;
            // GetInstance with a message always builds a new wrapper, so this method returns true
            // even when the marking fails. MarkAsError also swallows its own exceptions.
            MapiMessageWrapper email = MapiMessageWrapper.GetInstance(mxMessage);
            if (email != null)
            {
                try
                {
                    email.MarkAsError(listLocInfo, errorMessage);
                }
                catch { }
                bSucceed = true;
            }
            return bSucceed;
        }

        public static bool MarkMessageAsError(MAPIExMessage mxMessage, string sFilingLocations, string errorMessage)
        {
            var bSucceed = false;
            MapiMessageWrapper email = MapiMessageWrapper.GetInstance(mxMessage);
            if (email != null)
            {
                try
                {
                    email.MarkAsError(sFilingLocations, errorMessage);
                }
                catch { }
                bSucceed = true;
            }
            return bSucceed;
        }

        public static bool MarkEMailAsError(IMAPIExSession oMXSession, string sStoreID, ArrayList arrEMails, string sLocations, string sError)
        {
            IMAPIExStore oStore = null;
            var bSucceed = false;

            try
            {
                oStore = oMXSession?.OpenStore(sStoreID);
                // Every element must be an ItemFilingInfo. A failed cast or a null list ends the
                // loop in the outer catch, which logs the exception.
                foreach (ItemFilingInfo itemFilingInfo in arrEMails)
                {
                    MapiMessageWrapper oEmail = MapiMessageWrapper.GetInstance(oStore, itemFilingInfo.EntryId);
                    if (oEmail != null)
                    {
                        try
                        {
                            // Messages already in the error class are skipped, so their existing
                            // error status is not overwritten.
                            if (oEmail.MessageClass != "IPM.Note.WorkSite.Ems.Error")
                            {
                                oEmail.MarkAsError(sLocations, sError);
                            }
                        }
                        catch
                        {
                            //Ignore even if unable to mark as error
                        }
                        finally
                        {
                            oEmail.SafeDetach();
                        }
                        // Becomes true once at least one message has opened, whether or not
                        // marking it worked.
                        bSucceed = true;
                    }
                }
            }
            catch (System.Exception exception)
            {
                Log.PublishException(ExceptionType.Error, exception, "MarkAsErrorHandler.MarkEMailAsError");
            }
            finally
            {
                oStore?.Detach();
            }
            return bSucceed;
        }

        #endregion
    }
}
