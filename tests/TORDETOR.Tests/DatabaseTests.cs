/*
 * Runs the suggestion and WCS database classes against real SQLite files, checking schema creation
 * and upgrade, key files and stored passwords, filing requests with their tasks and tracker jobs,
 * locations and suggestions, marking requests, mailbox sync tables and behaviour under locks. The
 * constructor points both registry location values at a fresh per-test folder. Tests open
 * databases through Open, which records them so that Dispose can close them before deleting the
 * folder and the registry keys. Queue builds one shared filing request whose tasks, profile and
 * tracker jobs several tests then inspect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using iManEMMCommonObjects;
using Microsoft.Win32;
using TORVARO.Common;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace TORDETOR.Tests
{
	/// <summary>
	/// The suggestion and WCS databases made, written and read through 012's own classes as the
	/// filing core and the filing service call them, on real SQLite files in a temp folder.
	/// </summary>
	public class DatabaseTests : IDisposable
	{
		/// <summary>
		/// Shared by every test and also holding the registry and credential folders. Only the
		/// per-test folder beneath it is deleted.
		/// </summary>
		private static readonly string Root = Path.Combine(Path.GetTempPath(), "TORDETOR.Tests");
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own empty folder.
		/// Assertions that a file was or was not created are therefore not affected by earlier
		/// tests.
		/// </summary>
		private readonly string _dbFolder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Databases and connection handlers a test opened. They are disposed before the folder is
		/// deleted so that their files are closed first.
		/// </summary>
		private readonly List<IDisposable> _open = new List<IDisposable>();

		/// <summary>
		/// Runs once, before the first instance is constructed, so both variables are set before
		/// the instance constructor touches the registry.
		/// </summary>
		static DatabaseTests()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
			Environment.SetEnvironmentVariable("CREDENTIAL_STORE", Path.Combine(Root, "credentials"));
		}

		/// <summary>
		/// The folders are not created here. AnOlderSchemaIsUpgradedWhenOpened creates the folder
		/// itself, and AMissingReadOnlyDatabaseIsNotCreated depends on nothing existing there yet.
		/// </summary>
		public DatabaseTests()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryConstants.EFS_REG_HIVE))
			{
				key.SetValue("DBFilePath", _dbFolder);
			}
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryConstants.WCSDB_REG_PATH))
			{
				key.SetValue("WCSDB Path", Path.Combine(_dbFolder, "wcs"));
			}
		}

		/// <summary>
		/// Keys or a folder that were never created are skipped: Directory.Exists is checked, and
		/// DeleteSubKeyTree is called with false so it does not throw.
		/// </summary>
		public void Dispose()
		{
			_open.ForEach(d => d.Dispose());
			if (Directory.Exists(_dbFolder))
			{
				Directory.Delete(_dbFolder, true);
			}
			Registry.LocalMachine.DeleteSubKeyTree(RegistryConstants.EFS_REG_HIVE, false);
			Registry.LocalMachine.DeleteSubKeyTree(RegistryConstants.WCSDB_REG_PATH, false);
		}

		/// <summary>
		/// The database is added to the cleanup list before the assertion, so it is still disposed
		/// when Initialize returns false and the test fails.
		/// </summary>
		private T Open<T>(T db) where T : Database
		{
			_open.Add(db);
			Assert.True(db.Initialize());
			return db;
		}

		private WQueryAgent Suggestions() => (WQueryAgent)Open(DatabaseFactory.GetSuggestionDatabase()).Agent;

		private WCSQueryAgent Wcs() => (WCSQueryAgent)Open(DatabaseFactory.GetWCSDatabase()).Agent;

		/// <summary>
		/// Uses a separate connection of its own, so the version is read from the file on disk
		/// rather than through the database object under test.
		/// </summary>
		private static double Version(string path)
		{
			using (var conn = new SQLiteConnection("Data Source=" + path))
			{
				conn.Open();
				return SchemaUpdateManager.GetDBSchemaVersion(conn);
			}
		}

		/// <summary>Queues two e-mails to two locations, the second with a tracker context.</summary>
		private static int Queue(WQueryAgent agent)
		{
			// The string, boolean and security values are read back in
			// AFilingRequestIsQueuedWithItsTasksAndProfile to show the profile round-trips.
			var profile = new WProfile();
			profile.SetAttributeByID(WSProfileAttributeID.imProfileCustom1, "ACME");
			profile.SetAttributeByID(WSProfileAttributeID.imProfileCustom25, true);
			profile.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, "private");
			// Two destinations, with only DB1!102 carrying a tracker context.
			// FilingStatusIsTrackedUntilTheRequestIsDone expects tracker jobs for exactly the two
			// e-mails filed there.
			var request = new Hashtable
			{
				{ "FolderEntryID", "F1" }, { "StoreEntryID", "S1" }, { "FilingOptions", "3" }, { "ServerName", "srv" },
				{ "Destinations", new List<Hashtable>
					{
						new Hashtable { { "LocationId", "DB1!101" } },
						new Hashtable { { "LocationId", "DB1!102" }, { "TrackerContext", new Hashtable
							{ { "CustomerId", "C9" }, { "LibraryId", "DB1" }, { "MatterWorkId", "M1" }, { "TrackerId", "T1" }, { "ContextType", 2 } } } }
					} }
			};
			// The trailing null entry produces no task: the queue test expects four tasks, two
			// e-mails times two locations.
			var emails = new[]
			{
				new Hashtable { { "EMail", "E1" }, { "SearchKey", "K1" }, { "Description", "first" } },
				new Hashtable { { "EMail", "E2" }, { "SearchKey", "K2" }, { "Description", "second" } },
				null
			};
			// Returns the new request id, or -1 when the input is refused (see
			// BadInputIsRefusedWithoutWritingAnything).
			return agent.FilingRequests.Add(request, emails, profile);
		}

		/// <summary>Any user who can run the output can load the native library: it ships there and is mapped there.</summary>
		[Fact]
		public void TheNativeLibraryShipsWithTheOutputAndIsMappedThere()
		{
			string output = AppDomain.CurrentDomain.BaseDirectory;
			// Reads the target attribute of the dllmap element in the config file that sits next
			// to the provider assembly.
			string target = (string)XDocument.Load(Path.Combine(output, "SQLitePCLRaw.provider.e_sqlite3.dll.config")).Root.Element("dllmap").Attribute("target");

			// A target that is not rooted is resolved relative to the output folder, and the next
			// assertion checks that the file is there.
			Assert.False(Path.IsPathRooted(target), target);
			Assert.True(File.Exists(Path.Combine(output, target)), target);
		}

		[Fact]
		public void NewDatabasesGetTheirSchemaAndPasswordInBothPlaces()
		{
			var db = Open(DatabaseFactory.GetSuggestionDatabase());
			var wcs = Open(DatabaseFactory.GetWCSDatabase());

			// The suggestion file lands directly in the folder taken from the registry. The WCS
			// file goes under its own "wcs" path and is only version-checked.
			Assert.Equal(Path.Combine(_dbFolder, "torvaRoDB3.DB"), db.DBFilePath);
			Assert.Equal(3.0, Version(db.DBFilePath));
			Assert.Equal(5.2, Version(wcs.DBFilePath));
			Assert.True(Guid.TryParse(((WQueryAgent)db.Agent).DatabaseInfo.GUID, out _));
			Assert.True(File.Exists(Path.Combine(_dbFolder, "torvaRoDB3.lock")));
			// The 32-character password decrypted from the key file must equal the one in the
			// credential store. Both copies are written when the database is created.
			string password = KeyFile.DecryptAllText(Path.Combine(_dbFolder, "torvaRoDB3.key"));
			Assert.Equal(32, password.Length);
			Assert.Equal(password, CredentialMgr.RetrievePassword(DatabaseType.Suggestion));
			Assert.Equal(0, ((WCSQueryAgent)wcs.Agent).WMailboxSyncBackLog.Count);
		}

		[Fact]
		public void ReopeningBacksUpAndTakesThePasswordFromTheKeyFileWhenTheStoreLostIt()
		{
			// Creates the database and closes it, then overwrites the stored password with "bad"
			// so that the reopen has to recover it from the key file.
			Open(DatabaseFactory.GetSuggestionDatabase()).Dispose();
			string password = CredentialMgr.RetrievePassword(DatabaseType.Suggestion);
			CredentialMgr.StorePassword("bad", DatabaseType.Suggestion, true);

			var db = Open(DatabaseFactory.GetSuggestionDatabase());

			DateTime today = DateTime.Now;
			// The backup name uses a month-day-year date with two, two and four digits, e.g. 6 May
			// 2024 gives "selraDor3 - 05-06-2024.DB".
			Assert.True(File.Exists(Path.Combine(_dbFolder, "Backups", $"selraDor3 - {today.Month:D2}-{today.Day:D2}-{today.Year:D4}.DB")));
			Assert.Equal(password, CredentialMgr.RetrievePassword(DatabaseType.Suggestion));
			// No request has been queued in the reopened database, so the last request id is
			// reported as -1.
			Assert.Equal(-1, ((WQueryAgent)db.Agent).FilingRequests.GetLastRequestID());
		}

		[Fact]
		public void AnOlderSchemaIsUpgradedWhenOpened()
		{
			// SQLite does not create missing directories, and the constructor only registered this
			// path, so the folder is made here before the file is opened.
			Directory.CreateDirectory(_dbFolder);
			string path = Path.Combine(_dbFolder, "torvaRoDB3.DB");
			using (var conn = new SQLiteConnection("Data Source=" + path))
			{
				conn.Open();
				// A hand-built schema of three tables with version '2.7' stands in for an older
				// database. Opening it through the factory should raise it to 3.0 and assign a
				// GUID.
				Assert.True(conn.ExecuteNonQueryMultiple(new[]
				{
					"CREATE TABLE DATABASE_VERSION(Version nvarchar(15), VersionDate datetime, ChangePackage nvarchar(100));",
					"CREATE TABLE FILING_EMAILS(SID INTEGER PRIMARY KEY NOT NULL, RequestID int NOT NULL, EMail nvarchar(1024) NOT NULL, SearchKey nvarchar(1024) NULL);",
					"CREATE TABLE FILING_TASKS(SID INTEGER PRIMARY KEY NOT NULL, RequestID int NOT NULL, EMailID int NOT NULL, LocationID int NOT NULL, RetryCount int NULL, TaskStatus int NULL);",
					"INSERT INTO DATABASE_VERSION(Version) VALUES('2.7')"
				}));
			}

			var agent = (WQueryAgent)Open(DatabaseFactory.GetSuggestionDatabase()).Agent;

			Assert.Equal(3.0, Version(path));
			Assert.True(Guid.TryParse(agent.DatabaseInfo.GUID, out _));
		}

		[Fact]
		public void AFilingRequestIsQueuedWithItsTasksAndProfile()
		{
			WQueryAgent agent = Suggestions();

			int id = Queue(agent);

			Assert.True(id > 0);
			Assert.Equal(id, agent.FilingRequests.GetLastRequestID());
			// The request can be found from a single e-mail and location pair, here the second
			// e-mail at the second destination.
			Assert.Equal(id, agent.FilingRequests.GetRequestID("E2", "DB1!102"));
			List<IFilingTask> tasks = agent.FilingTasks.SelectAll(new List<int> { id }, 3, 100).GetTasks();
			// The tasks are sorted before comparing, so the test does not depend on the order they
			// are returned in; the four pairs are the cross product of e-mails and destinations.
			Assert.Equal(new[] { "E1/DB1!101", "E1/DB1!102", "E2/DB1!101", "E2/DB1!102" }, tasks.Select(t => t.EMailEntryId + "/" + t.LocationMoniker).OrderBy(s => s));
			Assert.All(tasks, t => Assert.True(t.StoreID == "S1" && t.FolderID == "F1" && t.FilingOptions == 3 && t.Database == "DB1" && t.RequestID == id));
			// The result is keyed by request id, and each entry lists the request's e-mails and
			// location monikers in insertion order.
			Hashtable queued = agent.FilingTasks.Select(0, 3, 10, DateTime.UtcNow.AddMinutes(-1))[id];
			Assert.Equal(new[] { "E1", "E2" }, (List<string>)queued["EMails"]);
			Assert.Equal(new[] { "DB1!101", "DB1!102" }, (List<string>)queued["Monikers"]);
			IWEnumerableProfile profile = agent.FilingRequests.GetProfileForRequest(id);
			Assert.Equal("ACME", profile.GetAttributeValueByID(WSProfileAttributeID.imProfileCustom1));
			Assert.Equal(true, profile.GetAttributeValueByID(WSProfileAttributeID.imProfileCustom25));
			Assert.Equal("private", profile.GetAttributeValueByID(WSProfileAttributeID.imProfileDefaultSecurity));
		}

		[Fact]
		public void FilingStatusIsTrackedUntilTheRequestIsDone()
		{
			WQueryAgent agent = Suggestions();
			int id = Queue(agent);
			var processed = new Hashtable { { "TaskStatus", 1 }, { "ProcessedIDs", new List<int> { id } }, { "ServerSide", 0 } };

			// Four rows are affected, one per task of the request.
			Assert.Equal(4, agent.FilingRequests.UpdateFilingStatuses(new Hashtable { { "RetryCountIDs", new List<int> { id } }, { "ServerSide", 0 } }));
			Assert.Equal(0, agent.FilingTasks.SelectAll(new List<int> { id }, 1, 100).Count);
			// Only the tasks at the tracker location DB1!102 are completed here. Each gets a
			// document id that is copied onto its tracker job.
			foreach (IFilingTask task in agent.FilingTasks.SelectAll(new List<int> { id }, 3, 100).GetTasks().Where(t => t.LocationMoniker == "DB1!102"))
			{
				task.FilingDocumentID = "DOC-" + task.EMailEntryId;
				Assert.Equal(1, agent.FilingTasks.UpdateStatus(task, 1));
				Assert.True(agent.TrackerJobs.SetDocumentIdOnTrackerJob(task.TaskID, task.FilingDocumentID));
			}
			// The two tasks at DB1!101 are still outstanding.
			Assert.Equal(2, agent.FilingTasks.SelectAll(new List<int> { id }, 3, 100).Count);
			List<ITrackerJob> jobs = agent.TrackerJobs.GetPendingTrackerRequestIds(3)[id].GetJobs();
			Assert.Equal(new[] { "DOC-E1", "DOC-E2" }, jobs.Select(j => j.DocumentId).OrderBy(d => d));
			Assert.All(jobs, j => Assert.True(j.CustomerId == "C9" && j.TrackerId == "T1" && j.ContextType == 2 && j.Umid.Length == 32));
			// The request does not count as processed while tasks remain.
			Assert.Equal(0, agent.FilingRequests.UpdateFilingStatuses(processed));

			// After the server-side update, the request still waits on its two tracker jobs. Only
			// once both are set to status 1 does the processed update report one request.
			Assert.Equal(5, agent.FilingRequests.UpdateFilingStatuses(new Hashtable { { "TaskStatus", 1 }, { "RequestID", id }, { "ServerSide", 1 } }));
			Assert.Equal(0, agent.FilingRequests.UpdateFilingStatuses(processed));
			Assert.All(jobs, j => Assert.True(agent.TrackerJobs.UpdateTrackerJobStatus(j.JobId, 1)));
			Assert.Equal(1, agent.FilingRequests.UpdateFilingStatuses(processed));
			Assert.Empty(agent.FilingTasks.Select(0, 3, 10));
			Assert.True(agent.FilingRequests.Delete(new List<int> { id }));
			// Deleting the request leaves no task findable by e-mail or search key.
			Assert.Equal(0, agent.FilingTasks.SelectByEntryIdOrSearchKey("E1", "K1", 10).Count);
		}

		[Fact]
		public void LocationsAreKeptPerMonikerAndRemoved()
		{
			WQueryAgent agent = Suggestions();
			var profile = new WProfile();
			profile.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, "private");
			profile.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, "ALICE");
			Hashtable Location(string moniker, string path, string filingTime) => new Hashtable
			{
				{ "Moniker", moniker }, { "FolderName", "Folder " + moniker }, { "FolderPath", path }, { "Database", "DB1" },
				{ "FolderID", moniker.Substring(4) }, { "LuggageTag", "db1-fidx" + moniker.Substring(4) }, { "Client", "C1" },
				{ "Matter", "M1" }, { "ClientDescription", "Client One" }, { "Profile", profile }, { "FilingTime", filingTime }
			};

			// Two new monikers add two rows. Adding DB1!201 again updates its existing row rather
			// than duplicating it, as the recent list of two shows.
			Assert.Equal(2, agent.Locations.Add(new[] { Location("DB1!201", @"\A\B", "false"), Location("DB1!202", @"\A\C", "true") }));
			Assert.Equal(1, agent.Locations.Add(new[] { Location("DB1!201", @"\A\B2", "true") }));

			Assert.Equal(new[] { "DB1!201", "DB1!202" }, agent.Locations.GetRecentLocations(5).Select(h => (string)h["Moniker"]));
			Hashtable found = agent.Locations.GetLocationByMoniker("DB1!201");
			// The owner and default security come from the author and security attributes of the
			// attached profile.
			Assert.True((string)found["FolderPath"] == @"\A\B2" && (string)found["LuggageTag"] == "DB1-FID201" && (string)found["ClientDescription"] == "Client One"
				&& (string)found["DefaultSecurity"] == "private" && (string)found["Owner"] == "ALICE");
			// Results follow the order of the requested monikers, and the unknown DB1!999 is left
			// out.
			Assert.Equal(new[] { "DB1!202", "DB1!201" }, agent.Locations.GetFolderPathsByMoniker(new[] { "DB1!202", "DB1!999", "DB1!201" }).Select(h => (string)h["Moniker"]));
			string client = null, matter = null;
			// Client and matter C1/M1 are still returned even though the moniker DB1!999 is not
			// stored.
			agent.Locations.GetClientMatter("DB1!999", @"\A\C", ref client, ref matter);
			Assert.Equal("C1/M1", client + "/" + matter);

			Assert.Equal(1, agent.Locations.Delete("DB1!201"));
			Assert.False(agent.Locations.IsLocationExist("DB1!201"));
			Assert.Equal(@"\A\C", agent.Locations.GetFolderPath("DB1!202"));
			// Only DB1!202 is left at this point, so DeleteAll reports one row.
			Assert.Equal(1, agent.Locations.DeleteAll());
			Assert.Empty(agent.Locations.GetRecentLocations(5));
		}

		[Fact]
		public void SuggestionsComeByLuggageTagThenConversationThenAddresses()
		{
			WQueryAgent agent = Suggestions();
			const string thread = "<0123456789AB0123456789abcdef0123456789abcdef>";
			agent.Locations.Add(new[]
			{
				new Hashtable { { "Moniker", "DB1!301" }, { "Database", "DB1" }, { "FolderID", "301" }, { "LuggageTag", "DB1-FID301" },
					{ "ConversationThread", thread }, { "Subject", "RE: Plan" }, { "Actors", "a@x.com;b@x.com" } },
				new Hashtable { { "Moniker", "DB1!302" }, { "Database", "DB1" }, { "FolderID", "302" }, { "LuggageTag", "DB1-FID302" },
					{ "Actors", "b@x.com c@x.com|d@x.com" } }
			});

			// The luggage tag matches regardless of case and wins over the conversation thread,
			// which points at DB1!301.
			Assert.Equal("DB1!302", agent.Locations.GetSuggestions(new Hashtable { { "LuggageTag", "db1-fid302" }, { "ConversationThread", thread } }).Single()["Moniker"]);
			// With no location for the tag, the conversation thread decides.
			Assert.Equal("DB1!301", agent.Locations.GetSuggestions(new Hashtable { { "LuggageTag", "DB1-FID999" }, { "ConversationThread", thread } }).Single()["Moniker"]);
			// Stored actors may be separated by ';', space or '|', and addresses match regardless
			// of case. DB1!302 shares both queried addresses and comes before DB1!301, which
			// shares one.
			Assert.Equal(new[] { "DB1!302", "DB1!301" }, agent.Locations.GetSuggestions(new Hashtable { { "Actors", "B@x.com;c@x.com" } }).Select(h => (string)h["Moniker"]));
			Assert.Empty(agent.Locations.GetSuggestions(new Hashtable { { "Actors", "z@x.com" } }));

			agent.Locations.Delete("DB1!301");
			// Deleting a location also removes it as a thread suggestion.
			Assert.Empty(agent.Locations.GetSuggestions(new Hashtable { { "ConversationThread", thread } }));
		}

		[Fact]
		public void MarkingRequestsAreStoredRetriedMarkedAndDeleted()
		{
			IMarkingRequestsQueryHandler requests = Wcs().MarkingRequests;
			var request = new Hashtable
			{
				{ "StoreEntryId", "S1" }, { "FolderEntryId", "F1" }, { "MessageEntryId", "M1" }, { "WorkServerName", "srv" },
				{ "WorkDatabaseName", "DB1" }, { "WorkFolderId", "401" }, { "DocumentId", "DOC1" }, { "FilingDate", new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc) },
				{ "FilingLocation", "DB1!401" }, { "FilingFolder", @"\A" }, { "FilingStatus", "Filed" }, { "FilingStatusCode", 0 },
				{ "DeleteAfterFiling", 1 }, { "RequestStatus", DayOfWeek.Sunday }
			};
			var search = new Hashtable { { "StoreEntryId", "S1" }, { "FolderEntryId", "F1" }, { "WorkServerName", "srv" }, { "WorkDatabaseName", "DB1" } };

			long id = requests.Add(request);
			Assert.True(id > 0);
			// Adding the same request a second time is refused with -1.
			Assert.Equal(-1, requests.Add(request));
			Assert.True(requests.UpdateRetryCount(new List<long> { id }));
			Assert.True(requests.MarkForDeletion(new List<long> { id }));
			Hashtable stored = requests.Select(search).Single();
			// The filing date is stored as a "yyyy-MM-dd HH:mm:ss" string in UTC as given.
			Assert.True((long)stored["REQUEST_ID"] == id && (string)stored["DocumentId"] == "DOC1" && (string)stored["FilingDate"] == "2024-05-06 07:08:09"
				&& (long)stored["RetryCount"] == 3 && (long)stored["RequestStatus"] == 1 && (long)stored["DeleteAfterFiling"] == 1);

			Assert.True(requests.Delete(new List<long> { id }));
			Assert.Empty(requests.Select(search));
		}

		[Fact]
		public void AnUpdateWithoutAFolderRequestIdLeavesTheFirstRequestAlone()
		{
			IFolderInfo folders = Suggestions().FolderInfo;
			int id = folders.InsertFolderInfo(new CFolderInfo { m_sOutlookFolderEntryID = "F1", m_sStoreEntryID = "S1", m_sWorkFolderID = "401" });

			// Without a folder request id the update is refused, and the row stays selectable
			// under its original status.
			Assert.False(folders.UpdateFolderInfo(new Hashtable { { "TaskStatus", 2 } }));
			Assert.Equal(id, folders.GetFoldersRequests(new Hashtable { { "TaskStatus", 0 }, { "RetryCount", 3 } }).Single().m_nRequestID);
		}

		[Fact]
		public void AddingSeveralMarkingRequestsCountsThem()
		{
			Hashtable Request(string message) => new Hashtable { { "StoreEntryId", "S" }, { "FolderEntryId", "F" }, { "MessageEntryId", message }, { "WorkServerName", "srv" }, { "WorkDatabaseName", "DB1" } };

			Assert.Equal(2, Wcs().MarkingRequests.Add(new List<Hashtable> { Request("M1"), Request("M2") }));
		}

		/// <summary>A reader keeps the commit from getting its lock, so nothing is stored and nothing may be counted.</summary>
		[Fact]
		public void MarkingRequestsWhoseCommitFailsAreNotCounted()
		{
			var wcs = Open(DatabaseFactory.GetWCSDatabase());
			// A second handler on the same file whose connection string sets a one-second default
			// timeout, so its commit gives up quickly. It is added to the cleanup list.
			var handler = ConnectionHandler.GetInstance(new SQLiteConnection("Data Source=" + wcs.DBFilePath + "; Default Timeout=1"));
			_open.Add(handler);
			var other = new SQLiteConnection("Data Source=" + wcs.DBFilePath);
			other.Open();
			SQLiteCommand read = other.CreateCommand();
			read.CommandText = "SELECT name FROM sqlite_master";
			// The reader is left open on purpose; its read lock on the file is what blocks the
			// handler's commit.
			SQLiteDataReader reading = read.ExecuteReader();
			Assert.True(reading.Read());

			int added = HandlerMarkingRequests.GetInstance(handler).Add(new List<Hashtable> { new Hashtable { { "StoreEntryId", "S" }, { "FolderEntryId", "F" }, { "MessageEntryId", "M" }, { "WorkServerName", "srv" }, { "WorkDatabaseName", "DB1" } } });
			// The reader and connection are closed before the check so that the count below can be
			// read.
			reading.Dispose();
			other.Dispose();

			var search = new Hashtable { { "StoreEntryId", "S" }, { "FolderEntryId", "F" }, { "WorkServerName", "srv" }, { "WorkDatabaseName", "DB1" } };
			// Whatever Add returned must match the rows that were actually stored.
			Assert.Equal(((WCSQueryAgent)wcs.Agent).MarkingRequests.Select(search).Count, added);
		}

		[Fact]
		public void MailboxSyncBacklogAndCatchUpKeepTheirEntries()
		{
			WCSQueryAgent agent = Wcs();
			IWMailboxSyncBacklog backlog = agent.WMailboxSyncBackLog;
			IWMailboxSyncCatchUp catchup = agent.WMailboxSyncCatchup;
			var sent = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			WEmailFilingProfile Doc(string id) => new WEmailFilingProfile { Database = "DB1", ID = id, Subject = "Plan " + id, From = new[] { "a@x.com" }, SentDate = sent, CreateDate = sent };

			Assert.True(backlog.Add("srv", new IWEmailProfile[] { Doc("D1"), Doc("D2") }));
			// The server and database names match regardless of case.
			IWEmailProfile[] batch = backlog.Select("SRV", "db1", 10);
			Assert.True(batch.Length == 2 && batch[0].ID == "D1" && batch[0].Subject == "Plan D1" && batch[0].From.Single() == "a@x.com" && batch[0].SentDate == sent);
			backlog.UpdateRetryCount("srv", new IWEmailProfile[] { Doc("D1") });
			// Removing entry 1 takes D1 out, which leaves D2.
			backlog.Remove(1);
			Assert.Equal("D2", backlog.Select("srv", "DB1", 10).Single().ID);
			backlog.Remove("srv", new IWEmailProfile[] { Doc("D2") });
			Assert.Equal(0, backlog.Count);

			Assert.True(catchup.Add("srv", "DB1", sent, sent.AddDays(2)));
			// Item1 is the entry's id, used by Update and Remove; Item3 is the end of the range.
			Tuple<int, DateTime, DateTime> range = catchup.Select("srv", "DB1");
			Assert.True(catchup.Update(range.Item1, sent, sent.AddDays(1)));
			Assert.Equal(sent.AddDays(1), catchup.Select("srv", "DB1").Item3);
			catchup.Remove(range.Item1);
			Assert.Null(catchup.Select("srv", "DB1"));
		}

		[Fact]
		public void AMissingReadOnlyDatabaseIsNotCreated()
		{
			// Not opened through Open, because Initialize is expected to fail here. It is still
			// added to the cleanup list.
			var db = DatabaseFactory.GetSuggestionDatabaseReadOnly();
			_open.Add(db);

			Assert.False(db.Initialize());
			Assert.Null(db.Agent);
			Assert.False(File.Exists(Path.Combine(_dbFolder, "torvaRoDB3.DB")));
		}

		[Fact]
		public void AWriteWaitsForALockedDatabase()
		{
			var wcs = Open(DatabaseFactory.GetWCSDatabase());
			IMarkingRequestsQueryHandler requests = ((WCSQueryAgent)wcs.Agent).MarkingRequests;
			var other = new SQLiteConnection("Data Source=" + wcs.DBFilePath);
			other.Open();
			// The uncommitted delete holds the write lock. The helper thread commits after about a
			// second, so Add has to wait for it rather than fail.
			SQLiteTransaction exclusive = other.BeginTransaction();
			other.ExecuteNonQuery("DELETE FROM MAILBOXSYNC_CATCHUP");
			var release = new Thread(() => { Thread.Sleep(1000); exclusive.Commit(); other.Dispose(); });
			var waited = System.Diagnostics.Stopwatch.StartNew();
			release.Start();

			int id = requests.Add(new Hashtable { { "StoreEntryId", "S" }, { "FolderEntryId", "F" }, { "MessageEntryId", "M" }, { "WorkServerName", "srv" }, { "WorkDatabaseName", "DB1" } });

			release.Join();
			// 900 ms rather than 1000 allows for timer slack between the stopwatch and the helper
			// thread's sleep.
			Assert.True(id > 0 && waited.ElapsedMilliseconds >= 900);
		}

		[Fact]
		public void BadInputIsRefusedWithoutWritingAnything()
		{
			WQueryAgent agent = Suggestions();
			var emails = new[] { new Hashtable { { "EMail", "E1" } } };

			// A request without destinations is refused.
			Assert.Equal(-1, agent.FilingRequests.Add(new Hashtable { { "ServerName", "srv" } }, emails, null));
			Assert.Equal(-1, agent.FilingRequests.Add(new Hashtable { { "FolderInfo_SID", "x" }, { "Destinations", new List<Hashtable>() } }, emails, null));
			// Neither refused request left a row behind.
			Assert.Equal(-1, agent.FilingRequests.GetLastRequestID());
			// A marking request with a non-numeric status code and no folder entry id is refused
			// with -1.
			Assert.Equal(-1, Wcs().MarkingRequests.Add(new Hashtable { { "StoreEntryId", "S" }, { "MessageEntryId", "M" }, { "FilingStatusCode", "x" } }));
			Assert.Empty(agent.Locations.GetSuggestions(new Hashtable()));
		}
	}
}
