/*
 * Describes a document's check-out as values that are mostly read-only; only the check-out date,
 * location and path can be set.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>Check-out details of a document.</summary>
    public interface IWCheckoutInfo
    {
        string checkout_comment { get; }
        string[] co_authors { get; }
        DateTime checkout_date { get; set; }
        DateTime checkout_due_date { get; }
        string checkout_location { get; set; }
        string checkout_path { get; set; }
        string in_use_by { get; }
        string in_use_by_description { get; }
    }
}
