/*
 * Static entry points that mark an open message as filed. Each wraps the message in a
 * MapiMessageWrapper and calls the matching MarkAsFiled overload. Each one skips a null message
 * and publishes any caught exception to the cloud log instead of throwing. Only the last overload
 * returns the wrapper's result; the others discard it.
 */
using System;
using System.Collections.Generic;
using Interop.MIVONOR;
using weldaVo.iwObjects;
using dalveMex;
using weldaVo.Utilities;

namespace seldeRel
{
    public static class MarkAsFiledHandler
    {
        /// <summary>
        /// Mark message as filed. 
        /// </summary>
        /// <param message="message">MAPIExMessage object.</param>
        /// <param itemObj="itemObj">Instance of ItemFiledInfo class.</param>
        /// <param listLocInfo="listLocInfo">List of filing locations.</param>
        public static void MarkMessageAsFiled(MAPIExMessage mxMessage, ItemFiledInfo itemObj, List<LocationInfo> listLocInfo)
        {
            try
            {
                // itemObj is not checked here. A null itemObj makes the wrapper's own try block
                // fail and return false, and this method discards that result.
                if (mxMessage != null)
                {
                    MapiMessageWrapper email = MapiMessageWrapper.GetInstance(mxMessage);
                    email.MarkAsFiled(itemObj, listLocInfo);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "ExplorerWrapper::SetMessageClassUsingMAPI");
            }
        }

        /// <summary>
        /// Mark message as filed. 
        /// </summary>
        /// <param message="message">MAPIExMessage object.</param>
        /// <param itemObj="docId">filing document id.</param>
        /// <param listLocInfo="sLocationMoniker">filing locations moniker.</param>
        /// <param listLocInfo="sFolderPath">filing folder path.</param>
        public static void MarkMessageAsFiled(MAPIExMessage mxMessage, string sDocId, string sLocationMoniker, string sFolderPath)
        {
            try
            {
                // The document ID and folder path must both be non-empty. The location moniker may
                // be empty, in which case no locations are added.
                if (mxMessage != null && !string.IsNullOrEmpty(sDocId) && !string.IsNullOrEmpty(sFolderPath))
                {
                    MapiMessageWrapper email = MapiMessageWrapper.GetInstance(mxMessage);
                    email.MarkAsFiled(sDocId, sLocationMoniker, sFolderPath);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "MarkMessageAsFiled Error: " + ex.Message);
            }
        }

        public static void MarkMessageAsFiled(MAPIExMessage mxMessage)
        {
            try
            {
                if (mxMessage != null)
                {
                    MapiMessageWrapper email = MapiMessageWrapper.GetInstance(mxMessage);
                    // An empty stored document ID makes the wrapper throw ArgumentNullException,
                    // which the catch below publishes.
                    email.MarkAsFiled();
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "MessageMessageAsFiled Error: " + ex.Message);
            }
        }

        public static bool MarkMessageAsFiled(MAPIExMessage message, ItemFiledInfo itemObj, string sLocationMoniker)
        {
            try
            {
                // Returns false when message or itemObj is null, when the marking fails, or when
                // an exception is caught.
                if (message != null && itemObj != null)
                {
                    MapiMessageWrapper email = MapiMessageWrapper.GetInstance(message);
                    return email.MarkAsFiled(itemObj, sLocationMoniker);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
            }
            return false;
        }
    }
}
