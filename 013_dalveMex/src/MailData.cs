/*
 * Wraps one mail message, held either as an Outlook object-model MailItem or as a MAPIEx message,
 * and builds the semicolon-separated list of other participants ("actors") used for suggestions.
 * The properties and GetActors use the Outlook item when it is set; with neither object set they
 * return empty values. For Outlook items, the sender and To/Cc recipients are split by the user's
 * mail domain into external addresses and internal ones, capped by a configured maximum. Internal
 * Exchange aliases are resolved to SMTP through a MAPI session. For MAPIEx messages the work is
 * handed to the message's own GetActors, with the registered domains joined by semicolons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

using Interop.MIVONOR;

namespace dalveMex
{
    public class MailData
    {
        private Outlook.MailItem mailItem;
        private MAPIExMessage mxMessage;

        public MailData(object oOutlookMailItem)
        {
            // An argument that is not an Outlook MailItem leaves both fields null, so every getter
            // then returns its empty value.
            this.mailItem = oOutlookMailItem as Outlook.MailItem;
        }

        public MailData(MAPIExMessage message)
        {
            // mailItem stays null here, so every member takes the MAPIEx path.
            this.mxMessage = message;
        }

        /// <summary>
        ///     The conversation index.
        /// </summary>
        public string ConversationIndex
        {
            get
            {
                // Falls back to an empty string when no message is wrapped or the MAPIEx value is
                // null. The Outlook value is returned as it is.
                return this.mailItem != null ? this.mailItem.ConversationIndex :
                    this.mxMessage?.ConversationIndex ?? "";
            }
        }

        /// <summary>
        ///     The mail item subject.
        /// </summary>
        public string Subject
        {
            get
            {
                return this.mailItem != null ? this.mailItem.Subject : this.mxMessage?.Subject ?? "";
            }
        }

        public object MessageObject
        {
            get
            {
                // Returns whichever backing object is set, or null when neither is.
                return this.mailItem ?? (object)this.mxMessage;
            }
        }

    
        /// <summary>
        /// Only the arguments for the chosen path are used. The session, owner address and ignore
        /// string apply to Outlook items; the domain list and current user apply to MAPIEx
        /// messages.
        /// </summary>
        public string GetActors(IMAPIExSession m_MXSession, string DefaultStoreOwnerSmtpAddress, string ignoreEmailAddress, List<string> RegisteredDomains, string m_sCurrentUser)
        {
            if (this.mailItem != null)
            {
                return GetRecipientsList(this.mailItem, m_MXSession, DefaultStoreOwnerSmtpAddress, ignoreEmailAddress);
            }

            if (this.mxMessage != null)
            {
                return GetRecipientsList(this.mxMessage, RegisteredDomains, m_sCurrentUser);
            }

            return string.Empty;
        }

        /// <summary>
        ///         Retrieves recipient list from outlook or mapi mail item
        /// <para>
        ///         Limits total internal users and total external users to max value from Config file
        /// </para> 
        /// </summary>
        /// <param name="oOutlookMailItem">Outlook mail item</param>
        /// <param name="oMXSession">MAPIExSession(optional) if not null, reuse this instead of creating new instance.</param>
        /// <param name="DefaultStoreOwnerSmtpAddress"></param>
        /// <param name="ignoreEmailAddress"> Ignore multiple email addresses combined in single string seperated by ';' </param>
        /// <returns></returns>
        public static string GetRecipientsList(object oOutlookMailItem,
            IMAPIExSession oMXSession, string DefaultStoreOwnerSmtpAddress, string ignoreEmailAddress)
        {
            Outlook.MailItem oMailItem = oOutlookMailItem as Outlook.MailItem;
            string strRecipientsList = string.Empty;
            // Set only when this method creates its own MAPI session, so that only such a session
            // is logged off at the end.
            bool bOwnMxSession = false;

            try
            {
                Log.Info("GetRecipientsLists - OOM begin");
                if (oMailItem == null)
                {
                    Log.Info("GetRecipientsLists - MailItem is null");
                    return strRecipientsList;
                }

                //Add "Enhanced Actor List" config file check.
                int maxRecipients = ConfigFileReader.MaxRecipientsForSuggestion;
                // expandList is the ordered output. The two dictionaries hold internal To and Cc
                // entries keyed by address or alias. The value is the SMTP address when it is
                // already known, and empty when the key still needs resolving.
                List<string> expandList = new List<string>();
                Dictionary<string, string> internalToList = new Dictionary<string, string>();
                Dictionary<string, string> internalCcList = new Dictionary<string, string>();

                //DefaultStoreOwnerSmtpAddress is User address
                if (string.IsNullOrEmpty(DefaultStoreOwnerSmtpAddress))
                {
                    Log.Info("GetRecipientsLists - DefaultStoreOwnerSmtpAddress is empty");
                    return strRecipientsList; // empty;
                }

                // The user's address is lowercased once so the later domain checks can use a plain
                // EndsWith.
                string userBaseSMTP = DefaultStoreOwnerSmtpAddress.ToLowerInvariant();
                string userDomain = string.Empty;
                int iIndex = userBaseSMTP.IndexOf('@');

                if (iIndex > 0)
                {
                    userDomain = userBaseSMTP.Substring(iIndex + 1); // @xy.com -> xy.com
                }

                if (string.IsNullOrEmpty(userDomain))
                {
                    Log.Info("GetRecipientsLists - CurrentUserDomain is Empty");
                    return strRecipientsList; // empty;
                }

                string senderSMTPAddress = GetSenderSmtpAddres(oMailItem);

                if (!string.IsNullOrEmpty(senderSMTPAddress))
                {
                    senderSMTPAddress = senderSMTPAddress.ToLowerInvariant();
                    // A sender outside the user's domain goes straight to the output. An internal
                    // sender other than the user is queued with its SMTP value, so it is emitted
                    // later without a lookup.
                    if (!(senderSMTPAddress.EndsWith(userDomain)))
                    {
                        expandList.Add(senderSMTPAddress);
                    }
                    else if (string.Compare(senderSMTPAddress, userBaseSMTP, true, CultureInfo.InvariantCulture) != 0)
                    {
                        internalToList.Add(senderSMTPAddress, senderSMTPAddress); // internal but as non-recepient
                    }
                }
                else
                {
                    Log.Info("GetRecipientsLists - SenderSMTPAddress got it");
                }

                // Returns the still-empty string when the collected count equals the limit. For
                // example, this happens with a limit of 1 and an external sender, or a limit of 0
                // and an internal or missing sender.
                if (expandList.Count == maxRecipients)
                {
                    Log.Info("GetRecipientsLists - 2");
                    return strRecipientsList;
                }

                Recipients recipients = oMailItem.Recipients;
                if (recipients == null || recipients.Count == 0)
                {
                    Log.Info("GetRecipientsLists - Recipients is null or count is 0");
                    return strRecipientsList; // empty
                }

                // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= recipients.Count; ++i)
                {
                    Recipient recipient = recipients[i];
                    if (recipient != null)
                    {
                        try
                        {
                            // Stops as soon as either the external list or the combined internal
                            // lists reach the limit. With a limit of 5, five internal To/Cc
                            // entries end the scan even if no external address has been found.
                            if ((expandList.Count >= maxRecipients) ||
                                (internalToList.Count + internalCcList.Count) >= maxRecipients)
                            {
                                break;
                            }

                            // Unresolved and Bcc recipients never count as actors.
                            if (!recipient.Resolved || recipient.Type == (int)OlMailRecipientType.olBCC)
                            {
                                continue; //skip unresolved and Bcc 
                            }

                            // Exchange recipients carry an Exchange address rather than SMTP, so
                            // they are queued with an empty value and resolved after the loop.
                            if (string.Compare(recipient.AddressEntry.Type, "ex", true, CultureInfo.InvariantCulture) == 0)
                            {
                                if (string.IsNullOrEmpty(recipient.Address))
                                {
                                    continue;
                                }

                                string recipientSmtpAlias = recipient.Address.ToLowerInvariant();

                                // A recipient is kept only the first time it appears in the list
                                // for its type. A repeat, or a type other than To or Cc, falls
                                // through and is skipped.
                                if (((int)OlMailRecipientType.olTo == recipient.Type) &&
                                    (!internalToList.Keys.Contains(recipientSmtpAlias)))
                                {
                                    internalToList.Add(recipientSmtpAlias, string.Empty);
                                    continue;
                                }

                                if (((int)OlMailRecipientType.olCC == recipient.Type) &&
                                    (!internalCcList.Keys.Contains(recipientSmtpAlias)))
                                {
                                    internalCcList.Add(recipientSmtpAlias, string.Empty);
                                    continue;
                                }
                            }
                            else
                            {
                                string actor = recipient.Address;
                                if (string.IsNullOrEmpty(actor))
                                {
                                    continue;
                                }

                                // Drops the user's own address first, then addresses ending in any
                                // domain configured on the known servers, then the sender, which
                                // was already handled before the loop.
                                if (string.Compare(actor, DefaultStoreOwnerSmtpAddress, true, CultureInfo.InvariantCulture) == 0)
                                {
                                    continue; //its me so skip
                                }

                                //Its an external address so skip chk for internal
                                if (IsSubDomainEmailAddress(actor))
                                {
                                    //ignore sub domains of our email adresses
                                    continue;
                                }

                                if (string.Compare(actor, senderSMTPAddress, true, CultureInfo.InvariantCulture) == 0)
                                {
                                    continue; //its sender and already added so skip
                                }

                                // An address in the user's domain, or a bare name without '@',
                                // counts as internal and is stored under its own address while the
                                // internal total is below the limit. Anything else is external and
                                // appended once, whether it appeared as To or Cc.
                                if ((actor.EndsWith(userDomain)) || !actor.Contains("@"))
                                {
                                    if (internalToList.Count + internalCcList.Count < maxRecipients)
                                    {
                                        //internal recepient
                                        if (((int)OlMailRecipientType.olTo == recipient.Type) && 
                                            (!internalToList.Keys.Contains(actor)))
                                        {
                                            internalToList.Add(actor, actor);
                                        }

                                        if (((int)OlMailRecipientType.olCC == recipient.Type) &&
                                            (!internalCcList.Keys.Contains(actor)))
                                        {
                                            internalCcList.Add(actor, actor);
                                        }

                                    }
                                }
                                else
                                {
                                    //external recepient
                                    if (!expandList.Contains(actor)) //Any recipient can be sent as 'To' & 'Cc' 
                                    {
                                        expandList.Add(actor);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex) //suppress
                        {
                            // A failure on one recipient is logged, and the loop moves on to the
                            // next one.
                            WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetRecipientsLists2");
                        }
                    }
                }//for
                Log.Debug("GetRecipientsLists - Read Internal recipients", 0);
                // Internal To entries are emitted before Cc entries, and each pass stops once the
                // output reaches the limit.
                foreach(KeyValuePair<string, string> to in internalToList)
                {
                    if (expandList.Count >= maxRecipients)
                    {
                        break;
                    }

                    // Entries whose value already holds an SMTP address are emitted by key without
                    // a lookup; for these, key and value are the same address.
                    if (!string.IsNullOrEmpty(to.Value) && to.Value.Contains("@"))
                    {
                        expandList.Add(to.Key);
                        continue;
                    }
                    
                    // A MAPI session is created and logged on only when the first entry needing
                    // resolution appears. It is then reused for the rest of the To pass and the Cc
                    // pass.
                    if (oMXSession == null)
                    {
                        oMXSession = ObjectsCreator2.CreateMAPISession();

                        if (oMXSession != null) 
                        { 
                            oMXSession.Logon(null, null, true);
                        }
                        
                        bOwnMxSession = true;
                    }

                    IMAPIExAddressEntry addressEntry = oMXSession.SafeAddressBookResolveName(to.Key);
                    Log.Debug("GetRecipientsLists - To ResolveName done", 0);

                    string strSmtpAddress = string.Empty;
                    if (addressEntry != null && !string.IsNullOrEmpty(addressEntry.SmtpAddress))
                    {
                        strSmtpAddress = addressEntry.SmtpAddress;
                    }

                    // A resolved address is added only when it is non-empty, differs
                    // case-insensitively from the user's own address, and is not already in the
                    // output.
                    if (!string.IsNullOrEmpty(strSmtpAddress) &&
                        string.Compare(strSmtpAddress, userBaseSMTP, true, CultureInfo.InvariantCulture) != 0 &&
                        !expandList.Contains(addressEntry.SmtpAddress))
                    {
                        expandList.Add(addressEntry.SmtpAddress);
                    }
                }

                // Same steps as the To pass, sharing the session, the output list and the limit.
                foreach (KeyValuePair<string, string> cc in internalCcList)
                {
                    if (expandList.Count >= maxRecipients)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(cc.Value) && cc.Value.Contains("@"))
                    {
                        expandList.Add(cc.Key);
                        continue;
                    }
                    
                    if (oMXSession == null)
                    {
                        oMXSession = ObjectsCreator2.CreateMAPISession();

                        if (oMXSession != null) 
                        { 
                            oMXSession.Logon(null, null, true);
                        }
                        
                        bOwnMxSession = true;
                    }

                    IMAPIExAddressEntry addressEntryCC = oMXSession.SafeAddressBookResolveName(cc.Key);
                    Log.Debug("GetRecipientsLists - CC ResolveName done", 0);

                    string strSmtpAddress = string.Empty;
                    if (addressEntryCC != null && !string.IsNullOrEmpty(addressEntryCC.SmtpAddress))
                    {
                        strSmtpAddress = addressEntryCC.SmtpAddress;
                    }
                    if (!string.IsNullOrEmpty(strSmtpAddress)
                        && string.Compare(strSmtpAddress, userBaseSMTP, true, CultureInfo.InvariantCulture) != 0
                        && !expandList.Contains(addressEntryCC.SmtpAddress))
                    {
                        expandList.Add(addressEntryCC.SmtpAddress);
                    }
                }

                StringBuilder builder = new StringBuilder();
                foreach (string value in expandList)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(";");
                    }

                    builder.Append(value);
                }

                strRecipientsList = builder.ToString();
                // Only a session created in this method is logged off; a session supplied by the
                // caller is left logged on.
                if (bOwnMxSession && oMXSession != null)
                {
                    oMXSession.Logoff();
                }

            }
            catch (System.Exception ex) //suppress
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetRecipientsLists");
            }
            finally
            {
                // Runs even after an exception. It removes every occurrence of the ignore string
                // as a plain substring of the joined list, not entry by entry.
                if (!string.IsNullOrEmpty(ignoreEmailAddress) && ignoreEmailAddress.Length > 0)
                {
                    strRecipientsList = strRecipientsList.Replace(ignoreEmailAddress, "");
                }

                Log.Debug("GetRecipientsLists Actors - " + strRecipientsList, 0);
            }

            return strRecipientsList;
        }

        /// <summary>
        ///         Retrieves recipient list from outlook or mapi mail item
        /// <para>
        ///         Limits total internal users and total external users to max value from Config file
        /// </para>
        /// 
        /// </summary>
        /// <param name="oMapiExMsg">MapiExMessage</param>
        /// <param name="RegisteredDomains">credential domain/otherDomain1,otherDomain2,..../ </param>
        /// <returns></returns>
        public static string GetRecipientsList(MAPIExMessage oMapiExMsg, List<string> RegisteredDomains, string m_sCurrentUser)
        {
            string recipientslist = "";
            string userPrimaryDomain = "";
            StringBuilder sbDomains = new StringBuilder();
            //Add "Enhanced Actor List" config file check.
            int maxRecipients = ConfigFileReader.MaxRecipientsForSuggestion;
            Log.Info("GetRecipientsLists begin");
            // A null domain list or null message returns an empty string without calling into
            // MAPIEx.
            if (RegisteredDomains == null || oMapiExMsg == null)
            {
                return recipientslist;
            }
            // The current-user argument is passed unchanged as the primary-domain argument of
            // GetActors.
            userPrimaryDomain = m_sCurrentUser;

            int count = 0;
            // Joins the domains with ';', so [a.com, b.com] gives a.com;b.com; an empty list gives
            // an empty string.
            foreach (var domain in RegisteredDomains)
            {
                if (count++ > 0)
                {
                    sbDomains.Append(";");
                }
                sbDomains.Append(domain);

            }
            try
            {
                // An exception from the MAPIEx call is logged as a warning, and the result stays
                // empty.
                recipientslist = oMapiExMsg.GetActors(maxRecipients, userPrimaryDomain, sbDomains.ToString());
            }
            catch (System.Exception ex)
            {
                Log.Warn($@"Error encountered in MAPIExMessage.GetActors({maxRecipients}, {userPrimaryDomain}, {sbDomains.ToString()}), reason: {ex.Message}");
            }
            return recipientslist;
        }
  

        /// <summary>
        ///         Retrives SMTP sender from outlook mail item
        /// </summary>
        /// <param name="oOutlookMailItem"></param>
        /// <returns></returns>
        private static string GetSenderSmtpAddres(object oOutlookMailItem)
        {
            // A null item throws on the first member access inside the try, which is logged, and
            // the method returns an empty string.
            Outlook.MailItem oMailItem = oOutlookMailItem as Outlook.MailItem;

            string strSenderSmtpAddress = string.Empty;
            string PrTransmittedMessageProptagSchemaUrl = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";
            try
            {
                // For an unsent item, the sending account's SMTP address is tried first. The steps
                // below run only if that gives nothing.
                if (!oMailItem.Sent)
                {
                    Account sendUsingAccountOOMItem = oMailItem.SendUsingAccount;

                    if (sendUsingAccountOOMItem != null)
                    {
                        strSenderSmtpAddress = sendUsingAccountOOMItem.SmtpAddress;
                    }
                }

                if (string.IsNullOrEmpty(strSenderSmtpAddress))
                {
                    // For non-Exchange senders, SenderEmailAddress is already SMTP. It is taken
                    // here, but the Sender entry below can still overwrite it.
                    if (oMailItem.SenderEmailType != null && oMailItem.SenderEmailType.ToLowerInvariant() != "ex")
                    {
                        strSenderSmtpAddress = oMailItem.SenderEmailAddress; // returns smpt for non exchange accouunt
                    }

                    Outlook.AddressEntry oOutlookAddressEntry = oMailItem.Sender;
                    if (oOutlookAddressEntry == null)
                    {
                        // When Sender is not yet populated, the item is saved and Sender is read
                        // again.
                        oMailItem.Save();
                        oOutlookAddressEntry = oMailItem.Sender;
                    }

                    if (oOutlookAddressEntry != null)
                    {
                        // Exchange users and remote Exchange users are resolved to their primary
                        // SMTP address. Other entry types read the MAPI property through
                        // PropertyAccessor, which can leave the result null.
                        if (oOutlookAddressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
                            || oOutlookAddressEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                        {
                            Outlook.ExchangeUser oExchangeUser = oOutlookAddressEntry.GetExchangeUser();
                            if (oExchangeUser != null)
                            {
                                strSenderSmtpAddress = oExchangeUser.PrimarySmtpAddress;
                            }
                        }
                        else
                        {
                            //MAPI proptag which is accessible from MAPI addressentory for non exchange accounts
                            strSenderSmtpAddress = oOutlookAddressEntry.PropertyAccessor?.GetProperty(PrTransmittedMessageProptagSchemaUrl) as string;
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.ToString());
            }
            return strSenderSmtpAddress;
        }

        /// <summary>
        ///         Checks for domain & its possible subdomain.
        /// </summary>
        /// <param name="sEmailAddress"></param>
        /// <returns></returns>
        public static bool IsSubDomainEmailAddress(string sEmailAddress)
        {
            bool isSubDomainEmailAddress = false;
            // The address is trimmed before the suffix checks; a null argument throws here.
            sEmailAddress = sEmailAddress.Trim();

            foreach (string strEmailDomain in ServerSettings.AllEmailDomains)
            {
                if (sEmailAddress.EndsWith(strEmailDomain))
                {
                    isSubDomainEmailAddress = true;
                    break;
                }
            }

            return isSubDomainEmailAddress;
        }
    }
}
