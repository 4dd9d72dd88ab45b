/*
 * Supplies data for a file picker's filter menu. It builds the filter list from a container's
 * default filters and the columns on display, and it fetches option lists from one static server
 * connection: document classes, subclasses, users, custom attribute values and workspace facets.
 * The constructor must set that connection before any lookup runs. Most server searches run on the
 * thread pool through Task.Run and swallow failures, returning whatever was gathered. The top-five
 * helpers run one search per query string, merge the results and trim them to five with
 * TopFiveFromResultSets.
 */
namespace weldaVo.iwFilePicker.DataService
{
  using Common;
  using FilterMenu;
  using IWInterfaces;
  using weldaVo.Common.Properties;
  using weldaVo.iwObjects;
  using weldaVo.Utilities;
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using static weldaVo.iwFilePicker.AddRemoveColumn.FilePickerAddRemoveColumnDialogViewModel;

  /// <summary>
  /// Implementation of the filter menu service for the file picker.
  /// </summary>
  public class FilePickerFilterMenuService : IFilePickerFilterMenuService, IDisposable
  {

    /// <summary>
    /// Shared by every instance because it is static. Each constructor call replaces it for all
    /// instances, and disposing the last live instance clears it.
    /// </summary>
    private static IWWeldaVoServer Server;

    /// <summary>
    /// Counts instances that were built but not yet disposed. Interlocked updates it, so the
    /// constructor and Dispose can run on different threads and still agree on when the last
    /// instance goes away.
    /// </summary>
    private static int liveInstances;

    /// <summary>
    /// Set by the first Dispose(true), so that later Dispose calls on the same instance do not
    /// decrement liveInstances a second time.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Per-instance table of option labels that ExcludedFilters treats as excluded for a filter
    /// type. Only imProfileHasAttachment has an entry, and its one label is
    /// LocalizableResources.AllLabel.
    /// </summary>
    private readonly Dictionary<FilterType, List<string>> ExcludedFilterOptions = new Dictionary<FilterType, List<string>>()
    {
      { FilterType.imProfileHasAttachment, new List<string> { LocalizableResources.AllLabel } }
    };

    public FilePickerFilterMenuService(IWWeldaVoServer wServer)
    {
      // Replaces the shared server for every existing instance, not only this one. Any lookup made
      // through an older instance from now on talks to wServer.
      InitializeServer(wServer);
      // Incremented after the server is stored, so a Dispose on another instance that sees the
      // count reach zero cannot clear the server this constructor just set.
      Interlocked.Increment(ref liveInstances);
    }

    private static void InitializeServer(IWWeldaVoServer wServer)
    {
      // Plain assignment to the static field, with no null check. A null wServer leaves lookups to
      // fail later; GetColumName and GetUsers tolerate that through null-conditional access.
      Server = wServer;
    }

    private static string GetColumName(WSProfileAttributeID attributeID, string defaultColName)
    {
      // Asks the server's caption table for the label of the attribute. The null-conditional chain
      // gives null when Server or Captions is missing, so an absent connection falls through to
      // the default name instead of throwing.
      string colName = Server?.Captions?.GetLabelByID(attributeID, null);
      // A null or empty label keeps the built-in name. For example, a server caption of "Matter"
      // for Custom2 replaces the default Custom2 label, while an empty caption leaves the default
      // in place.
      if (string.IsNullOrEmpty(colName))
      {
        return defaultColName;
      }

      return colName;

    }

