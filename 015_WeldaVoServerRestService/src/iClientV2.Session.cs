using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace WeldaVo.Server.Rest.Service
{
    public partial class iClientV2 : IiClientV2
    {
        /// <summary>Server fields of a document profile that a filing request copies when they are set.</summary>
        private static readonly string[] CopyableFields =
            Enumerable.Range(1, 30).Select(i => "custom" + i).Concat(new[] { "comment", "subclass" }).ToArray();

        /// <summary>
        /// The server's api answer of the last login (weldavo/api): its libraries, the user's
        /// customer id and sign-in state.
        /// </summary>
        public string RestApiJsonData { get; private set; }

        /// <summary>
        /// The profile attributes a filing request copies from the document profile, each with
        /// the server field it is sent as (custom1 … custom30, comment, subclass).
        /// </summary>
        protected static IEnumerable<KeyValuePair<WSProfileAttributeID, string>> CopyableAttributes { get; } =
            Enum.GetValues(typeof(WSProfileAttributeID)).Cast<WSProfileAttributeID>()
                .GroupBy(WProfile.FieldOf)
                .Where(field => CopyableFields.Contains(field.Key))
                .Select(field => new KeyValuePair<WSProfileAttributeID, string>(field.First(), field.Key))
                .ToList();

        /// <summary>A new operation id; the server logs it with every request of the session (OP-ID header).</summary>
        private static string CreateOpId()
        {
            return Guid.NewGuid().ToString("D");
        }
    }
}
