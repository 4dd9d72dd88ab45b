/*
 * Holds one document's check-out details as plain settable properties named after the server's
 * JSON fields, so a deserializer can fill them; no member checks or derives anything.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Check-out details of a document, as documents/{id}/checkout answers them.</summary>
    public class WCheckoutInfo : IWCheckoutInfo
    {
        public string id { get; set; }
        public string checkout_comment { get; set; }
        public string[] co_authors { get; set; }
        public DateTime checkout_date { get; set; }
        public DateTime checkout_due_date { get; set; }
        public string checkout_location { get; set; }
        public string checkout_path { get; set; }
        public string in_use_by { get; set; }
        public string in_use_by_description { get; set; }
    }
}
