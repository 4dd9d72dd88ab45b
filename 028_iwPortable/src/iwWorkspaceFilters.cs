/*
 * Turns workspace query parameters into a predicate for the cached workspace list. Each filter
 * value is lower-cased and is active only when non-empty. passesFilter lower-cases the workspace
 * fields and requires every active filter to match as a substring. The parameterless constructor
 * leaves every filter off, so all workspaces pass.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using weldaVo.Utilities;

namespace iwPortable
{
    public class iwWorkspaceFilters
    {
        private bool hasCustom1Filter = false;
        private bool hasAnywhereFilter = false;
        private bool hasNameFilter = false;
        private bool hasOwnerFilter = false;
        private bool hasDescriptionFilter = false;

        public string custom1Filter { get; private set; } = string.Empty;
        public string anywhereFilter { get; private set; } = string.Empty;
        public string nameFilter { get; private set; } = string.Empty;
        public string ownerFilter { get; private set; } = string.Empty;
        public string descriptionFilter { get; private set; } = string.Empty;

        public iwWorkspaceFilters()
        {

        }

        public iwWorkspaceFilters(NameValueCollection queryParameters)
        {
            custom1Filter = (queryParameters.Get("custom1") ?? string.Empty).ToLower();
            // file_target wins when present. Otherwise anywhere is parsed, so
            // "FILE_TARGET:(Smith)" becomes "smith" and any other value is used as it stands after
            // trimming.
            anywhereFilter = (queryParameters.Get("file_target") ?? parseAnywhereParameter(queryParameters.Get("anywhere"))).ToLower();
            nameFilter = (queryParameters.Get("name") ?? string.Empty).ToLower();
            ownerFilter = (queryParameters.Get("owner") ?? string.Empty).ToLower();
            descriptionFilter = (queryParameters.Get("description") ?? string.Empty).ToLower();

            // The flags are fixed here, and the private setters keep the values from being changed
            // from outside afterwards.
            hasCustom1Filter = !String.IsNullOrEmpty(custom1Filter);
            hasAnywhereFilter = !String.IsNullOrEmpty(anywhereFilter);
            hasOwnerFilter = !String.IsNullOrEmpty(ownerFilter);
            hasNameFilter = !String.IsNullOrEmpty(nameFilter);
            hasDescriptionFilter = !String.IsNullOrEmpty(descriptionFilter);
        }

        public Boolean passesFilter(iwPortableWorkspace w)
        {
            // Name and anywhere filters both match against either the description or the name.
            if (hasNameFilter && !(w.description.ToLower().Contains(nameFilter) || w.name.ToLower().Contains(nameFilter)))
            { 
                return false;
            }
            if (hasOwnerFilter && !w.owner.ToLower().Contains(ownerFilter))
            {
                return false;
            }
            if (hasAnywhereFilter && !(w.description.ToLower().Contains(anywhereFilter) || w.name.ToLower().Contains(anywhereFilter)))
            {
                return false;
            }
            if (hasCustom1Filter && !w.custom1.ToLower().Contains(custom1Filter))
            {
                return false;
            }
            if (hasDescriptionFilter && !w.description.ToLower().Contains(descriptionFilter))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For values starting with FILE_TARGET:(, returns the text between the first '(' and the
        /// next ')'; a missing ')' keeps the rest of the text. Null becomes empty, and a failure is
        /// logged and leaves the trimmed input.
        /// </summary>
        private string parseAnywhereParameter(string value)
        {
            value = value ?? string.Empty;
            value = value.Trim();
            string result = value;
            if (value.StartsWith("FILE_TARGET:("))
            {
                try
                {
                    result = value.Split(new char[] { '(' })[1].Split(new char[] { ')' })[0];
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.Error, ex, ex.Message);
                }
            }
            return result;
        }
    }
}
