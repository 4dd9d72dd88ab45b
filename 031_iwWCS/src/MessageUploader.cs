/*
 * Decides whether one MAPI message picked up by the inbox filer should be filed, and if so files
 * it and marks the message with the outcome. DoMessageUpload is the entry point. It gates on the
 * message and its recipients, resolves the target folders through InboxFilerLocations, and checks
 * folder permissions in ProcessMessage. DoFiling then configures a BackgroundFilingThread and
 * calls DoWork_WCS, after which DoFilingPostProcess reads the filing result. Failed filings are
 * recorded in Scheduler.Instance, whose CanIProcessEmail is consulted by TryGetMessage on later
 * passes. Network errors leave the message unmarked and are reported back through the
 * bNetWorkError out flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using weldaVo.iwObjects;
using Interop.MIVONOR;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using dalveMex;
using seldeRel;
using Newtonsoft.Json.Linq;

namespace iwWCS
{
	/// <summary>
	/// Every member is static; the protected constructor blocks outside instantiation but still
	/// permits subclassing.
	/// </summary>
	public class MessageUploader
	{
		protected MessageUploader()
		{
		}

		/// <summary>
		/// Any exception is published to the cloud log and swallowed, so callers never see a throw.
		/// When the server is unreachable, nothing is marked and bNetWorkError stays false.
		/// </summary>
		public static void DoMessageUpload(IMapiMessageWrapper msgWrapper, List<string> listSubdomain, out bool bNetWorkError)
		{
			Log.TraceEnter();
			bNetWorkError = false;

			try
			{
				if (TryGetMessageAndAddresses(msgWrapper, listSubdomain, out MAPIExMessage MXMessage, out HashSet<string> folderAddressList))
				{
					string messageSubject = MXMessage.Subject;
					string messageEntryId = MXMessage.EntryId;
					Log.Debug($"Processing {messageSubject}, EntryId: [{messageEntryId}]");

					// Having no resolvable filing location marks the message do-not-process, not
					// as an error.
					if (InboxFilerLocations.TryGetFilingLocations(MXMessage, folderAddressList, out InboxFilerLocations locations) == false)
					{
						Log.Debug("Mark the message as do not process");
						msgWrapper.MarkAsDoNotProcess();
					}
					else
					{
						if (locations.IsServerConnectedAndReachable())
						{
						    Log.Debug("Process the message");
						    ProcessMessage(msgWrapper, locations, out bNetWorkError);
						}
					}
				}


			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
			}
			Log.TraceExit();
		}

		/// <summary>
		/// TryGetMessage runs first, and because of short-circuiting the recipients are never read
		/// for a rejected message. folderAddressList is null whenever the result is false.
		/// TryGetRecipients may mark the message do-not-process as a side effect.
		/// </summary>
		protected static bool TryGetMessageAndAddresses(IMapiMessageWrapper msgWrapper, List<string> listSubdomain, out MAPIExMessage MXMessage, out HashSet<string> folderAddressList)
		{
			Log.TraceEnter();
			folderAddressList = null;

			if (TryGetMessage(msgWrapper, out MXMessage) && TryGetRecipients(msgWrapper, out IRecipients recipients))
			{
				folderAddressList = recipients.FindFolderAddresses(listSubdomain);
				Log.TraceExit("true");
				return true;
			}

			Log.TraceExit("false");
			return false;
		}

		/// <summary>
		/// With folders, filing happens only if at least one of them grants write access; otherwise
		/// the message is marked insufficient privilege. With no folders, LastStatusCode decides:
		/// network errors set bNetWorkError and leave the message unmarked, 403 and 404 mark
		/// location not found, and any other code marks a generic error. A null wrapper does
		/// nothing.
		/// </summary>
		protected static void ProcessMessage(IMapiMessageWrapper msgWrapper, InboxFilerLocations locations, out bool bNetWorkError)
		{
			Log.TraceEnter();
			bNetWorkError = false;
			if (msgWrapper != null)
			{
				List<IWFolder> listFolders = locations.GetFolderObjects();

				if (listFolders != null && listFolders.Count > 0)
				{
					if (HasSufficientPermission(listFolders) == true)
					{
						DoFiling(listFolders, msgWrapper);
					}
					else
					{
						msgWrapper.MarkAsErrorInsufficientPrivilege();
					}
				}
				else
				{
					if(false == HttpStatusCodes.IsNetworkError(locations.LastStatusCode))
					{
						Log.Debug($"The HTTP status {locations.LastStatusCode} was returned");
						switch (locations.LastStatusCode)
						{
							case 403: // forbidden
							case 404: // not found
								msgWrapper.MarkAsLocationNotFound();
								break;
							default:
								// Combines the status name with its number, e.g. 500 gives
								// "InternalServerError 500" and an undefined 599 gives "Unknown
								// Error 599".
								string sError = GetErrorDescriptionFromStatusCode(locations.LastStatusCode) + " " + locations.LastStatusCode;
								msgWrapper.MarkAsError(sError);
								break;
						}
					}
					else
					{
						Log.Warn($"The HTTP error {locations.LastStatusCode} has occurred");
						bNetWorkError = true;
					}
				}
			}
			Log.TraceExit();
		}
		/// <summary>
		/// Returns the HttpStatusCode enum name when the value is a defined member other than 200;
		/// every other value, 200 included, yields "Unknown Error".
		/// </summary>
		protected static string GetErrorDescriptionFromStatusCode(int nStatusCode)
		{
			string sStatus = "Unknown Error";
			if (nStatusCode != 200 && Enum.IsDefined(typeof(System.Net.HttpStatusCode), nStatusCode))
			{
				sStatus = ((System.Net.HttpStatusCode)nStatusCode).ToString();
			}
			return sStatus;
		}

		/// <summary>
		/// Private when the wrapper flag is set or the subject parses as a luggage tag whose
		/// FileAsPrivate is 1; any exception during these checks yields false.
		/// </summary>
		protected static bool ShouldFileAsPrivate(IMapiMessageWrapper msgWrapper)
		{
			try
			{
				return (msgWrapper != null && (msgWrapper.FileAsPrivate || (LuggageTag.TryParse(msgWrapper.Subject, out LuggageTag luggageTag) && luggageTag.FileAsPrivate == 1)));
			}
			catch // Invalid flow
			{
				return false;
			}
		}

		/// <summary>
		/// Filing runs through one BackgroundFilingThread holding a single entry of filing info.
		/// Its WCSFilingRequest and ErrorMessage are read as soon as DoWork_WCS returns. Exceptions
		/// are published and swallowed, so no post-processing or failure marking happens for them.
		/// </summary>
		protected static void DoFiling(List<IWFolder> listFolders, IMapiMessageWrapper msgWrapper)
		{
			Log.TraceEnter();
			if (listFolders.Count > 0)
			{
				try
				{
					ArrayList oEntryids = new ArrayList
					{
						msgWrapper.GetItemFilingInfo()
					};
					MAPIExMessage MXMessage = msgWrapper.MXMessage;

					var oBackgroundFilingThread = BackgroundFilingThread.CreateInstance();
					oBackgroundFilingThread.m_entryids 							= oEntryids;
					oBackgroundFilingThread.m_storeid 							= msgWrapper.StoreId;
					oBackgroundFilingThread.m_parentFolderid 					= MXMessage.Parent.EntryId;
					oBackgroundFilingThread.m_bWCS 								= true;
					//print message before file must be handled before call DoWork
					oBackgroundFilingThread.PrintBeforeFile = ShouldPrintMessage(msgWrapper);

					oBackgroundFilingThread.AddLocations(listFolders);
					// Only the first folder's REST client is used for all added locations; a null
					// folder or server leaves the client null.
					oBackgroundFilingThread.m_oClient 							= listFolders[0]?.Server?.RestService;

					oBackgroundFilingThread.Profile 							= msgWrapper.GetCustomProfile();
					oBackgroundFilingThread.SentItem 							= true;
					oBackgroundFilingThread.FileAsPrivate 						= ShouldFileAsPrivate(msgWrapper);

					oBackgroundFilingThread.WCSFilingRequest 					= new WCSFilingRequest(MXMessage);
					oBackgroundFilingThread.FilingType 							= GetFilingType(MXMessage);

      				oBackgroundFilingThread.DoWork_WCS();

					DoFilingPostProcess(oBackgroundFilingThread.WCSFilingRequest, oBackgroundFilingThread.ErrorMessage, msgWrapper, MXMessage.Subject);

				}
				catch (Exception e)
				{
					WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
				}
			}
			Log.TraceExit();
		}

        /// <summary>
        /// Only outbound (SentItem) messages consult IsMessagePrinted; received messages and null
        /// inputs give false.
        /// </summary>
        private static bool ShouldPrintMessage(IMapiMessageWrapper msgWrapper)
        {
            //no need to print if message is inbound
            if (msgWrapper == null || msgWrapper.MXMessage == null)
            {
                Log.Debug("MessageWrapper or MXMessage is null");
                return false;
            }
            if (GetFilingType(msgWrapper.MXMessage) == WSFilingTypes.SentItem)
            {
                Log.Debug("Message is outbound, checking print options");
                return msgWrapper.MXMessage.IsMessagePrinted();
            }
            return false;
        }

        /// <summary>
        /// A single folder with read_write or full_access is enough; an empty list returns false.
        /// </summary>
        protected static bool HasSufficientPermission(List<IWFolder> listFolders)
		{
			foreach (IWFolder folder in listFolders)
			{
				if (folder.EffectiveRights == WSAccessRights.read_write || folder.EffectiveRights == WSAccessRights.full_access)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rejects a null message, an entry ID the Scheduler throttle refuses, or an empty
		/// MessageId when the sent-time check fails or the online open returns null. On success
		/// with an empty MessageId, the out message is replaced by the online copy. The throttle
		/// result does not return early, so the MessageId branch still runs afterwards.
		/// </summary>
		protected static bool TryGetMessage(IMapiMessageWrapper oMessageWrapper, out MAPIExMessage MXMessage)
		{
			Log.TraceEnter();

			bool bResult = true;

			MXMessage = oMessageWrapper.MXMessage;

			if (MXMessage == null)
			{
				Log.Warn("ImportEmails: MXMessage is null");
				bResult = false;
			}
			else
			{
				// CanIProcessEmail increments the stored retry count, so each call here counts as
				// an attempt.
				if (Scheduler.Instance.CanIProcessEmail(MXMessage.EntryId) == false)
				{
					Log.Debug($"Skipping {MXMessage.Subject}");
					bResult = false;
				}

				if (String.IsNullOrEmpty(MXMessage.MessageId))
				{
					Log.Warn($"TryGetMessage - CreatorSID or MsgID is NULL or empty, subject = {MXMessage.Subject}");

					if (!oMessageWrapper.ShouldProcessBasedOnSentTime())
					{
						bResult = false;
					}
					else
					{
						MAPIExMessage onlineMessage = oMessageWrapper.OpenMessageUsingOnline();
						if (onlineMessage != null)
						{
							MXMessage = onlineMessage;
						}
						else
						{
							bResult = false;
						}
					}
				}
			}

			Log.TraceExit($"{bResult}");
			return bResult;
		}

		/// <summary>
		/// Empty recipient lists are marked do-not-process. Above the recipient limit and without a
		/// luggage tag, a message is rejected only if it has no filing-locations header and no
		/// valid firm ID. Example: with a limit of 50, a message with 80 recipients, no tag, no
		/// header and an invalid firm ID is marked and returns false; the same message with a valid
		/// firm ID proceeds.
		/// </summary>
		protected static bool TryGetRecipients(IMapiMessageWrapper oMsgWrapper, out IRecipients oRecipients)
		{
			Log.TraceEnter();

			oRecipients = oMsgWrapper.Recipients;
			if (oRecipients.IsEmpty())
			{
				Log.Debug("Email doesn't have recipients");
				oMsgWrapper.MarkAsDoNotProcess();
				Log.TraceExit("false");
				return false;
			}

			// Here check to make sure this email is not too big
			// if it is and there is no luggage tags on it then we
			// will not process this email.

			bool ltFound;
			ltFound = LuggageTag.TryParse(oMsgWrapper.Subject, out LuggageTag tag);

			var locations = InboxFilerLocations.GetFilingLocationsXheader(oMsgWrapper.MXMessage);
			var firmID = InboxFilerLocations.GetFirmIDXHeader(oMsgWrapper.MXMessage);
			var syncRecipientsLimit = ConfigFileReader.SyncRecipientsLimit;
			Log.Debug($"Luggage tag parsed: {ltFound}; FilingLocations exists: '{locations != null}'; recipients count: {oRecipients.Count}; sync recipients limit: {syncRecipientsLimit}");

			if (oRecipients.Count > syncRecipientsLimit && ltFound == false)
			{
				if ((locations == null || (locations != null && locations.Any() == false)) && (InboxFilerLocations.IsValidFirmID(firmID) == false))
				{
					oMsgWrapper.MarkAsDoNotProcess();
					Log.Info($"Exceeded recipients count {oRecipients.Count}, Inbox Filer will not process [{oMsgWrapper.Subject}]");
					Log.TraceExit("false");
					return false;
				}
			}

			Log.TraceExit("true");
			return true;
		}

		/// <summary>
		/// Success requires IsFiled and a FiledInfo of type ItemFiledInfo. Otherwise the subject
		/// passed in, which is MXMessage.Subject at the call site, is compared with "NoLugTagError"
		/// to mark do-not-process. Every other failure goes to ProcessFailedMessage, with the
		/// return code defaulting to 0 when no result exists.
		/// </summary>
		protected static void DoFilingPostProcess(WCSFilingRequest oFilingRequest, string sFilingError, IMapiMessageWrapper oMsgWrapper, string sReturnedSubject)
		{
			if (oFilingRequest != null && 
				oFilingRequest.FilingResult != null && 
				oFilingRequest.FilingResult.IsFiled == true && 
				oFilingRequest.FilingResult.FiledInfo is ItemFiledInfo)
			{
				Log.Info("Filing Successful: " + oMsgWrapper.Subject + "DocID: " + oFilingRequest.FilingResult.FiledInfo.DocumentId + "Author: " + Scheduler.Instance.m_MXDefaultStore.OwnerSmtpAddress);
			}
			else
			{
				if (sReturnedSubject == "NoLugTagError")
				{
					if (oMsgWrapper != null)
					{
						Log.Debug("No luggage tag or folder email address on [" + oMsgWrapper.Subject + "]");
						oMsgWrapper.MarkAsDoNotProcess();
					}
				}
				else
				{
					ProcessFailedMessage(sFilingError, oMsgWrapper, oFilingRequest?.FilingResult?.LastReturnCode ?? 0);
				}
			}
		}

		/// <summary>
		/// Logon errors, user cancellation (both compared case-insensitively) and network status
		/// codes return false, leaving the message unmarked.
		/// </summary>
		protected static bool ShouldMarkAsError(string sErrorMessage, int nLastReturnCode)
		{
			if ((string.Compare(sErrorMessage, "MAPILogonError", StringComparison.OrdinalIgnoreCase) == 0) ||
				(string.Compare(sErrorMessage, "WCSPlugin-CancelledByUser", StringComparison.OrdinalIgnoreCase) == 0) ||
				(HttpStatusCodes.IsNetworkError(nLastReturnCode)))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// A parsed error of "No record found" maps to location not found. The error is added to
		/// the Scheduler table whether or not the message was marked, which starts its retry
		/// throttling.
		/// </summary>
		protected static void ProcessFailedMessage(string sErrorMessage, IMapiMessageWrapper oMsgWrapper, int nLastReturnCode)
		{
			string error = GetBackgroundFilingError(sErrorMessage);
			if (string.IsNullOrEmpty(error) == false && ShouldMarkAsError(sErrorMessage, nLastReturnCode))
			{
				if (error == "No record found")
				{
					oMsgWrapper.MarkAsLocationNotFound();
				}
				else
				{
					oMsgWrapper.MarkAsError(error);
				}
			}
			Log.Error("Failed to File: " + oMsgWrapper.Subject + "Error: " + sErrorMessage);

			// Need to add to the failed queue here..
			Scheduler.Instance.AddErrorInfo(oMsgWrapper.MXMessage.EntryId, error);
		}

		/// <summary>
		/// Expects JSON shaped like {"error":{"code_message":"No record found"}}, which yields "No
		/// record found". An empty input, unparsable JSON or a missing key throws inside the try
		/// and leaves "Unknown Error".
		/// </summary>
		protected static string GetBackgroundFilingError(string sErrorMessage)
		{
			string sResult = "Unknown Error";

			if (sErrorMessage.Length > 0)
			{
				Log.Info("Import failed " + sErrorMessage);
				try
				{
					var jsonFilingError = JObject.Parse(sErrorMessage);
					sResult = jsonFilingError["error"]["code_message"].ToString();
				}
				catch (Exception e)
				{
					WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
				}
			}
			return sResult;
		}

		/// <summary>
		/// A message counts as received if it has a transport header, or if the representing-sender
		/// property read here is non-empty and EnableInboxFiler is on; otherwise it counts as sent.
		/// </summary>
		public static WSFilingTypes GetFilingType(MAPIExMessage mxMessage)
		{
			Log.TraceEnter();

			var senderRepresentingSmtpAddress = mxMessage.GetStringProp(0x5D02001F);
			Log.Debug($"Transport header exists: {mxMessage.IsTransportHeaderExist()}, sender SMTP address: '{mxMessage.SenderSMTPAddress}', sender representing SMTP address: '{senderRepresentingSmtpAddress}'");
			Log.Debug("ProcessSentFilter: " + mxMessage.ProcessSentFiler + "\n" );

			WSFilingTypes result = mxMessage.IsTransportHeaderExist() || 
								   (string.IsNullOrEmpty(senderRepresentingSmtpAddress) == false && 
								    ConfigFileReader.EnableInboxFiler) 
											? WSFilingTypes.ReceivedItem 
											: WSFilingTypes.SentItem;

            Log.TraceExit($"{result}");
			return result;
		}
	}
}
