using System;
using weldaVo.iwObjects;

namespace dalveMex
{
    /// <summary>
    /// Class to parse value from HashTable
    /// </summary>
    public class HashTableParser : ILocation
    {
        /// <summary>
        /// Key names looked up in the hashtable; a missing key or a null value reads as an empty
        /// string, never null.
        /// </summary>
        private const string MONIKER = "Moniker";
        private const string WORKSPACE_NAME = "WorkspaceName";
        private const string FOLDER_NAME = "FolderName";
        private const string DATABASE = "Database";
        private const string FOLDER_PATH = "FolderPath";
        private const string CLIENT = "Client";
        private const string MATTER = "Matter";
        private const string CLIENT_DESCRIPTION = "ClientDescription";
        private const string MATTER_DESCRIPTION = "MatterDescription";

        /// <summary>
        /// May be null; every lookup then yields empty strings and Profile yields null.
        /// </summary>
        private readonly System.Collections.Hashtable ht;

        /// <summary>
        /// Initializes a new instance of the <see cref="HashTableParser"/> class.
        /// </summary>
        /// <param name="hashTable">Hashtable</param>
        public HashTableParser(System.Collections.Hashtable hashTable)
        {
            ht = hashTable;
        }

        /// <summary>
        /// Get property from hash table
        /// </summary>
        /// <param name="valueName">Value name</param>
        /// <returns></returns>
        private string GetProperty(string valueName) =>
                ht?[valueName]?.ToString() ?? string.Empty;

        /// <summary>
        /// Gets the Moniker
        /// </summary>
        public string Moniker => GetProperty(MONIKER);

        /// <summary>
        /// Gets the Workspace name
        /// </summary>
        public string WorkspaceName => GetProperty(WORKSPACE_NAME);

        /// <summary>
        /// Gets the Database
        /// </summary>
        public string Database => GetProperty(DATABASE);

        /// <summary>
        /// Gets the Folder name
        /// </summary>
        public string FolderName => GetProperty(FOLDER_NAME);

        /// <summary>
        /// Gets the folder path
        /// </summary>
        public string FolderPath => GetProperty(FOLDER_PATH);

        /// <summary>
        /// Gets the client
        /// </summary>
        public virtual string Client => GetProperty(CLIENT);

        /// <summary>
        /// Gets the matter
        /// </summary>
        public virtual string Matter => GetProperty(MATTER);

        /// <summary>
        /// Gets the client description
        /// </summary>
        public virtual string ClientDescription => GetProperty(CLIENT_DESCRIPTION);

        /// <summary>
        /// Gets the matter description
        /// </summary>
        public virtual string MatterDescription => GetProperty(MATTER_DESCRIPTION);

        /// <summary>
        /// Gets the profile
        /// </summary>
        public virtual weldaVo.IWInterfaces.IWProfile Profile => GetProfile();

        /// <summary>
        /// Gets the Profile
        /// </summary>
        /// <returns></returns>
        private weldaVo.IWInterfaces.IWProfile GetProfile()
        {
            // A missing "Profile" entry, or one of another type, gives null and the folder gets a
            // null profile applied.
            weldaVo.IWInterfaces.IWProfile profile = ht?["Profile"] as weldaVo.IWInterfaces.IWProfile;
            if (profile != null)
            {
                // Client and its description are copied in only when the profile has no value for
                // the first custom field, so an existing value is never overwritten.
                if (string.IsNullOrEmpty(profile.GetAttributeValueByID(ConfigFileReader.Custom1)?.ToString()) && !string.IsNullOrEmpty(Client))
                {
                    profile.SetAttributeByID(ConfigFileReader.Custom1, Client);
                    profile.SetAttributeByID(ConfigFileReader.Custom1.GetCustomDescription(), ClientDescription);
                }

                // Same rule for the matter: only fills an empty second custom field, and only when
                // a matter is known.
                if (string.IsNullOrEmpty(profile.GetAttributeValueByID(ConfigFileReader.Custom2)?.ToString()) && !string.IsNullOrEmpty(Matter))
                {
                    profile.SetAttributeByID(ConfigFileReader.Custom2, Matter);
                    profile.SetAttributeByID(ConfigFileReader.Custom2.GetCustomDescription(), MatterDescription);
                }
            }

            return profile;
        }

        /// <summary>
        /// Convert hash column data to IWFolder object.
        /// </summary>
        /// <returns></returns>
        public weldaVo.IWInterfaces.IWFolder ToWFolder()
        {
            // Moniker becomes the folder ID and Database its database; an absent key gives an
            // empty string rather than null.
            String moniker = GetProperty(MONIKER);
            String database = GetProperty(DATABASE);

            WFolder folder = new WFolder();
            ((WObjectBase)folder).ID = moniker;
            folder.Database = database;
            // Every folder built here is typed as holding both native and file folders, whatever
            // the source row holds.
            folder.WSType = weldaVo.IWInterfaces.WSTypes.wsNativeAndFileFolders;
            folder.Name = FolderName;
            folder.Workspace_Name = WorkspaceName;
            ((WProfiledContainer)folder).ApplyProfile(Profile);

            return folder;
        }

        /// <summary>
        /// Gets the Folder object
        /// </summary>
        public weldaVo.IWInterfaces.IWFolder Folder => null;
    }
}
