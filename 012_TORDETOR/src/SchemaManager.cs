/*
 * Creates the SQLite tables for two separate databases, records a schema version row in each, and
 * provides a builder for SQLite command parameters. CreateSuggestionDbTables and CreateWCSDbTables
 * each send a fixed batch of CREATE TABLE IF NOT EXISTS statements through
 * ExecuteNonQueryMultiple. Only if that batch succeeds do they call CreateDatabaseVersionTable,
 * which makes DATABASE_VERSION and inserts one row stamped 3.0 or 5.2. The suggestion upgrade
 * entry point passes through to SchemaUpdateManager, while the WCS one reports success without
 * doing anything. ParametersBuilder collects SQLiteParameter objects through chained Add calls and
 * enumerates them; it can also build placeholder text such as "@tag0, @tag1" while adding the
 * matching parameters.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Reflection;
using System.Diagnostics;

using weldaVo.Utilities;
using weldaVo.iwObjects;


namespace TORDETOR
{        
    /// <summary>
    /// Holds no state of its own, so every method works only through the connection passed in.
    /// UpgradeSchemaSuggestionDb expects a DATABASE_VERSION row written earlier by
    /// CreateSuggestionDbTables.
    /// </summary>
    public static class SchemaManager
    {
        /// <summary>
        /// Returns false for a null connection or when either step fails, and true only when the
        /// table batch and the version row both succeed. Because every statement uses IF NOT
        /// EXISTS, running it on an existing database leaves existing tables and their columns
        /// untouched, but the version step still inserts another row.
        /// </summary>
        public static bool CreateSuggestionDbTables(SQLiteConnection conn)
        {
            bool bRes = false;
            if( conn != null){
                // Some foreign keys name tables that appear later in the array; for example,
                // LOCATIONS refers to CUSTOM_DATA, WORKSPACE and OWNER_DATA. SQLite accepts this
                // because it only resolves a parent table when rows are written. The nocase
                // collation on ACTORS.Address and LOCATIONS.Luggage makes their unique constraints
                // case-insensitive, so 'A@B' and 'a@b' count as duplicates.
                // FILING_EMAILS.Description and FILING_TASKS.FilingDocumentID are already present
                // here, and the version table gets its GUID column below. That is why a new
                // database is stamped 3.0 rather than being run through the upgrade steps that add
                // those columns.
                string[] sSql  = new string[] {
                    @"CREATE TABLE IF NOT EXISTS ACTORS(SID INTEGER PRIMARY KEY NOT NULL, 
                        Address nvarchar(320) collate nocase, 
                        constraint UQ_Address unique(Address));",

                    @"CREATE TABLE IF NOT EXISTS CONVERSATIONS(SID INTEGER PRIMARY KEY NOT NULL, 
                        Conversation nvarchar(64), 
                        Subject nvarchar(256), 
                        constraint UQ_Conversation unique(Conversation));",
 
                    @"CREATE TABLE IF NOT EXISTS LOCATIONS(SID INTEGER PRIMARY KEY NOT NULL, 
                        FolderName nvarchar(256), 
                        FolderPath nvarchar(3072), 
                        Luggage nvarchar(1024) collate nocase not null, 
                        Client nvarchar(256), 
                        Matter nvarchar(256), 
                        Moniker nvarchar(1024) not null, 
                        FolderId int not null, 
                        DBName nvarchar(32) not null, 
                        WSName nvarchar(256), 
                        Accessed int, 
                        FiledTime datetime, 
                        WorkspaceID NVARCHAR(256) NOT NULL DEFAULT(''),
                        CLIENT_SID INTEGER NULL,
                        MATTER_SID INTEGER NULL,
                        WORKSPACE_SID INTEGER NULL,
                        OWNER_SID INTEGER NULL,
                        DefaultSecurity NVARCHAR(1) NULL,
                        constraint UQ_MONIKER unique (Moniker),
                        constraint UQ_LUGGAGE unique (Luggage),
                        CONSTRAINT FK_CLIENT_ID foreign key(CLIENT_SID) references CUSTOM_DATA(SID),
                        CONSTRAINT FK_MATTER_ID foreign key(MATTER_SID) references CUSTOM_DATA(SID),
                        CONSTRAINT FK_WORKSPACE_ID foreign key(WORKSPACE_SID) references WORKSPACE(SID),
                        CONSTRAINT FK_OWNER_ID foreign key(OWNER_SID) references OWNER_DATA(SID));",
                    
                    @"CREATE TABLE IF NOT EXISTS ACTORS_LOCATIONS(SID INTEGER PRIMARY KEY NOT NULL, 
                        ActorId int not null, 
                        LocationId int not null, 
                        foreign key(ActorId) references ACTORS(SID) on delete cascade, 
                        foreign key (LocationId) references LOCATIONS(SID) on delete cascade, 
                        constraint UQ_ACTOR_LOCATION unique (ActorId, LocationId));",
                    
                    @"CREATE TABLE IF NOT EXISTS CONVERSATIONS_LOCATIONS(SID INTEGER PRIMARY KEY NOT NULL, 
                        ConversationId int not null, 
                        LocationId int not null, 
                        foreign key(ConversationId) references CONVERSATIONS(SID) on delete cascade, 
                        foreign key (LocationId) references LOCATIONS(SID) on delete cascade, 
                        constraint UQ_CONVERSATION_LOCATION unique (ConversationId, LocationId));",
                    
                    @"CREATE TABLE IF NOT EXISTS LINK_FOLDERS(SID INTEGER PRIMARY KEY NOT NULL, 
                        FolderEntryID nvarchar(1024), 
                        StoreEntryID nvarchar(1024), 
                        FolderName nvarchar(256), 
                        DatabaseName nvarchar(128), 
                        FolderID nvarchar(1024), 
                        ServerSid bigint, 
                        constraint UQ_LF unique(FolderEntryID, DatabaseName));",

                    @"CREATE TABLE IF NOT EXISTS FILING_REQUEST(SID INTEGER PRIMARY KEY NOT NULL, 
                        FolderEntryID nvarchar(1024) NOT NULL, 
                        StoreEntryID nvarchar(1024) NOT NULL,  
                        ServerName nvarchar(256), 
                        FilingOptions int NULL, 
                        RetryCount int NULL, 
                        TaskStatus int NULL, 
                        RequestTime datetime NOT NULL, 
                        FolderInfo_SID int NULL, 
                        SentItem int NULL);",
                    
                    @"CREATE TABLE IF NOT EXISTS FILING_LOCATIONS(SID INTEGER PRIMARY KEY NOT NULL, 
                      DBName nvarchar(256), 
                      Moniker nvarchar(1024), 
                      constraint UQ_FILING_LOCATION unique(Moniker, DBName));",

                    @"CREATE TABLE IF NOT EXISTS FILING_EMAILS(SID INTEGER PRIMARY KEY NOT NULL, 
                        RequestID int NOT NULL, 
                        EMail nvarchar(1024) NOT NULL, 
                        SearchKey nvarchar(1024) NULL, 
                        Description nvarchar(256) NULL, 
                        constraint FK_EMAILS_REQUEST foreign key(RequestID) references FILING_REQUEST(SID) ON DELETE CASCADE ON UPDATE NO ACTION, 
                        constraint UQ_FILING_EMAILS unique(RequestID, EMail));",

                    @"CREATE TABLE IF NOT EXISTS FILING_TASKS(SID INTEGER PRIMARY KEY NOT NULL, 
                         RequestID int NOT NULL, 
                         EMailID int NOT NULL, 
                         LocationID int NOT NULL, 
                         RetryCount int NULL, 
                         TaskStatus int NULL, 
                         FilingDocumentID nvarchar(256) NULL, 
                         constraint FK_TASKS_REQUEST foreign key(RequestID) references FILING_REQUEST(SID) ON DELETE CASCADE ON UPDATE NO ACTION, 
                         constraint FK_TASKS_LOCATIONS foreign key(LocationID) references FILING_LOCATIONS(SID) ON DELETE CASCADE ON UPDATE NO ACTION, 
                         constraint UQ_FILING_TASKS unique(RequestID, EMailID, LocationID));",
                    
                    @"CREATE TABLE IF NOT EXISTS FOLDER_INFO(SID INTEGER PRIMARY KEY NOT NULL,
                        OutlookFolderID nvarchar(1024), 
                        StoreID nvarchar(1024), 
                        WorkFolderID nvarchar(1024), 
                        Copy int NULL, 
                        RequestTime datetime NOT NULL, 
                        RetryCount int NULL, 
                        TaskStatus int NULL);",

                    #region "Custom Data"
                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            FieldNumber INTEGER NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            CustomDescription NVARCHAR(265) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA1(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA2(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            ParentSID INTEGER, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA3(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA4(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA5(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA6(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA7(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA8(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA9(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA10(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA11(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA12(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA29(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS CUSTOM_DATA30(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            ParentSID INTEGER, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS SUBCLASS_DATA(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS OWNER_DATA(SID INTEGER PRIMARY KEY NOT NULL, 
                            DBName NVARCHAR(32) NOT NULL, 
                            Alias NVARCHAR(256) NOT NULL, 
                            Description NVARCHAR(256) );",

                    @"CREATE TABLE IF NOT EXISTS WORKSPACE(
                        SID INTEGER PRIMARY KEY NOT NULL,
                        DBName NVARCHAR(32) NOT NULL,
                        Moniker NVARCHAR(256) NOT NULL,
                        CDATA1 integer NULL,
                        CDATA2 integer NULL,
                        CDATA3 integer NULL,
                        CDATA4 integer NULL,
                        CDATA5 integer NULL,
                        CDATA6 integer NULL,
                        CDATA7 integer NULL,
                        CDATA8 integer NULL,
                        CDATA9 integer NULL,
                        CDATA10 integer NULL,
                        CDATA11 integer NULL,
                        CDATA12 integer NULL,
                        CDATA13 NVARCHAR(256) NULL,
                        CDATA14 NVARCHAR(256) NULL,
                        CDATA15 NVARCHAR(256) NULL,
                        CDATA16 NVARCHAR(256) NULL,
                        CLONG17 bigint NULL,
                        CLONG18 bigint NULL,
                        CLONG19 bigint NULL,
                        CLONG20 bigint NULL,
                        CDATE21 datetime NULL,
                        CDATE22 datetime NULL,
                        CDATE23 datetime NULL,
                        CDATE24 datetime NULL,
                        CBOOL25 tinyint NULL,
                        CBOOL26 tinyint NULL,
                        CBOOL27 tinyint NULL,
                        CBOOL28 tinyint NULL,
                        CDATA29 integer NULL,
                        CDATA30 integer NULL,
                        SUBCLASS integer NULL,
                        CONSTRAINT FK_CDATA1 foreign key(CDATA1) references CUSTOM_DATA1(SID),
                        CONSTRAINT FK_CDATA2 foreign key(CDATA2) references CUSTOM_DATA2(SID),
                        CONSTRAINT FK_CDATA3 foreign key(CDATA3) references CUSTOM_DATA3(SID),
                        CONSTRAINT FK_CDATA4 foreign key(CDATA4) references CUSTOM_DATA4(SID),
                        CONSTRAINT FK_CDATA5 foreign key(CDATA5) references CUSTOM_DATA5(SID),
                        CONSTRAINT FK_CDATA6 foreign key(CDATA6) references CUSTOM_DATA6(SID),
                        CONSTRAINT FK_CDATA7 foreign key(CDATA7) references CUSTOM_DATA7(SID),
                        CONSTRAINT FK_CDATA8 foreign key(CDATA8) references CUSTOM_DATA8(SID),
                        CONSTRAINT FK_CDATA9 foreign key(CDATA9) references CUSTOM_DATA9(SID),
                        CONSTRAINT FK_CDATA10 foreign key(CDATA10) references CUSTOM_DATA10(SID),
                        CONSTRAINT FK_CDATA11 foreign key(CDATA11) references CUSTOM_DATA11(SID),
                        CONSTRAINT FK_CDATA12 foreign key(CDATA12) references CUSTOM_DATA12(SID),
                        CONSTRAINT FK_CDATA29 foreign key(CDATA29) references CUSTOM_DATA29(SID),
                        CONSTRAINT FK_CDATA30 foreign key(CDATA30) references CUSTOM_DATA30(SID)
                    );",

                    @"CREATE TABLE IF NOT EXISTS TRACKER_CUSTOMER_IDS (
                            SID INTEGER PRIMARY KEY NOT NULL,
                            ServerName NVARCHAR(256) NOT NULL,
                            CustomerId NVARCHAR(256) NOT NULL,
                            CONSTRAINT UQ_CUSTOMER UNIQUE (ServerName));",

                    @"CREATE TABLE IF NOT EXISTS TRACKER_CONTEXTS (
                            SID INTEGER PRIMARY KEY NOT NULL,
                            RequestId INTEGER NOT NULL,
                            LocationId INTEGER NOT NULL,
                            CustomerId INTEGER NOT NULL, 
                            LibraryId NVARCHAR(128) NOT NULL,
                            MatterWorkId NVARCHAR(256) NOT NULL,
                            TrackerId NVARCHAR(24) NOT NULL,
                            ContextType INTEGER NOT NULL,
                            ParentType INTEGER NOT NULL,
                            PreviousTaskId NVARCHAR(24) NULL,
                            NextTaskId NVARCHAR(24) NULL,
                            ParentTaskId NVARCHAR(24) NULL,
                            CreateAt NVARCHAR(24) NULL,
                            Level INTEGER NULL,
                            Options INTEGER NOT NULL,
                            CONSTRAINT FK_TASKS_REQUEST foreign key(RequestId) references FILING_REQUEST(SID) ON DELETE CASCADE ON UPDATE NO ACTION,
                            CONSTRAINT FK_TASKS_LOCATIONS FOREIGN KEY ([LocationId]) references FILING_LOCATIONS(SID) ON DELETE CASCADE ON UPDATE NO ACTION,                    
                            CONSTRAINT FK_CUSTOMER_ID FOREIGN KEY ([CustomerId]) references TRACKER_CUSTOMER_IDS(SID));",

                    @"CREATE TABLE IF NOT EXISTS TRACKER_JOBS (
                            SID INTEGER PRIMARY KEY NOT NULL,
                            FilingTaskId INTEGER NOT NULL,
                            TrackerContextId INTEGER NOT NULL,
                            Umid NVARCHAR(32) NOT NULL,
                            DocumentId NVARCHAR(256) NULL,
                            RetryCount INTEGER NULL,
                            Status INTEGER NULL,
                            CONSTRAINT FK_FILING_TASK_ID FOREIGN KEY(FilingTaskId) references FILING_TASKS(SID) ON DELETE CASCADE ON UPDATE NO ACTION);",

                    #endregion
                    
                    @"CREATE TABLE IF NOT EXISTS FILING_PROFILE (
                        SID INTEGER PRIMARY KEY NOT NULL,
                        REQUEST_ID INTEGER NOT NULL,
                        FIELD_ID INTEGER NOT NULL,
                        VALUE NVARCHAR(2048) NOT NULL,
                        CONSTRAINT FK_REQUEST FOREIGN KEY(REQUEST_ID) references FILING_REQUEST(SID));"
                };
                
                // WORKSPACE's CDATA1 to CDATA12, CDATA29 and CDATA30 columns each hold the SID of
                // the matching CUSTOM_DATAn table, which is why exactly those fourteen numbered
                // lookup tables are created. CDATA13 to CDATA28 hold text, bigint, datetime and
                // tinyint values with no lookup table. The whole array goes in one call, and its
                // boolean alone decides whether the version row is written.
                bRes = conn.ExecuteNonQueryMultiple(sSql);

                // On a new database, a failed table batch leaves no DATABASE_VERSION table.
                // GetDBSchemaVersion then reads 0, and UpgradeSchemaSuggestionDb returns false for
                // it.
                if( bRes)
                {
                    // 3.0 matches the highest step in SchemaUpdateManager, so a freshly created
                    // database already sits at the top of the upgrade chain.
                    bRes = CreateDatabaseVersionTable( conn, 3.0);
                }
            }

            return bRes;
        }
              
        /// <summary>
        /// Shared by both create methods; only the version number passed in differs between the two
        /// databases.
        /// </summary>
        private static bool CreateDatabaseVersionTable( SQLiteConnection conn, double databaseVersion)
        {
            // ExecuteNonQuery's result is read as an affected-row count. A CREATE TABLE changes no
            // rows, so 0 is taken as success.
            bool bres = conn.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS DATABASE_VERSION(Version nvarchar(15), VersionDate datetime, ChangePackage nvarchar(100), GUID nvarchar(256));") == 0;
            if( bres)
            {
                // Reads the file version of the assembly holding this code, so ChangePackage
                // records which build created the schema.
                string sTableVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                string sChangePkg = String.Format( "Schema created with version {0}", sTableVersion);

                string dbVersionInsertSql = "INSERT INTO DATABASE_VERSION(Version, VersionDate, ChangePackage, GUID) VALUES(@VersionParams, @VersionDateParams, @ChangePackageParams, @GuidParams)";
                // The version text is formatted with the current culture: 3.0 becomes '3.0' under
                // a culture that uses a dot and '3,0' under one that uses a comma.
                // GetDBSchemaVersion turns the comma back into a dot before parsing. The date is
                // converted to UTC so the stored time does not depend on the machine's time zone,
                // and each call stores a new GUID.
                ParametersBuilder param = ParametersBuilder.CreateInstance()
                    .Add( "VersionParams", String.Format( "{0:0.0}", databaseVersion))
                    .Add( "VersionDateParams", DbType.DateTime, DateTime.Now.ToUniversalTime())
                    .Add( "ChangePackageParams", sChangePkg)
                    .Add( "GuidParams", System.Guid.NewGuid().ToString());
                // Success requires exactly one inserted row.
                bres = conn.ExecuteNonQuery(dbVersionInsertSql, param) == 1;
            }
           
            return bres;
        }

        /// <summary>
        /// Builds the schema for a second, separate database with its own three tables and stamps
        /// it 5.2; it shares only the version-table step with the suggestion database. A null
        /// connection or a failed batch returns false and skips the version row.
        /// </summary>
        public static bool CreateWCSDbTables(SQLiteConnection conn)
        {
            bool bRes = false;

            if (conn != null)
            {                
                // MAILBOXSYNC_BACKLOG.RetryCount defaults to 0, so inserts may omit it, while
                // FILING_REQUESTS requires RetryCount, LastRetryTime and RequestStatus on every
                // insert. None of these three tables has a foreign key or unique constraint, so
                // rows with identical data are accepted under different keys.
                string[] sSql = new string[] {
                    @"CREATE TABLE IF NOT EXISTS FILING_REQUESTS
                    (REQUEST_ID INTEGER PRIMARY KEY NOT NULL,
                    StoreEntryId nvarchar(1024) NOT NULL,
                    FolderEntryId nvarchar(1024) NOT NULL, 
                    MessageEntryId nvarchar(1024) NOT NULL,
                    WorkServerName nvarchar(256)  NOT NULL,
                    WorkDatabaseName nvarchar(256) NOT NULL,
                    WorkFolderId nvarchar(256) NOT NULL,
                    DocumentId nvarchar (256) NOT NULL,
                    FilingOptions nvarchar(1024) NULL,
                    FilingDate nvarchar (128) NOT NULL,
                    FilingLocation nvarchar (1024) NOT NULL,
                    FilingFolder nvarchar (1024) NOT NULL,
                    FilingStatus nvarchar (256) NOT NULL,
                    FilingStatusCode int NOT NULL,
                    DeleteAfterFiling int,
                    RetryCount int NOT NULL, 
                    LastRetryTime datetime NOT NULL, 
                    RequestStatus int NOT NULL);",
 
                   @"CREATE TABLE IF NOT EXISTS MAILBOXSYNC_BACKLOG
                    (SID INTEGER PRIMARY KEY NOT NULL,
                    WorkServerName nvarchar(256)  NOT NULL,
                    WorkDatabaseName nvarchar(256) NOT NULL,
                    WorkFolderId nvarchar(256) NULL,
                    DocumentId nvarchar(256) NOT NULL,
                    CreateDate datetime NOT NULL,
                    MessageId nvarchar(1024) NULL,
                    Subject nvarchar(1024) NULL,
                    SentDate datetime NOT NULL,
                    ReceivedDate datetime NOT NULL,
                    Sender nvarchar(256) NOT NULL,
                    EmailTo nvarchar(1024) NOT NULL,
                    EmailCc nvarchar(1024) NULL,
                    HasAttachments bit NOT NULL,
                    FilingLocation nvarchar(1024) NULL,
                    RetryCount int NOT NULL DEFAULT 0,
                    EntryTime datetime NOT NULL, 
                    LastRetryTime datetime NOT NULL);",

                    @"CREATE TABLE IF NOT EXISTS MAILBOXSYNC_CATCHUP
                    (SID INTEGER PRIMARY KEY NOT NULL,
                    WorkServerName nvarchar(256)  NOT NULL,
                    WorkDatabaseName nvarchar(256) NOT NULL,
                    CreateDateFrom datetime NOT NULL,
                    CreateDateTo datetime NOT NULL);"
                };

                bRes = conn.ExecuteNonQueryMultiple(sSql);

                if (bRes)
                {
                    // 5.2 is never compared by the suggestion upgrade chain, and
                    // UpgradeSchemaWCSDB reads no version at all.
                    bRes = CreateDatabaseVersionTable(conn, 5.2);
                }
            }

            return bRes;
        }

        /// <summary>
        /// Delegates entirely to SchemaUpdateManager, which reads the stored version and applies
        /// only the steps above it.
        /// </summary>
        public static bool UpgradeSchemaSuggestionDb(SQLiteConnection conn)
        {            
            return SchemaUpdateManager.UpgradeSchemaSuggestionDb(conn);
        }

        /// <summary>
        /// Always reports success without reading the version or using the connection; it does not
        /// call SchemaUpdateManager.UpgradeSchemaWCSDB, which likewise just returns true.
        /// </summary>
        public static bool UpgradeSchemaWCSDB(SQLiteConnection conn)
        {
            return true;
        }
    }    

    /// <summary>
    /// Every Add and SetParameterValue call returns the same instance, which allows chaining.
    /// Because the builder is IEnumerable&lt;SQLiteParameter&gt;, it can be handed straight to
    /// ExecuteNonQuery, as CreateDatabaseVersionTable does. Names are stored exactly as given, and
    /// Add does not reject duplicates.
    /// </summary>
    public class ParametersBuilder : System.Collections.Generic.IEnumerable<SQLiteParameter>
    {
        /// <summary>
        /// The enumerators and Count read this list directly, so parameter order is the order of
        /// the Add calls.
        /// </summary>
        readonly System.Collections.Generic.List<SQLiteParameter> m_olist = new System.Collections.Generic.List<SQLiteParameter>();

        /// <summary>
        /// Builds a new instance on every read, so parameters added to one Empty result never
        /// appear in another.
        /// </summary>
        public static ParametersBuilder Empty
        {
            get {return CreateInstance();}
        }

        public static ParametersBuilder CreateInstance()
        {
            return new ParametersBuilder();
        }

        /// <summary>
        /// Types the value as DbType.String with no size and delegates to the general overload.
        /// </summary>
        public ParametersBuilder Add( string sParameterName, string sValue)
        {
            Add( sParameterName, DbType.String, sValue);
            return this;
        }

        /// <summary>
        /// Same as the two-argument string overload, but it also sets Size.
        /// </summary>
        public ParametersBuilder Add( string sParameterName, string sValue, int nSize)
        {
            m_olist.Add( new SQLiteParameter(){ParameterName = sParameterName, DbType = DbType.String, Value = sValue, Size = nSize});
            return this;
        }

        /// <summary>
        /// General form used by the other overloads except the sized one; the value object is
        /// stored as passed.
        /// </summary>
        public ParametersBuilder Add( string sParamName, DbType dataType, object oValue)
        {
            m_olist.Add( new SQLiteParameter(){ParameterName = sParamName, DbType = dataType, Value = oValue});
            return this;
        }

        /// <summary>
        /// Private; only HasSameNames uses it.
        /// </summary>
        private int Count
        {
            get{return m_olist.Count;}
        }

        /// <summary>
        /// True when the collection holds as many parameters as the builder and every name in it
        /// appears among the builder's names, compared case-sensitively by List.Contains. With
        /// equal counts and no repeated names, both hold the same set of names; values and types
        /// are not compared. For example, builder {a, b} against collection {b, a} gives true, and
        /// against {a, c} it gives false at c.
        /// </summary>
        public bool HasSameNames( SQLiteParameterCollection oParameters)
        {
            // Checking the count first lets a size mismatch return false without building the name
            // list.
            bool bRes = Count == oParameters.Count;
            if( bRes)
            {
                System.Collections.Generic.List<string> olist = GetParameterNames();
                
                foreach( SQLiteParameter oParam in oParameters)
                {
                    bRes = olist.Contains(oParam.ParameterName);
                    if( !bRes)
                    {
                        break;
                    }
                }
            }
            return bRes;
        }

        /// <summary>
        /// Checks if a given parameter already exists. If it does then the value is replaced. If the parameter 
        /// does not exists then a new parameter is added.
        /// </summary>
        public ParametersBuilder SetParameterValue( string sParameterName, DbType type, Object oValue)
        {
            bool bFound = false;

            // Only the first parameter whose name is exactly equal is updated, and its DbType is
            // left as it was. The type argument therefore matters only when a new parameter is
            // added.
            foreach( SQLiteParameter oParam in this)
            {
                if( oParam.ParameterName == sParameterName)
                {
                    oParam.Value = oValue;
                    bFound = true;
                    break;
                }
            }

            if( !bFound)
            {
                Add( sParameterName, type, oValue);
            }
            return this;
        }

        /// <summary>
        /// Rebuilt on each call, in insertion order, with duplicates included.
        /// </summary>
        private System.Collections.Generic.List<string> GetParameterNames()
        {
            System.Collections.Generic.List<string> olist = new System.Collections.Generic.List<string>();
            foreach( SQLiteParameter oParam in this)
            {
                olist.Add( oParam.ParameterName);
            }
            return olist;
        }

        public string AddDynamicTags( System.Collections.Generic.List<int> listRequestIds)
        {
            System.Text.StringBuilder sSQL = new System.Text.StringBuilder();
            
            int nCount = 0;
            
            foreach( int nKey in listRequestIds)
            {                                            
                // A separator goes in before every placeholder except the first, so the text never
                // starts or ends with a comma.
                if( sSQL.Length> 0)
                {
                    sSQL.Append(@", ");
                }
                
                string sTagName = "tag" + nCount.ToString();
                
                sSQL.Append( @"@" + sTagName);
                
                // The stored parameter name has no '@'; only the returned text carries it.
                Add( sTagName, DbType.Int32, nKey);
                
                nCount++;
            }

            return sSQL.ToString();
        }
        
        public string AddDynamicTags( System.Collections.Generic.List<string> listValues)
        {
            System.Text.StringBuilder sSQL = new System.Text.StringBuilder();
            
            int nCount = 0;
            
            foreach( string val in listValues)
            {
                if( !String.IsNullOrEmpty(val))
                {
                    if( sSQL.Length> 0)
                    {
                        sSQL.Append(@", ");
                    }
                    
                    string sTagName = "tag" + nCount.ToString();
                    
                    sSQL.Append( @"@" + sTagName);
                    
                    Add( sTagName, val);
                    
                    // The counter advances only for kept values, so tag numbers stay contiguous
                    // and match the placeholders.
                    nCount++;
                }
            }

            return sSQL.ToString();
        }

        #region IEnumerable implementation

        /// <summary>
        /// The non-generic form that IEnumerable requires; it returns the same list enumerator as
        /// the generic one.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_olist.GetEnumerator();
		}

		/// <summary>
		/// Enumerates the live list, so adding a parameter while a foreach over the builder is
		/// running makes List throw on the next step.
		/// </summary>
		public System.Collections.Generic.IEnumerator<SQLiteParameter> GetEnumerator()
		{
			return m_olist.GetEnumerator();
		}

        #endregion
    }
}
