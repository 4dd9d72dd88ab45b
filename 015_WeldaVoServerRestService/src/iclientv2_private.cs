/*
 * Converts JSON tokens from the REST server into folder, folder-shortcut and document objects for
 * iClientV2, and adds helpers for desktop-window notification, error-state reset, extension-ID
 * selection by process name and staging of configuration files. Folder parsing hands its "profile"
 * object to PopulateDefaultDocumentProfile, which walks custom1 to custom30 and uses
 * ConvertJTokenValue, GetCustomProfileAttributeId and GetCustomProfileDescriptionId to pick each
 * value's type and attribute ID. Document parsing delegates to WDocProfileManager and then fills
 * in checkout details from a matching local copy or from GetDocumentCheckoutInfo. GetSettingFiles
 * downloads changed configuration files into a staging folder and writes a manifest of local files
 * to delete; its return code depends on the shared m_iLastHttpReturnCode field that ClearErrorInfo
 * resets to 200.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using weldaVo.IWInterfaces;
using System.Diagnostics;
using System.Linq;

namespace WeldaVo.Server.Rest.Service
{
    public partial class iClientV2 : IiClientV2
    {
        /// <summary>
        /// Builds a WFolder from one folder JSON object, copying only the keys that are present,
        /// and returns null for a missing token or one with no child values.
        /// </summary>
        private IWFolder CreateFolderObjectFromJToken(JToken fldobj)
        {
            if (fldobj == null)
            {
                return null;
            }

            // HasValues is false both for an empty object and for a primitive token such as a bare
            // string, so neither produces a folder.
            if (!fldobj.HasValues)
            {
                return null;
            }

            var _folder = new WFolder();

            // Raw tokens are passed straight to SetAttributeByID here; a missing key passes a C#
            // null token, which that method receives as is.
            _folder.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, fldobj["database"]);
            _folder.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, fldobj["default_security"]);
            _folder.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, fldobj["edit_date"]);
            if (fldobj["effective_security"] != null)
            {
                // A present but empty effective_security leaves the rights at no_access rather
                // than at the folder's default.
                _folder.EffectiveRights = WSAccessRights.no_access;
                string strEffectiveSecurity = fldobj["effective_security"].ToString();
                if (!String.IsNullOrEmpty(strEffectiveSecurity))
                {
                    // Enum.Parse is case-sensitive here, so the string must match a WSAccessRights
                    // member name exactly or it throws.
                    _folder.EffectiveRights = (WSAccessRights)Enum.Parse(typeof(WSAccessRights), strEffectiveSecurity);
                }
            }
            if (fldobj["is_external_as_normal"] != null)
            {
                // A present key must hold a boolean or a string Convert.ToBoolean accepts, such as
                // "true" or "False"; any other text throws a FormatException, and the same holds
                // for the other boolean flags below.
                _folder.Is_External_as_normal = Convert.ToBoolean(fldobj["is_external_as_normal"].ToString());
            }
            if (fldobj["folder_type"] != null)
            {
                _folder.Folder_Type = fldobj["folder_type"].ToString();
            }
            // SelectToken looks up the key by name; when it is absent the folder is marked as
            // having no subfolders.
            _folder.Has_SubFolders = fldobj.SelectToken("has_subfolders") != null ? Convert.ToBoolean(fldobj.SelectToken("has_subfolders").ToString()) : false;
            if (fldobj[JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID] != null)
            {
                // InternalID is derived from the public ID together with the base URL, so it is
                // set only when an ID arrives.
                _folder.ID = fldobj[JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID].ToString();
                _folder.InternalID = WServerUrlManager.GetInternalID(m_strBaseUrl, _folder.ID);
            }
            if (fldobj["is_container_saved_search"] != null)
            {
                _folder.Is_Container_Saved_Search = Convert.ToBoolean(fldobj["is_container_saved_search"].ToString());
            }
            if (fldobj["is_content_saved_search"] != null)
            {
                _folder.Is_Content_Saved_Search = Convert.ToBoolean(fldobj["is_content_saved_search"].ToString());
            }
            if (fldobj["is_hidden"] != null)
            {
                _folder.Is_Hidden = Convert.ToBoolean(fldobj["is_hidden"].ToString());
            }
            _folder.SetAttributeByID(WSProfileAttributeID.imProfileDescription, fldobj["description"]);
            _folder.SetAttributeByID(WSProfileAttributeID.imProfileName, fldobj["name"]);
            _folder.SetAttributeByID(WSProfileAttributeID.imProfileOwner, fldobj["owner"]);
            if ((fldobj["profile"] != null) && (fldobj["profile"]["class"] != null))
            {
                // Both "sub_class" and "subclass" are accepted below; when both exist, "subclass"
                // is applied last and wins.
                _folder.SetAttributeByID(WSProfileAttributeID.imProfileClass, fldobj["profile"]["class"]);
            }
            if ((fldobj["profile"] != null) && (fldobj["profile"]["sub_class"] != null))
            {
                _folder.SetAttributeByID(WSProfileAttributeID.imProfileSubClass, fldobj["profile"]["sub_class"]);
            }
            if ((fldobj["profile"] != null) && (fldobj["profile"]["subclass"] != null))
            {
                _folder.SetAttributeByID(WSProfileAttributeID.imProfileSubClass, fldobj["profile"]["subclass"]);
            }

            if (fldobj["parent_id"] != null)
            {
                _folder.Parent_ID = fldobj["parent_id"].ToString();
            }
            _folder.SetAttributeByID(WSProfileAttributeID.imProfileSubType, fldobj["subtype"]);
            // The null-conditional leaves these string properties null when the key is missing
            // instead of throwing.
            _folder.Workspace_ID = fldobj.SelectToken("workspace_id")?.ToString();
            _folder.Workspace_Name = fldobj.SelectToken("workspace_name")?.ToString();
            // ServerName comes from the client's own ServerUrl, not from the JSON, so every folder
            // built by this client gets the same value.
            _folder.ServerName = UrlUtil.GetRelativeUrl(ServerUrl, true);
            _folder.View_Type = fldobj.SelectToken("view_type")?.ToString();

            // Comparisons are exact and case-sensitive; any unrecognised wstype becomes
            // WST_UNKNOWN, while a missing key leaves WSType as WFolder initialises it.
            if (fldobj["wstype"] != null)
            {
                if (fldobj["wstype"].ToString() == "folder")
                {
                    _folder.WSType = WSTypes.WST_FOLDER;
                }
                else if (fldobj["wstype"].ToString() == "documentSearchFolder")
                {
                    _folder.WSType = WSTypes.WST_DOCUMENTSEARCH_FOLDER;
                }
                else if (fldobj["wstype"].ToString() == "workspace")
                {
                    _folder.WSType = WSTypes.WST_WORKSPACE;
                }
                else if (fldobj["wstype"].ToString() == "workspace_shortcut")
                {
                    _folder.WSType = WSTypes.WST_WORKSPACE_SHORTCUT;
                }
                else if (fldobj["wstype"].ToString() == "folder_shortcut")
                {
                    // A folder shortcut whose view_type is "weldavo_share" is typed as a share
                    // folder instead of a shortcut.
                    if (fldobj["view_type"]?.ToString() == "weldavo_share")
                    {
                        _folder.WSType = WSTypes.WST_WELDAVOSHARE_FOLDER;
                    }
                    else
                    {
                        _folder.WSType = WSTypes.WST_FOLDER_SHORTCUT;
                    }
                }
                else
                {
                    _folder.WSType = WSTypes.WST_UNKNOWN;
                }
            }

            // The nested profile object also feeds the custom fields and class descriptions into
            // the folder's DocumentProfile.
            var profileJson = fldobj["profile"];
            if (profileJson != null)
            {
                var customProfile = _folder.DocumentProfile;
                PopulateDefaultDocumentProfile(profileJson, customProfile);
            }

            return _folder;
        }

        /// <summary>
        /// Customs the attributes.
        /// </summary>
        /// <param name="profileJson">The profile json.</param>
        /// <param name="customProfile">The custom profile.</param>
        public void PopulateDefaultDocumentProfile(JToken profileJson, IWProfile customProfile)
        {
            // custom
            for (var i = 1; i <= 30; i++)
            {
                // For i = 7 the key is "custom7"; a missing key is skipped and leaves that
                // attribute untouched.
                var customKeyName = $"custom{i}";
                var customValue = profileJson[customKeyName];
                if (customValue != null)
                {
                    // The index decides the value's type, so custom17 arrives as a nullable long
                    // and custom22 as a nullable DateTime.
                    var customValueParsed = ConvertJTokenValue(customValue, i);
                    var wsAttrId = GetCustomProfileAttributeId(i);
                    customProfile.SetAttributeByID(wsAttrId, customValueParsed);
                }

                // Description keys are read only for custom1 to custom12 and custom29 to custom30,
                // matching the IDs GetCustomProfileDescriptionId maps; for i = 13 through 28 no
                // description is looked up.
                if (i <= 12 || i >= 29)
                {
                    var customDescKeyName = $"custom{i}_description";
                    var customDescValue = profileJson[customDescKeyName];
                    if (customDescValue != null)
                    {
                        // The explicit string conversion turns a JSON null into a C# null before
                        // it is stored.
                        string strCustomDescValue = (string)customDescValue;
                        var wsCustomDescAttrId = GetCustomProfileDescriptionId(i);
                        customProfile.SetAttributeByID(wsCustomDescAttrId, strCustomDescValue);
                    }
                }
            }

            // Class and subclass are set again here on the profile, together with their
            // descriptions, which the folder-level code does not read.
            var classKeyName = "class";
            var classValue = profileJson[classKeyName];
            if (classValue != null)
            {
                var wsClassAttrId = WSProfileAttributeID.imProfileClass;
                customProfile.SetAttributeByID(wsClassAttrId, (string)classValue);
            }

            var classDescKeyName = "class_description";
            var classDescValue = profileJson[classDescKeyName];
            if (classDescValue != null)
            {
                var wsClassDescAttrId = WSProfileAttributeID.imProfileClassDescription;
                customProfile.SetAttributeByID(wsClassDescAttrId, (string)classDescValue);
            }


            var subclassKeyName = "subclass";
            var subclassValue = profileJson[subclassKeyName];
            if (subclassValue != null)
            {
                var wsSubclassAttrId = WSProfileAttributeID.imProfileSubClass;
                customProfile.SetAttributeByID(wsSubclassAttrId, (string)subclassValue);
            }

            var subclassDescKeyName = "subclass_description";
            var subclassDescValue = profileJson[subclassDescKeyName];
            if (subclassDescValue != null)
            {
                var wsSubclassDescAttrId = WSProfileAttributeID.imProfileSubClassDescription;
                customProfile.SetAttributeByID(wsSubclassDescAttrId, (string)subclassDescValue);
            }
        }

        /// <summary>
        /// Converts the j token value.
        /// </summary>
        /// <param name="customValue">The custom value.</param>
        /// <param name="customIndex">Index of the custom.</param>
        /// <returns>System.Object.</returns>
        private object ConvertJTokenValue(JToken customValue, int customIndex)
        {
            // Ranges are checked in ascending order, so customIndex 18 fails the first test and
            // returns as long?; 1-16 and 29-30 are strings, 21-24 dates and 25-28 booleans.
            if (customIndex <= 16)
            {
                return (string)customValue;
            }
            else if (customIndex <= 20)
            {
                // Explicit Newtonsoft conversions to nullable types give null for a JSON null
                // token; text that cannot be converted throws.
                return (long?)customValue;
            }
            else if (customIndex <= 24)
            {
                return (DateTime?)customValue;
            }
            else if (customIndex <= 28)
            {
                return (bool?)customValue;
            }
            else if (customIndex <= 30)
            {
                return (string)customValue;
            }
            else
            {
                // PopulateDefaultDocumentProfile only passes 1 to 30, so this path is reached only
                // by other callers; the token is returned unconverted.
                Log.Warn($"Encountered the unsupported custom attribute index {customIndex}");
                return customValue;
            }
        }

        /// <summary>
        /// Gets the custom profile attribute identifier.
        /// </summary>
        /// <param name="customIndex">Index of the custom.</param>
        /// <returns>WSProfileAttributeID.</returns>
        private WSProfileAttributeID GetCustomProfileAttributeId(int customIndex)
        {
            // Maps 1 to 30 onto the matching imProfileCustom IDs one for one.
            switch (customIndex)
            {
                case 1:
                    return WSProfileAttributeID.imProfileCustom1;
                case 2:
                    return WSProfileAttributeID.imProfileCustom2;
                case 3:
                    return WSProfileAttributeID.imProfileCustom3;
                case 4:
                    return WSProfileAttributeID.imProfileCustom4;
                case 5:
                    return WSProfileAttributeID.imProfileCustom5;
                case 6:
                    return WSProfileAttributeID.imProfileCustom6;
                case 7:
                    return WSProfileAttributeID.imProfileCustom7;
                case 8:
                    return WSProfileAttributeID.imProfileCustom8;
                case 9:
                    return WSProfileAttributeID.imProfileCustom9;
                case 10:
                    return WSProfileAttributeID.imProfileCustom10;
                case 11:
                    return WSProfileAttributeID.imProfileCustom11;
                case 12:
                    return WSProfileAttributeID.imProfileCustom12;
                case 13:
                    return WSProfileAttributeID.imProfileCustom13;
                case 14:
                    return WSProfileAttributeID.imProfileCustom14;
                case 15:
                    return WSProfileAttributeID.imProfileCustom15;
                case 16:
                    return WSProfileAttributeID.imProfileCustom16;
                case 17:
                    return WSProfileAttributeID.imProfileCustom17;
                case 18:
                    return WSProfileAttributeID.imProfileCustom18;
                case 19:
                    return WSProfileAttributeID.imProfileCustom19;
                case 20:
                    return WSProfileAttributeID.imProfileCustom20;
                case 21:
                    return WSProfileAttributeID.imProfileCustom21;
                case 22:
                    return WSProfileAttributeID.imProfileCustom22;
                case 23:
                    return WSProfileAttributeID.imProfileCustom23;
                case 24:
                    return WSProfileAttributeID.imProfileCustom24;
                case 25:
                    return WSProfileAttributeID.imProfileCustom25;
                case 26:
                    return WSProfileAttributeID.imProfileCustom26;
                case 27:
                    return WSProfileAttributeID.imProfileCustom27;
                case 28:
                    return WSProfileAttributeID.imProfileCustom28;
                case 29:
                    return WSProfileAttributeID.imProfileCustom29;
                case 30:
                    return WSProfileAttributeID.imProfileCustom30;
                default:
                    // Any index outside 1 to 30 is logged and mapped to imProfileCustom30.
                    Log.Warn($"Encountered the unsupported custom attribute index {customIndex}");
                    return WSProfileAttributeID.imProfileCustom30;
            }
        }

        /// <summary>
        /// Gets the custom profile description id.
        /// </summary>
        /// <param name="customIndex">Index of the custom.</param>
        /// <returns>WSProfileAttributeID.</returns>
        private WSProfileAttributeID GetCustomProfileDescriptionId(int customIndex)
        {
            // Only indices 1-12, 29 and 30 have description IDs; these are exactly the indices for
            // which PopulateDefaultDocumentProfile asks.
            switch (customIndex)
            {
                case 1:
                    return WSProfileAttributeID.imProfileCustom1Description;
                case 2:
                    return WSProfileAttributeID.imProfileCustom2Description;
                case 3:
                    return WSProfileAttributeID.imProfileCustom3Description;
                case 4:
                    return WSProfileAttributeID.imProfileCustom4Description;
                case 5:
                    return WSProfileAttributeID.imProfileCustom5Description;
                case 6:
                    return WSProfileAttributeID.imProfileCustom6Description;
                case 7:
                    return WSProfileAttributeID.imProfileCustom7Description;
                case 8:
                    return WSProfileAttributeID.imProfileCustom8Description;
                case 9:
                    return WSProfileAttributeID.imProfileCustom9Description;
                case 10:
                    return WSProfileAttributeID.imProfileCustom10Description;
                case 11:
                    return WSProfileAttributeID.imProfileCustom11Description;
                case 12:
                    return WSProfileAttributeID.imProfileCustom12Description;
                case 29:
                    return WSProfileAttributeID.imProfileCustom29Description;
                case 30:
                    return WSProfileAttributeID.imProfileCustom30Description;
                default:
                    // Any other index is logged and mapped to the custom30 description ID.
                    Log.Warn($"Encountered the unsupported custom description index {customIndex}");
                    return WSProfileAttributeID.imProfileCustom30Description;
            }
        }

        /// <summary>
        /// Builds a WFolderShortcut from JSON in the same way as CreateFolderObjectFromJToken, then
        /// reads the nested "target" object for the item the shortcut points to.
        /// </summary>
        private WFolderShortcut CreateFolderShortcutObjectFromJToken(JToken fldobj)
        {
            if (fldobj == null)
            {
                return null;
            }

            if (!fldobj.HasValues)
            {
                return null;
            }

            var _folderShortcut = new WFolderShortcut();

            // ServerName is set before the attributes, from the client's ServerUrl rather than the
            // JSON.
            _folderShortcut.ServerName = UrlUtil.GetRelativeUrl(ServerUrl, true);
            _folderShortcut.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, fldobj["database"]);
            _folderShortcut.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, fldobj["default_security"]);
            _folderShortcut.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, fldobj["edit_date"]);
            if (fldobj["is_external_as_normal"] != null)
            {
                _folderShortcut.Is_External_as_normal = Convert.ToBoolean(fldobj["is_external_as_normal"].ToString());
            }
            if (fldobj["folder_type"] != null)
            {
                _folderShortcut.Folder_Type = fldobj["folder_type"].ToString();
            }
            _folderShortcut.Has_SubFolders = fldobj.SelectToken("has_subfolders") != null ? Convert.ToBoolean(fldobj.SelectToken("has_subfolders").ToString()) : false;
            if (fldobj[JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID] != null)
            {
                _folderShortcut.ID = fldobj[JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID].ToString();
                _folderShortcut.InternalID = WServerUrlManager.GetInternalID(m_strBaseUrl, _folderShortcut.ID);
            }
            if (fldobj["is_container_saved_search"] != null)
            {
                _folderShortcut.Is_Container_Saved_Search = Convert.ToBoolean(fldobj["is_container_saved_search"].ToString());
            }
            if (fldobj["is_content_saved_search"] != null)
            {
                _folderShortcut.Is_Content_Saved_Search = Convert.ToBoolean(fldobj["is_content_saved_search"].ToString());
            }
            if (fldobj["is_hidden"] != null)
            {
                _folderShortcut.Is_Hidden = Convert.ToBoolean(fldobj["is_hidden"].ToString());
            }
            _folderShortcut.SetAttributeByID(WSProfileAttributeID.imProfileName, fldobj["name"]);
            _folderShortcut.SetAttributeByID(WSProfileAttributeID.imProfileDescription, fldobj["description"]);
            _folderShortcut.SetAttributeByID(WSProfileAttributeID.imProfileOwner, fldobj["owner"]);
            // Unlike the folder builder, Parent_ID is read with SelectToken and becomes null when
            // the key is missing.
            _folderShortcut.Parent_ID = fldobj.SelectToken("parent_id")?.ToString();
            if (fldobj["subtype"] != null)
            {
                _folderShortcut.SetAttributeByID(WSProfileAttributeID.imProfileSubType, fldobj["subtype"]);
            }
            if (fldobj.SelectToken("view_type") != null)
            {
                _folderShortcut.View_Type = fldobj.SelectToken("view_type").ToString();
            }
            if (fldobj["wstype"] != null)
            {
                // These comparisons ignore case, unlike the folder builder; any other value leaves
                // WSType unchanged rather than setting WST_UNKNOWN.
                if (string.Compare(fldobj["wstype"].ToString(), "folder_shortcut", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _folderShortcut.WSType = WSTypes.WST_FOLDER_SHORTCUT;
                }
                else if (string.Compare(fldobj["wstype"].ToString(), "folder", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _folderShortcut.WSType = WSTypes.WST_FOLDER;
                }
            }

            JToken target = fldobj["target"];
            // A target with no child values is ignored, so all Target properties keep their
            // defaults.
            if (target != null && target.HasValues)
            {
                _folderShortcut.TargetDatabase = target.SelectToken("database")?.ToString();
                // This overwrites the Folder_Type read from the top level, and sets it to null
                // when the target lacks folder_type.
                _folderShortcut.Folder_Type = target.SelectToken("folder_type")?.ToString();
                if (target.SelectToken(JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID) != null)
                {
                    _folderShortcut.TargetID = target.SelectToken(JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID).ToString();
                }
                _folderShortcut.TargetSubType = target.SelectToken("subtype")?.ToString();
                string wstype = target.SelectToken("wstype")?.ToString();
                // Exact case-sensitive matches only; an unmatched or missing target wstype leaves
                // TargetWStype unchanged.
                if (wstype == "folder")
                {
                    _folderShortcut.TargetWStype = WSTypes.WST_FOLDER;
                }
                else if (wstype == "workspace")
                {
                    _folderShortcut.TargetWStype = WSTypes.WST_WORKSPACE;
                }
                else if (wstype == "tab")
                {
                    _folderShortcut.TargetWStype = WSTypes.WST_TAB;
                }
                else if (wstype == "documentSearchFolder")
                {
                    _folderShortcut.TargetWStype = WSTypes.WST_DOCUMENTSEARCH_FOLDER;
                }
            }

            return _folderShortcut;
        }

        /// <summary>
        /// Builds a document from JSON, fills an empty workspace ID and name from the caller's
        /// values, and for a document checked out by the current user (or with no in-use user)
        /// completes its checkout details.
        /// </summary>
        private IWDocument CreateEnhancedDocumentObjectFromJToken(JToken docobj, IWDocument localDoc, string workspaceID = null, string workspaceName = null)
        {
            // The token is reserialised to a JSON string because WDocProfileManager parses text; a
            // null token passes null.
            IWDocument document = WDocProfileManager.CreateDocumentObjectFromJToken(docobj != null ? docobj.ToString() : null, m_strBaseUrl);
            if (document != null)
            {
                string error = String.Empty;
                // Caller-supplied workspace values only fill gaps and never replace values the
                // server sent.
                if (string.IsNullOrEmpty(document.workspace_id) && !string.IsNullOrEmpty(workspaceID))
                {
                    document.workspace_id = workspaceID;
                }
                if (string.IsNullOrEmpty(document.workspace_name) && !string.IsNullOrEmpty(workspaceName))
                {
                    document.workspace_name = workspaceName;
                }

                // Every document built here is typed as WS_DOCUMENT regardless of the JSON.
                document.DocumentType = IWEnumDocumentType.WS_DOCUMENT;
                if (document.IsCheckedOut)
                {
                    // Documents checked out by a different user skip this block and keep the
                    // checkout data exactly as parsed.
                    if (string.IsNullOrEmpty(document.in_use_by) ||
                        (string.Compare(LoginUser.id, document.in_use_by, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        // local document with the same doc number has been changed
                        if (localDoc != null && localDoc.DocNum == document.DocNum && string.Compare(LoginUser.id, localDoc.in_use_by, StringComparison.OrdinalIgnoreCase) == 0 && !string.IsNullOrEmpty(localDoc.checkout_location) && !string.IsNullOrEmpty(localDoc.checkout_path))
                        {
                            // The local copy is used only when it has the same DocNum, is in use
                            // by the login user and has both a checkout location and path;
                            // otherwise the server is asked.
                            document.checkout_path = localDoc.checkout_path;
                            document.checkout_location = localDoc.checkout_location;
                            // The checkout date is set to the current UTC time rather than copied
                            // from the local document.
                            document.checkout_date = DateTime.UtcNow;
                            document.checkout_due_date = localDoc.checkout_due_date;
                            document.checkout_comments = localDoc.checkout_comments;
                            document.in_use_by = LoginUser.id;
                            // The in-use attribute receives the user's full name while in_use_by
                            // holds the user ID.
                            document.SetAttributeByID(WSProfileAttributeID.WS_ATTR_INUSEBY_UID, this.LoginUser.full_name);
                        }
                        else
                        {
                            IWCheckoutInfo checkoutInfo;
                            // The error text is not inspected; when no checkout info comes back,
                            // the document keeps its parsed checkout fields.
                            this.GetDocumentCheckoutInfo(document, out checkoutInfo, ref error);
                            if (checkoutInfo != null)
                            {
                                document.checkout_path = checkoutInfo.checkout_path;
                                document.checkout_location = checkoutInfo.checkout_location;
                                document.checkout_due_date = checkoutInfo.checkout_due_date;
                                document.checkout_date = checkoutInfo.checkout_date;
                                document.checkout_comments = checkoutInfo.checkout_comment;
                                document.in_use_by = checkoutInfo.in_use_by;
                                document.SetAttributeByID(WSProfileAttributeID.WS_ATTR_INUSEBY_UID, checkoutInfo.in_use_by_description);
                            }
                        }
                    }
                }
            }
            return document;
        }

        /// <summary>
        /// Each of these three factory methods returns a new, empty search-parameter object of the
        /// matching kind.
        /// </summary>
        public IWProfileSearchParameters CreateProfileSearchParameters()
        {
            return new WProfileSearchParameters();
        }

        public IWWorkspaceSearchParameters CreateWorkspaceSearchParameters()
        {
            return new WWorkspaceSearchParameters();
        }

        public IWFolderSearchParameters CreateFolderSearchParameters()
        {
            return new WFolderSearchParameters();
        }

        private string GetUserIDWithoutDomain(string userId)
        {
            string domain = string.Empty;
            string userid = userId;
            // Null, empty and backslash-free IDs are returned exactly as passed, without trimming.
            if (!string.IsNullOrEmpty(userId))
            {
                int position = userId.IndexOf('\\');
                if (position >= 0)
                {
                    domain = userId.Substring(0, position);
                    domain = string.IsNullOrEmpty(domain) ? "" : domain.Trim();
                    userid = userId.Substring(position + 1);
                    userid = string.IsNullOrEmpty(userid) ? "" : userid.Trim();
                }
            }
            return userid;
        }

        /// <summary>
        /// Sends the text to up to two desktop windows, found by class name, by storing it in the
        /// global atom table and posting the atom in the message's lParam.
        /// </summary>
        private void NotifyClient(String toMess)
        {
            IntPtr windowHandle = IntPtr.Zero;

            // If no window with this class exists the handle is zero and that window is skipped;
            // the second window is tried independently.
            windowHandle = NativeMethods.FindWindow("NRTWindow", null);
            if (windowHandle != IntPtr.Zero)
            {
                //Add the message to the global atom table
                short atom = NativeMethods.GlobalAddAtom(toMess);

                //Post the message to the window
                bool result = NativeMethods.PostMessage(windowHandle, 1025u, System.IntPtr.Zero, new System.IntPtr(atom));
                // When the post fails no receiver will read the atom, so it is deleted here to
                // release the reference just added.
                if (!result)
                {
                    NativeMethods.GlobalDeleteAtom(atom);
                }
            }

            //Post the same message to the desktop client window
            windowHandle = NativeMethods.FindWindow("WeldaVoWndClass", null);
            // A separate GlobalAddAtom call is made for the second window so each posted message
            // carries its own atom reference.
            if (windowHandle != IntPtr.Zero)
            {
                //Add the message to the global atom table
                short atom = NativeMethods.GlobalAddAtom(toMess);

                //Post the message to the window
                bool result = NativeMethods.PostMessage(windowHandle, 1025u, System.IntPtr.Zero, new System.IntPtr(atom));
                if (!result)
                {
                    NativeMethods.GlobalDeleteAtom(atom);
                }
            }
        }

        /// <summary>
        /// Resets the shared error state to a success state; the 200 matters because
        /// GetSettingFiles derives its return code from m_iLastHttpReturnCode.
        /// </summary>
        private void ClearErrorInfo()
        {
            m_lastError = string.Empty;
            m_iLastHttpReturnCode = 200;
            m_lastErrorCode = 0;
            _lastE = null;
        }

        /// <summary>
        /// Chooses an extension ID from the current process name, but only when ExtensionID is
        /// still empty, so an ID already set is never replaced.
        /// </summary>
        private void VerifyExtensionID()
        {
            if (!String.IsNullOrEmpty(this.ExtensionID))
            {
                return;
            }

            String clientProcessName = Process.GetCurrentProcess().ProcessName;
            Log.Info("VerifyClientID: client process is " + clientProcessName);
            if (!String.IsNullOrEmpty(clientProcessName))
            {
                // Names are lowered before comparison, so matching ignores the case of the
                // executable name.
                clientProcessName = clientProcessName.ToLowerInvariant();

                if (clientProcessName == "outlook" || clientProcessName == "iwwcs" || clientProcessName == "imanpreviewhandler")
                {
                    _extensionID = "<EMAIL_CLIENT_EXTENSION_ID>";
                }
                else if (clientProcessName == "winword")
                {
                    _extensionID = "<WORD_CLIENT_EXTENSION_ID>";
                }
                else if (clientProcessName == "excel")
                {
                    _extensionID = "<EXCEL_CLIENT_EXTENSION_ID>";
                }
                else if (clientProcessName == "powerpnt")
                {
                    _extensionID = "<POWERPOINT_CLIENT_EXTENSION_ID>";
                }
                else if (clientProcessName == "visio")
                {
                    _extensionID = "<VISIO_CLIENT_EXTENSION_ID>";
                }
                else if (clientProcessName.Contains("iwlnrl") || clientProcessName == "iwagentbackground" || clientProcessName == "iwlbackground")
                {
                    _extensionID = "<LEGACY_NRT_CLIENT_EXTENSION_ID>";
                }
                else if (clientProcessName == "acrord32")
                {
                    _extensionID = "<LEGACY_READER_CLIENT_EXTENSION_ID>";
                }
                else if (clientProcessName == "acrobat")
                {
                    _extensionID = "<ADOBE_PLUGIN_CLIENT_EXTENSION_ID>";
                }
                else if (clientProcessName == "winproj")
                {
                    _extensionID = "<PROJECT_CLIENT_EXTENSION_ID>";
                }
                else if (clientProcessName == "go_drive" || clientProcessName == "python" || clientProcessName == "weldavo_drive")
                {
                    _extensionID = "<DRIVE_CLIENT_EXTENSION_ID>";
                }
                else
                {
                    // An unknown process is only logged and _extensionID is left as it was.
                    Log.Info(String.Format("missing client id for {0}.", clientProcessName));
                }
            }
        }

        /// <summary>
        /// Fetches the current network setting configuration files corresponding
        /// to the specified settingCategory and saves these setting network setting files under the specified path.
        /// It also compares the modified time of the fetch network setting files to that of corresponding configurarion files, which are
        /// under the specified default <paramref name="defaultConfigurationFolderPath"/> and <paramref name="specificConfigurationFolderPaths"/> directories.
        /// When the difference is found then it fetches the setting files to the staging directory and sets the modified time of
        /// these fetched setting files to that reported by the server.
        /// Local configuration files not found on the server are listed for deletion in the staged configuration manifest.
        /// </summary>
        /// <param name="settingCategory">the setting category for which to fetch data</param>
        /// <param name="defaultConfigurationFolderPath">the path of configuration path in local file system for a configuration file by default</param>
        /// <param name="specificConfigurationFolderPaths">a collection where the dictionary key is a configuration file name and the corresponding dictionary value is
        /// the path of configuration path in local file system for the corresponding configuration file</param>
        /// <param name="stagingFolderPath">the staging path of network setting profile where the network setting files will be downloaded</param>
        /// <returns>0 if success, else -1</returns>
        public int GetSettingFiles(string settingCategory, string defaultConfigurationFolderPath,
                Dictionary<string, string> specificConfigurationFolderPaths, string stagingFolderPath)
        {
            // Setting files are staged, not written into the configuration folders; callers apply
            // them from stagingFolderPath using the manifest saved at the end.
            Log.TraceEnter();
            // Each precondition failure returns -1 before any request is made or any file is
            // touched.
            if (!TokenExists())
            {
                Log.TraceExit("return : -1, reason : no connection, detail : can't get files for field " + settingCategory +
                        " to place at path " + stagingFolderPath + ".");
                return -1;
            }
            if (string.IsNullOrWhiteSpace(settingCategory))
            {
                Log.TraceExit($"return : -1, reason : {nameof(settingCategory)} is either null or empty.");
                return -1;
            }
            if (string.IsNullOrWhiteSpace(stagingFolderPath))
            {
                Log.TraceExit($"return : -1, reason : {nameof(stagingFolderPath)} is either null or empty.");
                return -1;
            }
            if (string.IsNullOrWhiteSpace(defaultConfigurationFolderPath))
            {
                Log.TraceExit($"return : -1, reason : {nameof(defaultConfigurationFolderPath)} is either null or empty.");
                return -1;
            }

            // fetch
            IWConfigFileInfos configFileInfos = null;
            String error = string.Empty;
            int retCode;
            // The manifest step below runs only when listing the setting files succeeds; otherwise
            // only the return code is computed.
            if (GetSettingFilesInfo(settingCategory, out configFileInfos, ref error) == 0)
            {
                HashSet<string> fetchedFilePaths = new HashSet<string>();
                // network setting profile policy mapping is handled internally by NRT. so adding the path of the file it into the ones that were fetched
                fetchedFilePaths.Add("typeMapping.config");
                if (configFileInfos != null)
                {
                    foreach (IWConfigFileInfo configFileInfo in configFileInfos)
                    {
                        String localError = String.Empty;
                        // For filename "proxy" and extension "xml" the name becomes "proxy.xml";
                        // an empty filename with extension "" gives "." and filename "." gives
                        // "..", both rejected below.
                        string configurationFileName = $"{configFileInfo.filename}.{configFileInfo.extension}";
                        if (!IsPlainFileName(configurationFileName))
                        {
                            Log.Warn($"Skipping setting file with invalid name {configurationFileName}");
                            continue;
                        }
                        string stagedFilePath = Path.Combine(stagingFolderPath, configurationFileName);
                        string correspondingConfigurationFolderPath;
                        // A file listed in specificConfigurationFolderPaths is compared against
                        // that folder; every other file uses the default folder.
                        string configurationFilePath = Path.Combine(specificConfigurationFolderPaths != null
                            ? (specificConfigurationFolderPaths.TryGetValue(configurationFileName, out correspondingConfigurationFolderPath)
                                ? correspondingConfigurationFolderPath : defaultConfigurationFolderPath)
                            : defaultConfigurationFolderPath,
                            configurationFileName);
                        // Recorded even if the download below fails, so a server-listed file is
                        // never put on the delete list.
                        fetchedFilePaths.Add(configurationFilePath);

                        // File.GetLastWriteTimeUtc returns a fixed date in 1601 for a missing
                        // file, so a file not yet present locally always counts as changed and is
                        // downloaded.
                        DateTime configurationFileLastWriteTimeUtc = File.GetLastWriteTimeUtc(configurationFilePath);
                        // UTC time is not differentiated by backendservice at this point, hence re-specifying it
                        DateTime fileLastModifiedTimeUtc = DateTime.SpecifyKind(configFileInfo.last_modified, DateTimeKind.Utc);
                        // Only an exact timestamp mismatch triggers a download; an unchanged file
                        // is neither fetched nor staged.
                        if (fileLastModifiedTimeUtc != configurationFileLastWriteTimeUtc)
                        {
                            // fetch on either new files or the files whose last modified time is different from that on backend.
                            // If fetch fails as the file is deleted in between (download will soon get 404) then
                            // delete the file that will soon be created by the download.
                            // This is purposefully done as 'this' client can't know whether the deletion at backend is intended or genuine 404 is thrown.
                            // Hence the file, if existed, is deleted. 
                            if (GetSettingFile(configFileInfo.uri, stagedFilePath, ref localError) == 0)
                            {
                                // Stamping the staged copy with the server time makes the next
                                // comparison equal once the file is applied, so it is not fetched
                                // again.
                                File.SetLastWriteTimeUtc(stagedFilePath, fileLastModifiedTimeUtc);
                            }
                            else
                            {
                                FileUtil.DeleteFile(stagedFilePath);
                            }
                        }
                    }
                }

                // deletion of file at resource server is not sync'ed, hence sync the files in local configuration folder with those staged.
                WConfigurationManifest configurationManifest = new WConfigurationManifest();
                // The set removes duplicates when several files share the same folder, so each
                // folder is scanned once.
                HashSet<string> configurationFolderPaths = new HashSet<string>();
                configurationFolderPaths.Add(defaultConfigurationFolderPath);
                if (specificConfigurationFolderPaths?.Values != null)
                {
                    foreach (var eachConfigurationFolderPath in specificConfigurationFolderPaths?.Values)
                    {
                        configurationFolderPaths.Add(eachConfigurationFolderPath);
                    }
                }
                foreach (var configurationFolderPath in configurationFolderPaths)
                {
                    // A folder that does not exist yet contributes nothing to the manifest.
                    if (Directory.Exists(configurationFolderPath))
                    {
                        string[] configurationFilePaths = Directory.GetFiles(configurationFolderPath);
                        foreach (string configurationFilePath in configurationFilePaths)
                        {
                            // A local file is kept when its full path matches a fetched path or
                            // its bare name matches a bare entry such as typeMapping.config;
                            // everything else is marked for deletion.
                            if (!fetchedFilePaths.Contains(configurationFilePath) && !fetchedFilePaths.Contains(Path.GetFileName(configurationFilePath)))
                            {
                                configurationManifest.AddEntry(WConfigurationManifestEntryTypes.Delete, configurationFilePath);
                            }
                        }
                    }
                }
                // The manifest is saved even when no file info came back, in which case it lists
                // every local file except typeMapping.config.
                configurationManifest.SaveConfigurationManifest(stagingFolderPath);
            }
            // The result reflects whatever m_iLastHttpReturnCode holds at this point, so 0
            // requires that field to be 200 after all the calls above.
            retCode = m_iLastHttpReturnCode == 200 ? 0 : -1;

            Log.TraceExit(string.Format("{0}", retCode));
            return retCode;
        }

        /// <summary>
        /// Accepts only a single file name: invalid file-name characters, which include directory
        /// separators, and the "." and ".." entries are refused so a name cannot point outside the
        /// staging or configuration folder.
        /// </summary>
        private static bool IsPlainFileName(string fileName)
        {
            return !string.IsNullOrEmpty(fileName)
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && fileName != "."
                && fileName != "..";
        }
    }
}
