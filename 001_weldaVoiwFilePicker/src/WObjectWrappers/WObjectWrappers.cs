/*
 * Wraps a client or a document shortcut from the IWInterfaces layer so that each one also carries
 * the server it came from. Every other member reads and writes the wrapped object directly.
 * WClientWrapper keeps Server itself and, when built, fills an empty ServerName on the wrapped
 * client from that server's display name. WDocumentShortcutWrapper hands the shortcut to its base
 * wrapper and keeps its own typed reference for the shortcut-only target members.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.WObjectWrappers
{
    public class WClientWrapper : IWClient
    {
        /// <summary>
        /// The wrapped client, which is never null. It receives every write made through this
        /// wrapper, so other holders of the same client object see those changes.
        /// </summary>
        private readonly IWClient _client;

        public WClientWrapper(IWClient client, IWWeldaVoServer server)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            Server = server ?? throw new ArgumentNullException(nameof(server));

            // This write goes to the wrapped client itself, not to a copy. A client whose
            // ServerName is null or empty ends up named after Server.Display_name, while a name
            // that is already set is left alone.
            if (string.IsNullOrEmpty(_client.ServerName))
                _client.ServerName = Server.Display_name;
        }

        #region IWObject Implementation

        public string ID
        {
            get => _client.ID;
            set => _client.ID = value;
        }

        public string Database
        {
            get => _client.Database;
            set => _client.Database = value;
        }

        public string ServerName
        {
            get => _client.ServerName;
            set => _client.ServerName = value;
        }

        /// <summary>
        /// Server is the only member kept in the wrapper rather than forwarded. It is set once in
        /// the constructor and is never null.
        /// </summary>
        public IWWeldaVoServer Server { get; }

        /// <summary>
        /// InternalID, ObjectType and EffectiveRights are read-only through the wrapper, even
        /// though the members around them can be set.
        /// </summary>
        public string InternalID
        {
            get => _client.InternalID;
        }

        public WSTypes ObjectType
        {
            get => _client.ObjectType;
        }

        public WSAccessRights EffectiveRights
        {
            get => _client.EffectiveRights;
        }

        /// <summary>
        /// The comparison uses the wrapped client's own logic, and the argument is passed to it
        /// unchanged.
        /// </summary>
        public bool HasSameID(IWObject wObject) => _client.HasSameID(wObject);

        #endregion

        public DateTime? ActivityDate
        {
            get => _client.ActivityDate;
            set => _client.ActivityDate = value;
        }

        public string Description
        {
            get => _client.Description;
            set => _client.Description = value;
        }

        public WSTypes WSType
        {
            get => _client.WSType;
            set => _client.WSType = value;
        }

        public bool Enabled
        {
            get => _client.Enabled;
            set => _client.Enabled = value;
        }

        public bool IsHipaa
        {
            get => _client.IsHipaa;
            set => _client.IsHipaa = value;
        }

    }

    public class WDocumentShortcutWrapper : WDocumentWrapper, IWDocumentShortcut
    {
        private readonly IWDocumentShortcut _shortcut;

        public WDocumentShortcutWrapper(IWDocumentShortcut document, IWWeldaVoServer server)
            : base(document, server)
        {
            // The same argument goes to the base constructor. This typed copy is what lets the
            // Target members below reach shortcut-only properties.
            _shortcut = document ?? throw new ArgumentNullException(nameof(document));
        }

        /// <summary>
        /// The Target members only forward to the shortcut. The wrapper does not resolve the
        /// shortcut or look up its target.
        /// </summary>
        public string TargetDatabase
        {
            get => _shortcut.TargetDatabase;
            set => _shortcut.TargetDatabase = value;
        }

        public string TargetID
        {
            get => _shortcut.TargetID;
            set => _shortcut.TargetID = value;
        }

        public WSTypes TargetWStype
        {
            get => _shortcut.TargetWStype;
            set => _shortcut.TargetWStype = value;
        }

        public string TargetDoc_Type
        {
            get => _shortcut.TargetDoc_Type;
            set => _shortcut.TargetDoc_Type = value;
        }

        public string TargetName
        {
            get => _shortcut.TargetName;
            set => _shortcut.TargetName = value;
        }

        public long TargetDocument_Number
        {
            get => _shortcut.TargetDocument_Number;
            set => _shortcut.TargetDocument_Number = value;
        }

        public string TargetType
        {
            get => _shortcut.TargetType;
            set => _shortcut.TargetType = value;
        }
    }
}
