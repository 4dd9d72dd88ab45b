/*
 * A workspace extends IWFolder with document-style profile fields. Every field has both a getter
 * and a setter.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A workspace (matter): a top folder with a document-like profile.</summary>
    public interface IWWorkspace : IWFolder
    {
        string Author { get; set; }
        string Class { get; set; }
        DateTime CreateDate { get; set; }
        string Custom1 { get; set; }
        string Custom2 { get; set; }
        string Custom3 { get; set; }
        string DocType { get; set; }
        /// <summary>
        /// DocNum, Size, VersionNumber and RetainDays are long, and the dates are non-nullable
        /// DateTime, so an unset value cannot be null.
        /// </summary>
        long DocNum { get; set; }
        DateTime FileCreateDate { get; set; }
        DateTime FileEditDate { get; set; }
        bool HasAttachment { get; set; }
        bool InUse { get; set; }
        bool IsCheckedOut { get; set; }
        bool IsExternal { get; set; }
        bool IsHiPaa { get; set; }
        string IWL { get; set; }
        string LastUser { get; set; }
        string Location { get; set; }
        string Operator { get; set; }
        long Size { get; set; }
        long VersionNumber { get; set; }
        long RetainDays { get; set; }
    }
}
