/*
 * Turns raw column identifiers into localized grid header text, or into a normalized upper-case
 * column name. Both public methods first remove every underscore and then trim surrounding
 * whitespace, so "DOC_STATUS", "doc_status" and "DocStatus" all reduce to one form.
 * GetColumnHeader lowercases that form and looks it up in a static dictionary of lowercase keys
 * mapped to LocalizableResources strings. When no entry matches, it returns the caller's original
 * text. The dictionary is built once, when the class is first used, and is only read after that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.DataGrid
{
    /// <summary>
    /// Tools that honour this attribute leave the whole class out of code-coverage figures.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class ColumnDisplayNameMapping
    {
        /// <summary>
        /// Returns string.Empty for null or empty input, the localized label when the normalized
        /// name is a dictionary key, and otherwise the input exactly as given, with its underscores
        /// and padding. Example: "Custom1_Description" becomes "custom1description" and resolves to
        /// the CUSTOM1 description label, while "Foo_Bar" has no entry and comes back as "Foo_Bar".
        /// </summary>
        public static string GetColumnHeader(string sColumn)
        {
            if(string.IsNullOrEmpty(sColumn))
            {
                return string.Empty;
            }
            // Underscores go before trimming, so " sent_date " splits into " sent" and "date ",
            // joins to " sentdate " and trims to "sentdate". ToLower is needed because the
            // dictionary uses the default case-sensitive comparer and every key is lowercase.
            string attributeName = string.Join("", sColumn.Split('_')).Trim().ToLower();
            // Whitespace-only input such as "  " trims to empty here and is returned unchanged
            // rather than as string.Empty. The ContainsKey test keeps the indexer below from
            // throwing KeyNotFoundException.
            if (string.IsNullOrEmpty(attributeName) || ColumnDisplayNames.ContainsKey(attributeName) == false)
            {
                return sColumn;
            }
            // Only reached when the key exists, so this indexer cannot throw.
            return ColumnDisplayNames[attributeName];

        }
        /// <summary>
        /// Uses the same underscore removal and trimming as GetColumnHeader but upper-cases the
        /// result instead of looking it up, so "doc_status" yields "DOCSTATUS". Passing that result
        /// to GetColumnHeader still finds the "docstatus" label, because GetColumnHeader lowercases
        /// first.
        /// </summary>
        public static string GetColumnName(string sColumn)
        {
            // Null is tested before Split, so a null argument returns string.Empty instead of
            // throwing NullReferenceException. Whitespace-only input also ends up empty, after
            // Trim.
            if (string.IsNullOrEmpty(sColumn))
            {
                return string.Empty;
            }
            return string.Join("", sColumn.Split('_')).Trim().ToUpper();
        }
        /// <summary>
        /// Every key must be lowercase, with no underscores or outer spaces, or GetColumnHeader can
        /// never match it. A duplicate key makes the collection initializer throw
        /// ArgumentException, which surfaces as a TypeInitializationException the first time the
        /// class is used.
        /// </summary>
        private static Dictionary<string, string> PopulateColumnDisplayNames()
        {

            // Each resource property is read once, here. Headers keep the strings returned at that
            // moment, even if those properties later return something else.
            return new Dictionary<string, string>
            {
                {"email", LocalizableResources.LABEL_EMAIL},

                // Common fields
                {"activitydate", LocalizableResources.NATIVE_FILE_PICKER_ACTIVITY_DATE_LABEL},
                {"id", LocalizableResources.NATIVE_FILE_PICKER_ID},
                {"name", LocalizableResources.NATIVE_FILE_PICKER_NAMELABEL},
                {"createdate", LocalizableResources.NATIVE_FILE_PICKER_CREATED_DATE},

                // For workspace file
                {"docstatus", LocalizableResources.NATIVE_FILE_PICKER_DOC_STATUS},
                {"description", LocalizableResources.NATIVE_FILE_PICKER_DESCRIPTION_LABEL},
                {"documentnumber", LocalizableResources.NATIVE_FILE_PICKER_DOCUMENT_NUMBER},
                {"version", LocalizableResources.NATIVE_FILE_PICKER_VERSION},
                {"filesize", LocalizableResources.NATIVE_FILE_PICKER_FILE_SIZE},
                {"author", LocalizableResources.NATIVE_FILE_PICKER_AUTHOR_LABEL},

                // For email file
                {"from", LocalizableResources.NATIVE_FILE_PICKER_FROM},
                {"to", LocalizableResources.NATIVE_FILE_PICKER_TO},
                {"subject", LocalizableResources.NATIVE_FILE_PICKER_SUBJECT},
                {"received", LocalizableResources.NATIVE_FILE_PICKER_RECEIVED},

                // For middle tier files
                {"workspacename", LocalizableResources.NATIVE_FILE_PICKER_WORKSPACE_NAME},

                // For Both email and workspace file
                {"matter", LocalizableResources.NATIVE_FILE_PICKER_MATTER_LABEL},
                {"client", LocalizableResources.NATIVE_FILE_PICKER_CLIENT_LABEL},
                {"owner", LocalizableResources.NATIVE_FILE_PICKER_OWNER_LABEL},
                {"database", LocalizableResources.NATIVE_FILE_PICKER_DATABASE_LABEL},
                {"type", LocalizableResources.NATIVE_FILE_PICKER_FILE_TYPE_LABEL},
                {"authordescription", LocalizableResources.NATIVE_FILE_PICKER_AUTHOR_DESCRIPTION},
                {"class", LocalizableResources.NATIVE_FILE_PICKER_CLASS_LABEL},
                {"classdescription", LocalizableResources.NATIVE_FILE_PICKER_CLASS_DESCRIPTION},
                {"subclass", LocalizableResources.NATIVE_FILE_PICKER_SUB_CLASS},
                {"subclassdescription", LocalizableResources.NATIVE_FILE_PICKER_SUB_CLASS_DESCRIPTION},
                {"typedescription", LocalizableResources.NATIVE_FILE_PICKER_TYPE_DESCRIPTION},
                {"operator", LocalizableResources.NATIVE_FILE_PICKER_OPERATOR_LABEL},
                {"operatordescription", LocalizableResources.NATIVE_FILE_PICKER_OPERATOR_DESCRIPTION},
                {"ownerdescription", LocalizableResources.NATIVE_FILE_PICKER_OPERATOR_DESCRIPTION},
                {"custom1", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM1_LABEL},
                {"custom1description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM1_DESCRIPTION_LABEL},
                {"custom2", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM2_LABEL},
                {"custom2description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM2_DESCRIPTION_LABEL},
                {"custom3", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM3_LABEL},
                {"custom3description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM3_DESCRIPTION_LABEL},
                {"custom4", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM4_LABEL},
                {"custom4description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM4_DESCRIPTION_LABEL},
                {"custom5", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM5_LABEL},
                {"custom5description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM5_DESCRIPTION_LABEL},
                {"custom6", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM6_LABEL},
                {"custom6description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM6_DESCRIPTION_LABEL},
                {"custom7", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM7_LABEL},
                {"custom7description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM7_DESCRIPTION_LABEL},
                {"custom8", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM8_LABEL},
                {"custom8description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM8_DESCRIPTION_LABEL},
                {"custom9", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM9_LABEL},
                {"custom9description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM9_DESCRIPTION_LABEL},
                {"custom10", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM10_LABEL},
                {"custom10description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM10_DESCRIPTION_LABEL},
                {"custom11", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM11_LABEL},
                {"custom11description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM11_DESCRIPTION_LABEL},
                {"custom12", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM12_LABEL},
                {"custom12description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM12_DESCRIPTION_LABEL},
                {"custom13", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM13_LABEL},
                {"custom13description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM13_DESCRIPTION_LABEL},
                {"custom14", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM14_LABEL},
                {"custom14description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM14_DESCRIPTION_LABEL},
                {"custom15", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM15_LABEL},
                {"custom15description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM15_DESCRIPTION_LABEL},
                {"custom16", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM16_LABEL},
                {"custom16description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM16_DESCRIPTION_LABEL},
                {"custom17", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM17_LABEL},
                {"custom17description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM17_DESCRIPTION_LABEL},
                {"custom18", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM18_LABEL},
                {"custom18description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM18_DESCRIPTION_LABEL},
                {"custom19", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM19_LABEL},
                {"custom19description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM19_DESCRIPTION_LABEL},
                {"custom20", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM20_LABEL},
                {"custom20description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM20_DESCRIPTION_LABEL},
                {"custom21", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM21_LABEL},
                {"custom21description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM21_DESCRIPTION_LABEL},
                {"custom22", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM22_LABEL},
                {"custom22description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM22_DESCRIPTION_LABEL},
                {"custom23", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM23_LABEL},
                {"custom23description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM23_DESCRIPTION_LABEL},
                {"custom24", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM24_LABEL},
                {"custom24description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM24_DESCRIPTION_LABEL},
                {"custom25", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM25_LABEL},
                {"custom25description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM25_DESCRIPTION_LABEL},
                {"custom26", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM26_LABEL},
                {"custom26description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM26_DESCRIPTION_LABEL},
                {"custom27", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM27_LABEL},
                {"custom27description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM27_DESCRIPTION_LABEL},
                {"custom28", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM28_LABEL},
                {"custom28description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM28_DESCRIPTION_LABEL},
                {"custom29", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM29_LABEL},
                {"custom29description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM29_DESCRIPTION_LABEL},
                {"custom30", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM30_LABEL},
                {"custom30description", LocalizableResources.NATIVE_FILE_PICKER_CUSTOM30_DESCRIPTION_LABEL},

                {"size", LocalizableResources.NATIVE_FILE_PICKER_SIZE_LABEL},
                {"retaindays", LocalizableResources.NATIVE_FILE_PICKER_RETAIN_DAYS},
                {"lastuserdescription", LocalizableResources.NATIVE_FILE_PICKER_LAST_USER_DESCRIPTION},
                {"lastuser", LocalizableResources.NATIVE_FILE_PICKER_LAST_USER},
                {"isrelated", LocalizableResources.NATIVE_FILE_PICKER_IS_RELATED},
                {"isinuse", LocalizableResources.NATIVE_FILE_PICKER_IS_IN_USE},
                {"isdeclared", LocalizableResources.NATIVE_FILE_PICKER_IS_DECLARED},
                {"ischeckedout", LocalizableResources.NATIVE_FILE_PICKER_IS_CHECKED_OUT},
                {"isarchived", LocalizableResources.NATIVE_FILE_PICKER_IS_ARCHIVED},
                {"inusebydescription", LocalizableResources.NATIVE_FILE_PICKER_IN_USE_BY_DESCRIPTION},
                {"isexternal", LocalizableResources.NATIVE_FILE_PICKER_IS_EXTERNAL},
                {"inuseby", LocalizableResources.NATIVE_FILE_PICKER_IN_USE_BY},
                {"hasattachment", LocalizableResources.NATIVE_FILE_PICKER_HAS_ATTACHMENT_LABEL},
                {"extension", LocalizableResources.NATIVE_FILE_PICKER_EXTENSION},
                {"editprofiledate", LocalizableResources.NATIVE_FILE_PICKER_EDIT_PROFILE_DATE},
                {"editdate", LocalizableResources.NATIVE_FILE_PICKER_EDIT__DATE_LABEL},
                {"defaultsecurity", LocalizableResources.DefaultSecurity},
                {"workspaceid", LocalizableResources.NATIVE_FILE_PICKER_WORKSPACE_ID_LABEL},
                {"comment", LocalizableResources.NATIVE_FILE_PICKER_COMMENT_LABEL },
                // For email file
                {"cc", LocalizableResources.NATIVE_FILE_PICKER_CC_LABEL},
                {"bcc", LocalizableResources.NATIVE_FILE_PICKER_BCC_LABEL},
                {"sentdate", LocalizableResources.NATIVE_FILE_PICKER_SENT_DATE_LABEL}

            };

        }
        /// <summary>
        /// Static field initializers run before the field's first use, so GetColumnHeader finds a
        /// filled table even though this declaration comes after the methods.
        /// </summary>
        private static readonly Dictionary<string, string> ColumnDisplayNames = PopulateColumnDisplayNames();
    }
}
