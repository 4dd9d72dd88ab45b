/*
 * Enumerations used by the filter menu. They cover which filter an entry represents, facet kinds,
 * column data shapes, value types, container kinds, search scope and which part of the UI raised a
 * filter click. No member sets an explicit value, so each member's value is its position counted
 * from zero, and the default of each enum is its first member.
 */
namespace weldaVo.iwFilePicker.FilterMenu
{
    /// <summary>
    /// Reset is 0, so it is the default of an unset FilterType, while None is 27; a test for an
    /// unset value has to compare with Reset, not None. Values follow declaration order only:
    /// imProfileCustom1 is 51, imProfileCustom12 is 70, imProfileCustom21 is 71 and
    /// imProfileCustom13 is 99. The number of a member therefore says nothing about the custom
    /// field it names. Inserting a member anywhere but the end shifts every later value.
    /// </summary>
    public enum FilterType
    {
        Reset,
        Libraries,
        Scope,
        Activities,
        Date,
        Separator,
        List,
        Emails,
        Attachment,
        Sender,
        FileType,
        Author,
        Operation,
        ChildOnly,
        TextOnly,
        DateRange,
        SelectAll,
        Clear,
        TopFive,
        IsSingleSelect,
        HomeCommand,
        IsSourceSearchParent,
        DateSource,
        IsDateSource,
        SubClassSource,
        Source,
        Label,
        None,
        ScopeDbSource,
        AllLibraries,
        MessageOnly,
        Name,
        IsExternal,
        WorkSpaceId,
        Owner,
        User,
        IsArchived,
        IsCheckedOut,
        IsDeclared,
        IsInUse,
        IsRelated,
        LastUser,
        WorkSpace,
        ContainerIds,
        RecievedDate,
        SentDate,
        Matter,
        IsMatterSource,
        MatterSource,
        FavoriteTypes,
        Generic,
        imProfileCustom1,
        imProfileCustom2,
        imProfileOwner,
        imProfileIsExternal,
        imProfileDatabase,
        imProfileAccessTime,
        imProfileDefaultSecurity,
        imProfileEditDate,
        imProfileCreateDate,
        imProfileSubClass,
        imProfileCustom3,
        imProfileCustom4,
        imProfileCustom5,
        imProfileCustom6,
        imProfileCustom7,
        imProfileCustom8,
        imProfileCustom9,
        imProfileCustom10,
        imProfileCustom11,
        imProfileCustom12,
        imProfileCustom21,
        imProfileCustom22,
        imProfileCustom23,
        imProfileCustom24,
        imProfileCustom25,
        imProfileCustom26,
        imProfileCustom27,
        imProfileCustom28,
        imProfileCustom29,
        imProfileCustom30,
        imProfileAuthor,
        imProfileClass,
        imProfileDescription,
        imProfileName,
        imProfileWorkspaceID,
        imProfileWorkspaceName,
        imProfileEmail,
        imProfileCheckedOut,
        imProfileVersion,
        imProfileDocNum,
        imProfileDeclared,
        imProfileComment,
        imProfileOperator,
        imProfileHasAttachment,
        imProfileEmailReceivedDate,
        imProfileCustom1Description,
        imProfileCustom2Description,
        imProfileOwnerDescription,
        imProfileCustom13,
        imProfileCustom14,
        imProfileCustom15,
        imProfileCustom16,
        imProfileCustom17,
        imProfileCustom18,
        imProfileCustom19,
        imProfileCustom20,
        imProfileEmailString,
        ExtendedAccessTime,
        ExtendedDateSource,
        MyMattersTypes,
        imProfileEmailSentDate,
        imProfileLastUser,
        imProfileSender,
        imProfileRecipient,
        imProfileEmailFrom,
        imProfileEmailTo,
        imProfileEmailCc,
        imProfileEmailBcc,
        TextSource
    }

    /// <summary>
    /// None is 0 and the default.
    /// </summary>
    public enum Facets
    {
        None,
        Matters,
        Clients,
    }

    /// <summary>
    /// Multiselect is 0, so an unset FilteredColumnDataTypes reads as Multiselect.
    /// </summary>
    public enum FilteredColumnDataTypes
    {
        Multiselect,
        SingleSelect,
        Lookup,
        Date,
        ExtendedDate
    }

    /// <summary>
    /// Boolean is 0 and the default, while Undefined is 4, so an unset field reads as Boolean
    /// rather than Undefined.
    /// </summary>
    public enum FilterDataType
    {
        Boolean,
        String,
        Int,
        Date,
        Undefined
    }

    /// <summary>
    /// None is 0 and the default.
    /// </summary>
    public enum FilterContainerType
    {
        None,
        RecentMatters,
        Workspace,
        Folder,
        Client
    }

    /// <summary>
    /// InRecentMatters is 0, so the default scope is InRecentMatters, not Everywhere.
    /// </summary>
    public enum ScopeSearch
    {
        InRecentMatters,
        Everywhere,
        InSelectedLibraries
    }

    /// <summary>
    /// FilterMenu is 0 and the default.
    /// </summary>
    public enum FilterClickSource
    {
        FilterMenu,
        FilterPills
    }
}
