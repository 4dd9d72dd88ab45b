/*
 * Resolves and caches who owns a mail store. It first gets the owner's SMTP address from the MAPI
 * session, then finds the owner's user ID on a document server by searching for that address. Both
 * results are cached in static dictionaries that live for the process. Only successful results are
 * stored, so failures are retried on the next call. GetStoreOwner depends on GetUser for the
 * address, and the two accessor methods expose the dictionaries themselves rather than copies.
 */
using System;
using System.Collections.Generic;

namespace seldeRel
{
    public class StoreOwnerCache
    {
        public static Interop.MIVONOR.IMAPIExSession m_MXSession;

        static readonly Dictionary<string, string> m_dtUsers = new Dictionary<string, string>(5);
        //<store wsstoreid, user running outlook>
        static readonly Dictionary<Tuple<string, string>, string> m_dtStoreOwners = new Dictionary<Tuple<string, string>, string>(5);
        //<emailstoreid, {cloudserverid, dmsid of email store owner}>

        private StoreOwnerCache()
        {
        }

        public static string GetUser(string sStoreID, Interop.MIVONOR.IMAPIExSession oMXSession)
        {
            string sUser = "";

            try
            {
                // A null store ID makes ContainsKey throw; the catch logs it and "" is returned.
                if (m_dtUsers.ContainsKey(sStoreID))
                {
                    sUser = m_dtUsers[sStoreID];
                    weldaVo.Utilities.Log.Debug("StoreOwnerCache.GetUser contains key: sUser " + sUser);
                    return sUser;
                }

                if (oMXSession != null)
                {
                    sUser = oMXSession.GetStoreOwnerSmtpFromEntryId(sStoreID);

                    // Empty results are not cached, so a later call asks the session again.
                    if (!string.IsNullOrEmpty(sUser))
                    {
                        m_dtUsers.Add(sStoreID, sUser);
                    }
                    else { weldaVo.Utilities.Log.Debug("StoreOwnerCache.GetUser: session not null sUser " + sUser); }
                }
            }
            catch (System.Exception ex) { weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Error, ex, "StoreOwnerCache::GetUser"); }  // PROD LOG

            return sUser;
        }

        public static string GetStoreOwner(string sStoreID, weldaVo.IWInterfaces.IiClientV2 oClient, Interop.MIVONOR.IMAPIExSession oMXSession, string sDatabase = "")
        {
            string sStoreOwner = "";
            try
            {
                if (!string.IsNullOrEmpty(sStoreID))
                {
                    // The key pairs the store ID with the client's domain, so the same store can
                    // map to a different owner for each client domain.
                    var key = new Tuple<string, string>(sStoreID, oClient?.Domain);

                    // Without a client the cache is bypassed. Because the search below also needs
                    // a client, "" is returned after GetUser runs.
                    if (oClient != null && m_dtStoreOwners.ContainsKey(key))
                    {
                        sStoreOwner = m_dtStoreOwners[key];
                    }
                    else
                    {
                        weldaVo.Utilities.Log.Debug("GetStoreOwner: GetUser...");
                        var sCurrentUser = GetUser(sStoreID, oMXSession); //Get user from the store using mxsession
                        if ((oClient != null) && !string.IsNullOrEmpty(sCurrentUser))
                        {
                            string sError = string.Empty;

                            System.Collections.Generic.List<weldaVo.IWInterfaces.IWUser> dbUsers;
                            // The search error text is not inspected; a null or empty result list
                            // just leaves the owner empty.
                            oClient.SearchUserBySmtpAddress(sDatabase, sCurrentUser, out dbUsers, ref sError);
                            if (dbUsers != null && 0 < dbUsers.Count) //validate with open session
                            {
                                foreach (var user in dbUsers)
                                {
                                    // A user matches if its email, user_id or id equals the SMTP
                                    // address, ignoring case; the first match wins.
                                    if (string.Compare(user.email, sCurrentUser, StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(user.user_id, sCurrentUser, StringComparison.OrdinalIgnoreCase) == 0 ||
                                        string.Compare(user.id, sCurrentUser, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        // user_id is preferred and id is the fallback, so a match
                                        // with user_id "" and id "X7" yields "X7".
                                        if (!string.IsNullOrEmpty(user.user_id))
                                        {
                                            sStoreOwner = user.user_id; //important, the user id returned from the above call, not the sCurrentUser.
                                        }
                                        else
                                        {
                                            sStoreOwner = user.id;
                                        }

                                        // Only a matched owner is cached. When no user matches,
                                        // nothing is stored and the next call searches again.
                                        m_dtStoreOwners.Add(key, sStoreOwner);
                                        weldaVo.Utilities.Log.Debug("GetStoreOwner : " + sStoreOwner);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            weldaVo.Utilities.Log.Debug("GetStoreOwner: GetUser...sCurrentUser is " + sCurrentUser);
                        }
                    }
                }
            }
            catch (Exception ex) { weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Error, ex, "StoreOwnerCache::GetUser"); }  // PROD LOG

            return sStoreOwner;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by a caller alter the cache.
        /// </summary>
        public static Dictionary<string, string> GetStoreUsers()
        {
            return m_dtUsers;
        }

        public static Dictionary<Tuple<string, string>, string> GetStoreServerOwners()
        {
            return m_dtStoreOwners;
        }
    }
}
