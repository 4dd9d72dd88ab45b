// Stand-in for the MAPI wrapper library's small enumerations: store types, property sets, property data types.
namespace Interop.MIVONOR
{
    /// <summary>Kinds of message store; types 3 and 4 are Exchange mailboxes.</summary>
    public enum MXStoreTypes
    {
        MX_PRIMARY_STORE = 3,
        MX_SHARED_STORE = 4,
        MX_SHARED_STORE_ARCHIVE = 5
    }

    /// <summary>Property sets of named properties.</summary>
    public enum PropertySetId
    {
        MAPI = 0,
        AppFiling = 1,
        PropertySetId_PublicStrings = 3
    }

    /// <summary>Data types of named properties.</summary>
    public enum MAPIExDataType
    {
        PT_TSTRING = 12
    }
}