    /// <summary>
    /// Maps each profile attribute id to the filter definition used when that column is on display.
    /// Each read builds a new dictionary with new filter objects, so ConfiguredFilters can set
    /// ColumnName and ProfileAttributeID on an entry without those changes showing up in later
    /// reads. Keys and filter types do not always share a name: imProfileEmailSendTime maps to
    /// imProfileEmailSentDate and imProfileType maps to FileType. Several attribute ids carry the
    /// same field-name string, such as "sender" and "recipient".
    /// </summary>
    private static Dictionary<WSProfileAttributeID, IFilterProperty> ColumnFilters
    {
      get
      {
        // Date entries such as create_date and custom21 to custom24 pass a comma-separated list of
        // field names instead of a single name. imProfileType is the only entry built with false
        // for the third argument.
        return new Dictionary<WSProfileAttributeID, IFilterProperty>()
    {
        { WSProfileAttributeID.imProfileOwner, FilterFunctions.BuildFilterProperty(FilterType.imProfileOwner, LocalizableResources.NATIVE_FILE_PICKER_OWNER_LABEL, true, "owner", FilteredColumnDataTypes.Lookup, 6, FilterDataType.String) },
        { WSProfileAttributeID.imProfileOwnerDescription, FilterFunctions.BuildFilterProperty(FilterType.imProfileOwnerDescription, LocalizableResources.FILTER_DEFAULT_NAME_OWNER_DDESCRIPTION, true, "owner_description", FilteredColumnDataTypes.Lookup, 7, FilterDataType.String) },
        { WSProfileAttributeID.imProfileDatabase, FilterFunctions.BuildFilterProperty(FilterType.imProfileDatabase, LocalizableResources.NATIVE_FILE_PICKER_DATABASE_LABEL, true, "database", FilteredColumnDataTypes.Lookup, 9, FilterDataType.String) },
        { WSProfileAttributeID.imProfileDescription, FilterFunctions.BuildFilterProperty(FilterType.imProfileDescription, LocalizableResources.NATIVE_FILE_PICKER_DESCRIPTION_LABEL, true, "description", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileIsExternal, FilterFunctions.BuildFilterProperty(FilterType.imProfileIsExternal, LocalizableResources.FILTER_DEFAULT_NAME_ISEXTERNAL, true, "is_external", FilteredColumnDataTypes.SingleSelect, 8, FilterDataType.Boolean) },
        { WSProfileAttributeID.imProfileAccessTime, FilterFunctions.BuildFilterProperty(FilterType.imProfileAccessTime, LocalizableResources.FILTER_DEFAULT_NAME_ACTIVITY_DATE, true, "activity_date", FilteredColumnDataTypes.Date, 9, FilterDataType.Date) },
        { WSProfileAttributeID.imProfileEditDate, FilterFunctions.BuildFilterProperty(FilterType.imProfileEditDate, LocalizableResources.FILTER_DEFAULT_NAME_DATE, true, "edit_date", FilteredColumnDataTypes.Date, 200, FilterDataType.Date) },
        { WSProfileAttributeID.imProfileCreateDate, FilterFunctions.BuildFilterProperty(FilterType.imProfileCreateDate, LocalizableResources.FILTER_DEFAULT_NAME_CREATE_DATE, true, "create_date, create_date_from, create_date_to", FilteredColumnDataTypes.Date, 200, FilterDataType.Date) },
        { WSProfileAttributeID.imProfileSubClass, FilterFunctions.BuildFilterProperty(FilterType.imProfileSubClass, LocalizableResources.FILTER_DEFAULT_NAME_SUBCLASS, true, "subclass", FilteredColumnDataTypes.Lookup, 201, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom1, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom1, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM1_LABEL, true, "custom1", FilteredColumnDataTypes.Lookup, 2, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom1Description, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom1Description, LocalizableResources.FILTER_DEFAULT_NAME_CUSTOM1_DESCRIPTION, true, "custom1_description", FilteredColumnDataTypes.Lookup, 3, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom2Description, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom2Description, LocalizableResources.FILTER_DEFAULT_NAME_CUSTOM2_DESCRIPTION, true, "custom2_description", FilteredColumnDataTypes.Lookup, 4, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom2, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom2, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM2_LABEL, true, "custom2", FilteredColumnDataTypes.Lookup, 4, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom3, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom3, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM3_LABEL, true, "custom3", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom4, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom4, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM4_LABEL, true, "custom4", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom5, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom5, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM5_LABEL, true, "custom5", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom6, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom6, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM6_LABEL, true, "custom6", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom7, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom7, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM7_LABEL, true, "custom7", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom8, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom8, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM8_LABEL, true, "custom8", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom9, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom9, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM9_LABEL, true, "custom9", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom10, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom10, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM10_LABEL, true, "custom10", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom11, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom11, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM11_LABEL, true, "custom11", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom12, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom12, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM12_LABEL, true, "custom12", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom13, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom13, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM13_LABEL, true, "custom13", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileEmailFrom, FilterFunctions.BuildFilterProperty(FilterType.imProfileEmailFrom, LocalizableResources.NATIVE_FILE_PICKER_FROM, true, "sender", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom14, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom14, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM14_LABEL, true, "custom14", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileEmailTo, FilterFunctions.BuildFilterProperty(FilterType.imProfileEmailTo, LocalizableResources.NATIVE_FILE_PICKER_TO, true, "recipient", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom15, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom15, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM15_LABEL, true, "custom15", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileEmailCc, FilterFunctions.BuildFilterProperty(FilterType.imProfileEmailCc, LocalizableResources.NATIVE_FILE_PICKER_CC_LOWER_LABEL, true, "cc", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom16, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom16, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM16_LABEL, true, "custom16", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileEmailBcc, FilterFunctions.BuildFilterProperty(FilterType.imProfileEmailBcc, LocalizableResources.NATIVE_FILE_PICKER_BCC_LOWER_LABEL, true, "bcc", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom21, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom21, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM21_LABEL, true, "custom21, custom21_from, custom21_relative, custom21_to", FilteredColumnDataTypes.Date, 200, FilterDataType.Date) },
        { WSProfileAttributeID.imProfileCustom22, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom22, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM22_LABEL, true, "custom22,custom22_from, custom22_relative, custom22_to", FilteredColumnDataTypes.Date, 200, FilterDataType.Date) },
        { WSProfileAttributeID.imProfileCustom23, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom23, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM23_LABEL, true, "custom23, custom23_from, custom23_relative, custom23_to", FilteredColumnDataTypes.Date, 200, FilterDataType.Date) },
        { WSProfileAttributeID.imProfileCustom24, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom24, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM24_LABEL, true, "custom24, custom24_from, custom24_relative, custom24_to", FilteredColumnDataTypes.Date, 200, FilterDataType.Date) },
        { WSProfileAttributeID.imProfileCustom25, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom25, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM25_LABEL, true, "custom25", FilteredColumnDataTypes.SingleSelect, 200, FilterDataType.Boolean) },
        { WSProfileAttributeID.imProfileCustom26, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom26, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM26_LABEL, true, "custom26", FilteredColumnDataTypes.SingleSelect, 200, FilterDataType.Boolean) },
        { WSProfileAttributeID.imProfileCustom27, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom27, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM27_LABEL, true, "custom27", FilteredColumnDataTypes.SingleSelect, 200, FilterDataType.Boolean) },
        { WSProfileAttributeID.imProfileCustom28, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom28, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM28_LABEL, true, "custom28", FilteredColumnDataTypes.SingleSelect, 200, FilterDataType.Boolean) },
        { WSProfileAttributeID.imProfileCustom29, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom29, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM29_LABEL, true, "custom29", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileCustom30, FilterFunctions.BuildFilterProperty(FilterType.imProfileCustom30, LocalizableResources.NATIVE_FILE_PICKER_CUSTOM30_LABEL, true, "custom30", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileAuthor, FilterFunctions.BuildFilterProperty(FilterType.imProfileAuthor, LocalizableResources.NATIVE_FILE_PICKER_AUTHOR_LABEL, true, "author", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileClass, FilterFunctions.BuildFilterProperty(FilterType.imProfileClass, LocalizableResources.NATIVE_FILE_PICKER_CLASS_LABEL, true, "class", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileName, FilterFunctions.BuildFilterProperty(FilterType.imProfileName, LocalizableResources.NATIVE_FILE_PICKER_NAMELABEL, true, "name", FilteredColumnDataTypes.Lookup, 1, FilterDataType.String) },
        { WSProfileAttributeID.imProfileWorkspaceName, FilterFunctions.BuildFilterProperty(FilterType.imProfileWorkspaceName, LocalizableResources.NATIVE_FILE_PICKER_WORKSPACE_NAME, true, "workspace_name", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileEmail, FilterFunctions.BuildFilterProperty(FilterType.imProfileEmail, LocalizableResources.NATIVE_FILE_PICKER_EMAIL_LABEL, true, "email", FilteredColumnDataTypes.SingleSelect, 200, FilterDataType.Boolean) },
        { WSProfileAttributeID.imProfileCheckedOut, FilterFunctions.BuildFilterProperty(FilterType.imProfileCheckedOut, LocalizableResources.FILTER_DEFAULT_NAME_CHECKED_OUT, true, "checked_out", FilteredColumnDataTypes.SingleSelect, 200, FilterDataType.Boolean) },
        { WSProfileAttributeID.imProfileDeclared, FilterFunctions.BuildFilterProperty(FilterType.imProfileDeclared, LocalizableResources.FILTER_DEFAULT_NAME_DECLARED, true, "is_declared", FilteredColumnDataTypes.SingleSelect, 200, FilterDataType.Boolean) },
        { WSProfileAttributeID.imProfileComment, FilterFunctions.BuildFilterProperty(FilterType.imProfileComment, LocalizableResources.FILTER_DEFAULT_NAME_COMMENTS, true, "comments", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileOperator, FilterFunctions.BuildFilterProperty(FilterType.imProfileOperator, LocalizableResources.NATIVE_FILE_PICKER_OPERATOR_LABEL, true, "operator", FilteredColumnDataTypes.Lookup, 200, FilterDataType.String) },
        { WSProfileAttributeID.imProfileHasAttachment, FilterFunctions.BuildFilterProperty(FilterType.imProfileHasAttachment, LocalizableResources.NATIVE_FILE_PICKER_HAS_ATTACHMENT_LABEL, true, "has_attachment", FilteredColumnDataTypes.SingleSelect, 200, FilterDataType.Boolean) },
        { WSProfileAttributeID.imProfileEmailSendTime, FilterFunctions.BuildFilterProperty(FilterType.imProfileEmailSentDate, LocalizableResources.FILTER_DEFAULT_NAME_SENT_DATE, true, "sent_date", FilteredColumnDataTypes.Date, 9, FilterDataType.Date) },
        { WSProfileAttributeID.imProfileEmailReceivedDate, FilterFunctions.BuildFilterProperty(FilterType.imProfileEmailReceivedDate, LocalizableResources.FILTER_DEFAULT_NAME_RECEIVED_DATE, true, "received_date", FilteredColumnDataTypes.Date, 9, FilterDataType.Date) },
        { WSProfileAttributeID.imProfileType, FilterFunctions.BuildFilterProperty(FilterType.FileType, LocalizableResources.FILTER_DEFAULT_NAME_TYPE, false, "type", FilteredColumnDataTypes.SingleSelect, 12, FilterDataType.String) },
        { WSProfileAttributeID.imProfileLastUser, FilterFunctions.BuildFilterProperty(FilterType.imProfileLastUser, "Last User", true, "last_user", FilteredColumnDataTypes.Lookup, 120, FilterDataType.String) },
        { WSProfileAttributeID.imProfileAttributeID_EmailSenderName, FilterFunctions.BuildFilterProperty(FilterType.imProfileSender, "Sender", true, "sender", FilteredColumnDataTypes.Lookup, 120, FilterDataType.String) },
        { WSProfileAttributeID.imProfileAttributeID_EmailRecipient,  FilterFunctions.BuildFilterProperty(FilterType.imProfileRecipient, "Recipient", true, "recipient", FilteredColumnDataTypes.Lookup, 120, FilterDataType.String) }
    };
      }
    }

    public HashSet<string> GetDatabaseList()
    {
      // Passes the shared server to FilePickerDataServiceBase and returns its result unchanged.
      // GetFacets uses this set as the library list for its server call.
      return FilePickerDataServiceBase.ServerDabaseList(Server);
    }

    /// <summary>
    /// Method to return list of Classes.
    /// </summary>
    /// <returns>The <see cref="List{Filter}"/>.</returns>
    public List<Filter> GetClassLists()
    {
      // Stays empty when the server call throws, because the catch below discards the exception.
      // Callers get an empty list, not an error.
      List<Filter> classList = new List<Filter>();
      try
      {
        // An empty WRestQuery carries no limit or search text, so the server may return every
        // class. Only the first five are kept below.
        IWDocumentClass[] wsClass = Server.RestAgency.DocumentAgent.GetDocumentClasses(new WRestQuery());
        if (wsClass.Length != 0)
        {
          // Take(5).Count() caps the loop at five: with 12 classes it runs for indices 0 to 4, and
          // with 3 classes it runs for all three. Each filter shows an alias-and-description
          // label, uses the class Id as its value and allows only a single selection.
          for (int i = 0; i < wsClass.Take(5).Count(); i++)
          {
            classList.Add(new Filter(FilePickerDataServiceBase.FormatAliasDescription(wsClass[i].Id, wsClass[i].Description), FilterType.ChildOnly, wsClass[i].Id) { IsSingleSelect = true });
          }
        }
      }
      catch
      {
        //// Ignore
      }

      return classList;
    }

    /// <summary>
    /// Method to return List of SubClass.
    /// </summary>
    /// <param name="className">Parent Class Name.</param>
    /// <returns>The <see cref="List{Filter}"/>.</returns>
    public List<Filter> GetSubClassLists(string className)
    {
      // Returns empty when className is null or empty, when the server has no subclasses or when
      // the call throws.
      List<Filter> subClassLst = new List<Filter>();
      try
      {
        if (!string.IsNullOrEmpty(className))
        {
          // The parent name can arrive as a display label; CleanUpFormatedText keeps only the part
          // before the first '|', so "LIT|Litigation" is sent as "LIT".
          IWDocumentSubClass[] wsSubClasses = Server.RestAgency.DocumentAgent.GetDocumentSubClasses(CleanUpFormatedText(className), new WRestQuery());
          if (wsSubClasses.Length != 0)
          {
            // As in GetClassLists, at most the first five subclasses become filters.
            for (int i = 0; i < wsSubClasses.Take(5).Count(); i++)
            {
              subClassLst.Add(new Filter(FilePickerDataServiceBase.FormatAliasDescription(wsSubClasses[i].Id, wsSubClasses[i].Description), FilterType.ChildOnly, wsSubClasses[i].Id) { IsSingleSelect = true });
            }
          }
        }
      }
      catch
      {
        //// Ignore
      }

      return subClassLst;
    }

    /// <summary>
    /// Method to Search Class.
    /// </summary>
    /// <param name="text">Class Name.</param>
    /// <returns>The <see cref="Task{TResult}"/>The .<see cref="List{Filter}"/>.</returns>
    public async Task<List<Filter>> SearchClass(string text)
    {
      // Any failure inside the try, including an exception thrown inside Task.Run and rethrown by
      // await, leaves this list empty, and the empty list is returned.
      List<Filter> classList = new List<Filter>();
      try
      {
        List<IWDocumentClass> classFromServer = new List<IWDocumentClass>();
        // The blocking server call runs on a thread-pool thread so the caller's thread is free
        // while waiting. The query asks for at most 25 classes and adds the search text only when
        // it is non-empty.
        await Task.Run(() => { classFromServer.AddRange(Server.RestAgency.DocumentAgent.GetDocumentClasses(AddSearchTextQuery(text))); });

        // No five-item cap here: every class the server returns becomes a single-select filter.
        for (int i = 0; i < classFromServer.Count; i++)
        {
          classList.Add(new Filter(FilePickerDataServiceBase.FormatAliasDescription(classFromServer[i].Id, classFromServer[i].Description), FilterType.ChildOnly, classFromServer[i].Id) { IsSingleSelect = true });
        }
      }
      catch
      {
        //// Ignore
      }

      return classList;
    }

    /// <summary>
    /// Method to search SubClass.
    /// </summary>
    /// <param name="text">Parent Class Name</param>
    /// <param name="searchText">SubClassName to be searched.</param>
    /// <returns>The <see cref="Task{TResult}"/>The .<see cref="List{Filter}"/>.</returns>
    public async Task<List<Filter>> SearchSubClass(string text, string searchText)
    {
      List<Filter> classList = new List<Filter>();
      try
      {
        List<IWDocumentSubClass> classFromServer = new List<IWDocumentSubClass>();
        // The parent class name is cut at '|' before the call, and the search text becomes the
        // query term with a limit of 25.
        await Task.Run(() => { classFromServer.AddRange(Server.RestAgency.DocumentAgent.GetDocumentSubClasses(CleanUpFormatedText(text), AddSearchTextQuery(searchText))); });
        // The array copy has the same length and order as classFromServer, so indexing
        // classFromServer inside the loop reads the same items.
        var wsSubClass = classFromServer.ToArray();
        if (wsSubClass.Length != 0)
        {
          for (int i = 0; i < wsSubClass.Length; i++)
          {
            classList.Add(new Filter(FilePickerDataServiceBase.FormatAliasDescription(classFromServer[i].Id, classFromServer[i].Description), FilterType.ChildOnly, classFromServer[i].Id) { IsSingleSelect = true });
          }
        }
      }
      catch
      {
        //// Ignore
      }

      return classList;
    }

    #region Common
    private static string CleanUpFormatedText(string text)
    {
      // Keeps the text before the first '|' and drops the rest: "A|B|C" becomes "A". Text without
      // '|' is returned as is.
      if (text.Contains("|"))
      {
        return text.Split('|')[0];
      }

      return text;
    }
    #endregion

    /// <summary>
    /// Method to return login user.
    /// </summary>
    /// <returns>The <see cref="IQueryable{String}"/></returns>
    public IQueryable<string> GetUserMe()
    {
      // Reads the logged-in user from the server each time it is called.
      IWUser user = Server.RestAgency.UserAgent.GetLoginUser();
      // A null user still yields a one-item sequence whose only element is null, not an empty
      // sequence.
      return new List<string> { user?.id }.AsQueryable();
    }

    /// <summary>
    /// Method to return List of Authors.
    /// </summary>
    /// <returns>The <see cref="Task{TResult}"/>The .<see cref="List{Filter}"/>.</returns>
    public async Task<List<Filter>> SearchAuthors(string text)
    {
      // Each user becomes a filter whose label combines id and full name and whose value is the
      // id. These filters are not marked single-select, unlike the class filters.
      List<Filter> wUsers = new List<Filter>();
      try
      {
        WRestQuery query = AddSearchTextQuery(text);
        List<IWUser> wsUser = new List<IWUser>();
        // Searches users off the calling thread with the shared query builder: a limit of 25, plus
        // the text when it is non-empty. Errors are swallowed, and whatever was collected is
        // returned.
        await Task.Run(() => { wsUser.AddRange(Server.RestAgency.UserAgent.LookupUsers(query)); });
        var wsUsers = wsUser.ToArray();
        for (int i = 0; i < wsUsers.Length; i++)
        {
          wUsers.Add(new Filter(FilePickerDataServiceBase.FormatUserIdFullName(wsUsers[i].id, wsUsers[i].full_name), FilterType.ChildOnly, wsUsers[i].id));
        }
      }
      catch
      {
        //// Ignore
      }

      return wUsers;
    }

    private static WRestQuery AddSearchTextQuery(string text)
    {
      // Every search built here asks for at most 25 results. GetCustomFromServer builds its own
      // query with the same limit plus extra options.
      WRestQuery query = new WRestQuery
      {
        { "limit", 25 }
      };
      // Empty or null text omits the query term, so the server gets a plain limited listing
      // instead of a search for an empty string.
      if (!string.IsNullOrEmpty(text))
      {
        query.Add("query", text);
      }

      return query;
    }

    /// <summary>
    /// Method to return List of Users.
    /// </summary>
    /// <returns>The <see cref="IQueryable{String}"/></returns>
    public IQueryable<string> GetUsers()
    {
      List<string> users = new List<string>();
      // The null-conditional chain makes a missing server or agent return an empty sequence
      // instead of throwing. A server error from LookupUsers itself is not caught here.
      IWUser[] wsUser = Server?.RestAgency?.UserAgent?.LookupUsers(new WRestQuery().Add("limit", 25));
      if (wsUser != null)
      {
        for (int i = 0; i < wsUser.Length; i++)
        {
          // Users with no full name are left out, so the result can hold fewer than 25 entries
          // even when the server returned 25.
          if (!string.IsNullOrEmpty(wsUser[i].full_name))
          {
            users.Add(FilePickerDataServiceBase.FormatUserIdFullName(wsUser[i].id, wsUser[i].full_name));
          }
        }
      }

      return users.AsQueryable();
    }

    public List<IFilterProperty> GetAvailableFilters(ObservableCollection<Column> columns, IFilePickerContainer pickerContainer)
    {
      List<IFilterProperty> filters;
      // With no configured columns, only the container's default filters are offered, minus those
      // the container excludes.
      if (columns.Count == 0)
      {
        filters = this.GetOfflineFilter(pickerContainer);
      }
      else
      {
        // Otherwise the defaults are extended with a filter for each displayed column that has a
        // known mapping.
        filters = this.ConfiguredFilters(columns, pickerContainer);
      }

      return filters;

    }

    private List<IFilterProperty> ConfiguredFilters(ObservableCollection<Column> columns, IFilePickerContainer pickerContainer)
    {
      // Starts from a new list of the container's non-excluded defaults, so adding column filters
      // does not change pickerContainer.DefaultFilters.
      var defaultFilters = this.GetDefaultFilters(pickerContainer);
      // Read once into a local, because every read of ColumnFilters builds a whole new dictionary.
      var cols = ColumnFilters;
      foreach (var col in columns)
      {
        // Columns whose id has no entry in the mapping are skipped silently.
        if (cols.ContainsKey(col.ColumnId))
        {
          IFilterProperty filter = cols[col.ColumnId];
          if (!ExcludedFilter(pickerContainer, filter))
          {
            // Removes duplicates by FilterType, not by column id. A column whose filter type is
            // already among the defaults, or was added by an earlier column, is not added again,
            // and the earlier entry keeps its name.
            if (!defaultFilters.Exists((f) => f.FilterType == filter.FilterType))
            {
              // Prefers the server's caption for the column and falls back to the built-in label.
              // The attribute id is stored on the filter so it can be traced back to its column.
              filter.ColumnName = GetColumName(col.ColumnId, filter.ColumnName);
              filter.ProfileAttributeID = col.ColumnId;
              defaultFilters.Add(filter);
            }
          }
        }
      }

      return defaultFilters;
    }

    private static bool ExcludedFilter(IFilePickerContainer pickerContainer, IFilterProperty filterType)
    {
      // Matches by filter type only. Two filters that share a type are always excluded or kept
      // together.
      return pickerContainer.ExcludedFilters.Contains(filterType.FilterType);
    }

    private List<IFilterProperty> GetDefaultFilters(IFilePickerContainer pickerContainer)
    {
      // The defaults and the offline list are the same: the container's default filters after
      // exclusions are applied.
      return this.GetOfflineFilter(pickerContainer);
    }

    private List<IFilterProperty> GetOfflineFilter(IFilePickerContainer pickerContainer)
    {
      return CleanUpFilters(pickerContainer.DefaultFilters, pickerContainer);
    }

    public bool IsContainerNonRemovableFilter(FilterType filterType, IFilePickerContainer currentContext)
    {
      // True when any of the container's non-removable filters has the given type. An empty list
      // gives false.
      return currentContext.NonRemovableFilters.Exists(c => c.FilterType == filterType);
    }

    private static List<IFilterProperty> CleanUpFilters(List<IFilterProperty> containerFilters, IFilePickerContainer pickerContainer)
    {
      var resultFilter = new List<IFilterProperty>();
      // An empty input returns a new empty list. A non-empty input keeps its order and drops only
      // the excluded types.
      if (containerFilters.Count > 0)
      {
        foreach (var fItem in containerFilters)
        {
          if (!ExcludedFilter(pickerContainer, fItem))
          {
            resultFilter.Add(fItem);
          }
        }
      }

      return resultFilter;
    }

    public List<Filter> GetFacets(Facets facets, int count)
    {
      try
      {
        WorkSpaceFacets[] wsFacets = null;
        // The facet request always covers every database from GetDatabaseList and the custom1,
        // custom2 and subclass fields. It is made before the switch, so it runs even for a facet
        // kind that yields nothing.
        var fct = Server.RestAgency.WorkspaceAgent.GetWorkSpaceFacets(this.GetDatabaseList().ToArray(), new string[] { "custom1", "custom2", "subclass" });
        switch (facets)
        {
          case Facets.Matters:
            wsFacets = fct?.Matters;
            break;
          case Facets.Clients:
            wsFacets = fct?.Clients;
            break;
          // Facet kinds other than Matters and Clients leave wsFacets null, and the helper turns
          // that into an empty list.
          default:
            break;
        }

        return GetFacets(wsFacets, count);
      }
      catch (Exception exe)
      {
        // Errors are logged by message only and end in an empty list, so a failed server call
        // looks the same to callers as having no facets.
        Log.Error(exe.Message);
      }

      return new List<Filter>();
    }

    private List<Filter> GetFacets(WorkSpaceFacets[] facets, int count)
    {
      List<Filter> facetsFilters = new List<Filter>();
      if (facets != null && facets.Length != 0)
      {
        for (int i = 0; i < facets.Length; i++)
        {
          // Keeps the first count facets in server order. A count of zero or less gives an empty
          // list, and the loop still walks the whole array.
          if (i < count)
          {
            WorkSpaceFacets facet = facets[i];
            // The label reads "Description(Id)" and the value is "Id,Description". For example, Id
            // 1001 with description Acme gives the label "Acme(1001)" and the value "1001,Acme".
            facetsFilters.Add(new Filter(facet.Description + "(" + facet.Id + ")", FilterType.ChildOnly, string.Join(",", new[] { facet.Id, facet.Description })));
          }
        }
      }

      return facetsFilters;
    }

    /// <summary>
    /// Check for special names applied for out of the box attributes.
    /// eg. We would prefer to have Grp. instead of Group and it applies to columns and filters.
    /// </summary>
    public string CheckForSpecialName(string filterName, IFilePickerContainer currentContext, FilterType filterType)
    {
      var name = filterName;
      // An entry mapped to a null or empty name counts as having no special name, so the given
      // name is returned unchanged.
      if (currentContext.FilterSpecialNames.ContainsKey(filterType))
      {
        var specialName = currentContext.FilterSpecialNames[filterType];
        if (string.IsNullOrEmpty(specialName))
        {
          return name;
        }

        return specialName;
      }

      return name;
    }

    public async Task<List<Filter>> GetCustomFromServer(string weldaVoComboBoxText, string custom, string[] selectedLibraries)
    {
      // Unlike AddSearchTextQuery, this query also turns off the total count, asks for enabled
      // entries only and matches anywhere in the value ("contains"). It is built once and reused
      // for every library.
      WRestQuery query = new WRestQuery
            {
                { "limit", 25 },
                { "total", "false" },
                { "enabled", true },
                { "query_match_type", "contains" }
            };
      if (!string.IsNullOrEmpty(weldaVoComboBoxText))
      {
        query.Add("query", weldaVoComboBoxText);
      }

      List<Filter> filters = new List<Filter>();
      List<IWCustomAttribute> customsArr = new List<IWCustomAttribute>();
      // The lambda replaces customsArr with the helper's list instead of adding to it. An
      // exception from the server is not caught in this method, so it reaches the caller through
      // the await.
      await Task.Run(() => customsArr = GetCustomsFromServer(selectedLibraries, query, custom));
      foreach (var cus in customsArr)
      {
        // Each custom value becomes a filter labelled with name and description, whose value is
        // the name.
        filters.Add(new Filter(FilePickerDataServiceBase.FormatAliasDescription(cus.Name, cus.Description), FilterType.ChildOnly, cus.Name));
      }

      return filters;
    }

    private static List<IWCustomAttribute> GetCustomsFromServer(string[] selectedLibraries, WRestQuery query, string custom)
    {
      List<IWCustomAttribute> customsArr = new List<IWCustomAttribute>();
      // Searches each selected library in turn and appends the results in library order. An empty
      // array gives an empty list without any server call.
      for (int i = 0; i < selectedLibraries.Length; i++)
      {
        // The same query object goes to every library, so each library can contribute up to 25
        // values.
        IWCustomAttribute[] customs = Server.RestAgency.MiscAgent.SearchCustoms(selectedLibraries[i], custom, query);
        for (int j = 0; j < customs.Length; j++)
        {
          customsArr.Add(customs[j]);
        }
      }

      return customsArr;
    }
    /// <summary>
    /// Only an explicit Dispose of the last live instance clears the shared server. The call with
    /// false does nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      // Leaving early when already disposed keeps a second Dispose from counting this instance
      // twice.
      if (!disposing || disposed)
        return;

      disposed = true;
      // Only the call that brings the count to zero clears the shared server. Instances created
      // after that set it again in their constructor.
      if (Interlocked.Decrement(ref liveInstances) == 0)
        Server = null;
    }

    public void Dispose()
    {
      Dispose(true);
      // Tells the runtime this object needs no finalizer call, since Dispose(false) would do
      // nothing anyway.
      GC.SuppressFinalize(this);
    }

    public async Task<List<Filter>> UpdateTopFiveFilterNames(IEnumerable<string> enumerable, FilterType filterType, Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> selectedFilters, string[] selectedLibraries)
    {
      var filters = new List<Filter>();
      // Picks the source of the top-five names by filter type: custom attributes for Custom1 to
      // Custom12, Custom29 and Custom30; user searches for the person-type filters; and class or
      // subclass searches for those two types. Any other type gives an empty list.
      switch (filterType)
      {
        case FilterType.imProfileCustom1:
        case FilterType.imProfileCustom2:
        case FilterType.imProfileCustom3:
        case FilterType.imProfileCustom4:
        case FilterType.imProfileCustom5:
        case FilterType.imProfileCustom6:
        case FilterType.imProfileCustom7:
        case FilterType.imProfileCustom8:
        case FilterType.imProfileCustom9:
        case FilterType.imProfileCustom10:
        case FilterType.imProfileCustom11:
        case FilterType.imProfileCustom12:
        case FilterType.imProfileCustom29:
        case FilterType.imProfileCustom30:
          filters = await GetCustomsTop5NamesFromServer(enumerable, selectedLibraries, filterType);
          break;
        case FilterType.Sender:
        case FilterType.Author:
        case FilterType.Owner:
        case FilterType.User:
        case FilterType.LastUser:
        case FilterType.imProfileOwner:
        case FilterType.imProfileAuthor:
        case FilterType.imProfileOperator:
        case FilterType.imProfileLastUser:
          filters = await GetUserTop5NamesFromServer(enumerable);
          break;
        case FilterType.imProfileClass:
          filters = await GetClassSourceTop5NamesFromServer(enumerable);
          break;
        case FilterType.imProfileSubClass:
          // Subclasses are searched only when a class is already selected, and only under the
          // first selected class's FilterName. With no class selection, the empty list set at the
          // start is returned.
          if (selectedFilters.ContainsKey(FilterType.imProfileClass))
          {
            var className = selectedFilters[FilterType.imProfileClass][0].FilterName;
            filters = await GetSubclassClassSourceTop5NamesFromServer(className, enumerable);
          }
          break;
        default:
          filters = new List<Filter>();
          break;
      }

      return filters;
    }

    private async Task<List<Filter>> GetSubclassClassSourceTop5NamesFromServer(string className, IEnumerable<string> list)
    {
      List<Filter> result = new List<Filter>();
      // An empty input sequence returns at once, without touching the server.
      if (!list.Any())
      {
        return result;
      }

      // Runs one subclass search per non-empty query string, one after another, and adds all
      // results together. Duplicates across queries are not removed before trimming.
      foreach (var query in list)
      {
        if (!string.IsNullOrEmpty(query))
        {
          result.AddRange(await this.SearchSubClass(className, query));
        }
      }

      return TopFiveFromResultSets(result);
    }

    private static List<Filter> TopFiveFromResultSets(List<Filter> result)
    {
      // Up to five results come back as they are, in the order collected. For example, three
      // merged results are returned in search order, unsorted.
      if (result.Count <= 5)
      {
        return result;
      }

      // With more than five, the results are sorted by FilterName and the first five are kept.
      // With seven results named G, B, F, A, E, C and D, the result is A, B, C, D and E.
      return result.OrderBy(r => r.FilterName).Take(5).ToList();
    }

    private async Task<List<Filter>> GetClassSourceTop5NamesFromServer(IEnumerable<string> list)
    {
      List<Filter> classList = new List<Filter>();
      if (!list.Any())
      {
        return classList;
      }

      foreach (var query in list)
      {
        if (!string.IsNullOrEmpty(query))
        {
          // Each query is a full class search capped at 25 by the server query, so many queries
          // can gather many items before the trim to five.
          classList.AddRange(await this.SearchClass(query));
        }
      }

      return TopFiveFromResultSets(classList);

    }

    private async Task<List<Filter>> GetUserTop5NamesFromServer(IEnumerable<string> list)
    {
      List<Filter> userList = new List<Filter>();
      if (!list.Any())
      {
        return userList;
      }

      foreach (var query in list)
      {
        if (!string.IsNullOrEmpty(query))
        {
          // Uses the author search for every user-type filter, so owners, operators and last users
          // all come from the same user lookup.
          userList.AddRange(await this.SearchAuthors(query));
        }
      }

      return TopFiveFromResultSets(userList);
    }

    private async Task<List<Filter>> GetCustomsTop5NamesFromServer(IEnumerable<string> list, string[] selectedLibraries, FilterType filterType)
    {
      List<Filter> customList = new List<Filter>();
      if (!list.Any())
      {
        return customList;
      }

      foreach (var query in list)
      {
        if (!string.IsNullOrEmpty(query))
        {
          // Turns the filter type into the custom field name the server expects. Each query
          // searches every selected library, and those results are then merged with the other
          // queries' results.
          var res = await GetCustomFromServer(query, Common.FilterFunctions.GetCustomName(filterType), selectedLibraries);
          customList.AddRange(res);
        }
      }

      return TopFiveFromResultSets(customList);
    }

    public bool ExcludedFilters(FilterType key, List<string> fs)
    {
      // True only when the type has an excluded-options entry and at least one string in fs
      // matches it exactly. For imProfileHasAttachment, an fs that contains
      // LocalizableResources.AllLabel gives true. An fs without it, an empty fs or any other
      // filter type gives false.
      return ExcludedFilterOptions.TryGetValue(key, out var options) &&
        options.Intersect(fs).Any();
    }
  }
}
