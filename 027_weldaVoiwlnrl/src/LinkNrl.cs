/*
 * Reads an NRL link file and turns it into a link target. Parse reads the first 1024 bytes,
 * detects their encoding, and takes the first line as the server and the following line as the
 * object moniker. ParseMoniker splits the moniker, asks the translator for the current location,
 * records a document or folder target and picks the command that opens it. ParseIniSections then
 * reads the same file as INI for the latest-version flag and custom properties. An unresolved
 * document is marked partially parsed, and NrlHandler later runs its profile searches and applies
 * the match through ReplaceLinkTarget.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Link;
namespace weldaVo.iwlnrl
{
	/// <summary>
	/// VF 45335, doc number can be 1-2-3 style
	/// PDMCLOUD-29095, support translation of NRL links
	/// </summary>
	public class LinkNrl : LinkBase
	{
		/// <summary>
		/// Type names of the commands chosen in ParseMoniker; NrlHandler.ParseLink copies the
		/// choice into the command line arguments when no type was given there.
		/// </summary>
		protected const string FILE_OPEN_COMMAND = "weldaVo.iwCommands.WShellFileOpenCmd";
		protected const string FILE_OPEN_PROTECTED_COMMAND = "weldaVo.iwCommands.WProtectedFileOpenCmd";
		protected const string FOLDER_OPEN_COMMAND = "weldaVo.iwCommands.WFolderOpenCmd";

		/// <summary>
		/// Selects the protected open command for document links only; folder links ignore it.
		/// </summary>
		protected bool ProtectedByDefault { get; set; }
		/// <summary>
		/// Set only when the translator returns an unresolved document result; ProfileSearches and
		/// ProfileSearchDatabase are filled at the same time.
		/// </summary>
		public bool PartiallyParsed { get; protected set; }
		public Dictionary<WSProfileAttributeID, string>[] ProfileSearches { get; protected set; }
		public string ProfileSearchDatabase { get; protected set; }

		#region LinkNrl constructor

		/// <summary>
		/// test hook
		/// </summary>
		public static Func<bool, LinkBase> CreateInstance { get; set; } = (bool protectedByDefault) => {
			// NrlHandler.ParseLink calls this with the command line value, which is true unless
			// /EDIT was passed.
			return new LinkNrl() { ProtectedByDefault = protectedByDefault };
		};

		#endregion

		/// <summary>
		/// Parse the nrl file to get link target information
		/// </summary>
		public override bool Parse(string input)
		{
			string resourceID = string.Empty;
			// 2013/03/12--PDMWEB-388: NRL files and codepage
			// Peek the 1st few bytes to see what encoding weldaVo Work used to generate the NRL file
			using (IfVelveMexFileStream fileStream = VelveMexFileStream.Open(input, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				// Only this first block is read; bytes past what Read returned stay zero and are
				// removed later by TrimEnd('\0').
				byte[] utfBytes = new byte[1024];
				// GetEncoding inspects at least the first three bytes, so shorter files are
				// rejected here.
				if (fileStream.Read(utfBytes, 0, 1024) < 3)
				{
					Log.Error($"nrl parser encountered invalid file content in {input}");
					return false;
				}
				int offset;
				var encoding = GetEncoding(utfBytes, out offset);

				// get server and id information, take account of encoding issue
				string content = encoding.GetString(utfBytes, offset, utfBytes.Length - offset);
				char[] lineBreaksOrReturn = new char[] { '\r', '\n' };
				int lineBreakOrReturn = content.IndexOfAny(lineBreaksOrReturn);
				if (lineBreakOrReturn != -1)
				{
					// server name
					Server = content.Substring(0, lineBreakOrReturn).Trim();
					int lineBreakOrReturn2 = content.IndexOfAny(lineBreaksOrReturn, lineBreakOrReturn + 1);
					if (lineBreakOrReturn2 != -1)
					{
						// How do we check if the common character is a separator?  Should never have two consecutive separators?
						if ((lineBreakOrReturn2 - lineBreakOrReturn) <= 1)
						{
							lineBreakOrReturn2 = content.IndexOfAny(lineBreaksOrReturn, lineBreakOrReturn2 + 1);
						}
					}
					// No further break means the moniker runs to the end of the decoded block.
					if (lineBreakOrReturn2 == -1)
					{
						resourceID = content.Substring(lineBreakOrReturn + 1).TrimEnd('\0').Trim();
					}
					else
					{
						resourceID = content.Substring(lineBreakOrReturn + 1, lineBreakOrReturn2 - lineBreakOrReturn - 1).TrimEnd('\0').Trim();
					}
				}
			}
			// Missing server or moniker returns false, but a malformed moniker makes ParseMoniker
			// throw instead.
			if (string.IsNullOrEmpty(Server))
			{
				Log.Error($"server name is missing in nrl file {input}");
				return false;
			}
			if (string.IsNullOrEmpty(resourceID))
			{
				Log.Error($"object moniker is missing in nrl file {input}");
				return false;
			}

			// parse object moniker
			ParseMoniker(resourceID);

			// retrieve command line and parameters from file
			return ParseIniSections(input);
		}

		/// <summary>
		/// Picks the encoding from the leading byte order mark and returns its length in offset so
		/// the caller can skip it; with no recognized mark the bytes are read as ASCII from offset
		/// 0.
		/// </summary>
		Encoding GetEncoding(byte[] bom, out int offset)
		{
			//Read the BOM
			if (bom[0] == 43 && bom[1] == 47 && bom[2] == 118)
			{
				offset = 3;
				return Encoding.UTF7;
			} else if (bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF)
			{
				offset = 3;
				return Encoding.UTF8;
			} else if (bom[0] == 0xFF && bom[1] == 0xFE)
			{
				offset = 2;
				return Encoding.Unicode; //UTF-16LE
			} else if (bom[0] == 0xFE && bom[1] == 0xFF)
			{
				offset = 2;
				return Encoding.BigEndianUnicode; //UTF-16BE
			} else if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xFE && bom[3] == 0xFF)
			{
				offset = 4;
				return Encoding.UTF32;
			} else
			{
				offset = 0;
				return Encoding.ASCII;
			}
		}

		/// <summary>
		/// read the latest version flag and custom properties from the ini sections of the nrl file
		/// </summary>
		/// <param name="input"></param>
		protected virtual bool ParseIniSections(string input)
		{
			IniFile ini = IniFile.CreateInstance();
			ini.Path = input;
			string[] sections = ini.IniReadSections();
			// A file with no INI sections is still a valid link; nothing is added.
			if (null == sections)
			{
				return true;
			}
			foreach (var section in sections)
			{
				if (!string.IsNullOrEmpty(section))
				{
					string[] keys = ini.IniReadKeys(section);
					if (null != keys)
					{
						foreach (var key in keys)
						{
							if (!string.IsNullOrEmpty(key))
							{
								string value = ini.IniReadValue(section, key);
								// Section and key compare case-insensitively; "Y" in any case sets
								// 1 and any other value sets 0, which NrlHandler.ParseLink then
								// turns into -1.
								if (string.Compare(section, "version", StringComparison.OrdinalIgnoreCase) == 0 &&
									string.Compare(key, "latest", StringComparison.OrdinalIgnoreCase) == 0)
								{
									AlwaysLatestVersion = (string.Compare(value, "Y", StringComparison.OrdinalIgnoreCase) == 0) ? 1 : 0;
								}
								else
								{
									// Every other key is stored as "section.key"; the dot keeps
									// these names apart from the "param" property ParseMoniker
									// adds for folders.
									CustomProperties.Add($"{section}.{key}", value);
								}
							}
						}
					}
				}
			}
			return true;
		}

		protected virtual void ParseMoniker(string moniker)
		{
			Log.TraceEnter();
			if (string.IsNullOrEmpty(moniker))
				throw new ArgumentNullException("moniker", "missing moniker");
			if (!moniker.StartsWith("!nrtdms:", StringComparison.InvariantCultureIgnoreCase))
				throw new ArgumentOutOfRangeException("moniker", "invalid moniker");
			string session = string.Empty;
			string db = string.Empty;
			string docId = string.Empty;
			string docVer = string.Empty;
			string folderId = string.Empty;
			// Each '!' segment is matched by its lowercased prefix; a later segment of the same
			// kind overwrites an earlier one, and unknown segments are ignored.
			foreach (var each in moniker.Split('!'))
			{
				if (!string.IsNullOrEmpty(each))
				{
					string lowerName = each.ToLowerInvariant();
					if (lowerName.StartsWith("session:"))
					{
						string[] sessions = each.Split(':');
						// Every entry must split into exactly three colon-separated parts and only
						// the middle one is used, e.g. "database:DB:x" gives "DB".
						if (sessions.Length != 3)
							throw new ArgumentOutOfRangeException($"invalid session entry in moniker {moniker}");
						session = sessions[1];
					}
					else if (lowerName.StartsWith("database:"))
					{
						string[] database = each.Split(':');
						if (database.Length != 3)
							throw new ArgumentOutOfRangeException($"invalid database entry in moniker {moniker}");
						db = database[1];
					}
					else if (lowerName.StartsWith("document:"))
					{
						string[] document = each.Split(':');
						if (document.Length != 3)
							throw new ArgumentOutOfRangeException($"invalid document entry in moniker {moniker}");
						// The middle part must hold exactly two comma-separated values, e.g.
						// "document:123,4:x" gives number 123 and version 4.
						string[] numAndVersion = document[1].Split(',');
						if (numAndVersion.Length != 2)
							throw new ArgumentOutOfRangeException($"invalid document entry in moniker {moniker}");
						docId = numAndVersion[0];
						docVer = numAndVersion[1];
					}
					else if (lowerName.StartsWith("folder:"))
					{
						string[] folder = each.Split(':');
						if (folder.Length != 3)
							throw new ArgumentOutOfRangeException($"invalid container entry in moniker {moniker}");
						string[] numAndName = folder[1].Split(',');
						if (numAndName.Length != 2)
							throw new ArgumentOutOfRangeException($"invalid container entry in moniker {moniker}");
						// Only the value after the comma is kept as the folder id.
						folderId = numAndName[1];
					}
					else if (lowerName.StartsWith("page:") || lowerName.StartsWith("tab:") || lowerName.StartsWith("documentsearchfolder:"))
					{
						string[] container = each.Split(':');
						if (container.Length != 3)
							throw new ArgumentOutOfRangeException($"invalid container entry in moniker {moniker}");
						folderId = container[1];
					}
				}
			}
			if (string.IsNullOrEmpty(session))
				throw new ArgumentOutOfRangeException($"session missing in moniker {moniker}");
			if (string.IsNullOrEmpty(db))
				throw new ArgumentOutOfRangeException($"database missing in moniker {moniker}");
			// Any folder, page, tab or search folder entry makes this a folder link even when a
			// document entry is also present.
			if (string.IsNullOrEmpty(folderId))
			{
				if (string.IsNullOrEmpty(docId))
					throw new ArgumentOutOfRangeException($"document number missing in moniker {moniker}");
				if (string.IsNullOrEmpty(docVer))
					throw new ArgumentOutOfRangeException($"document version missing in moniker {moniker}");
				var result = NrlTranslator.CreateInstance().TranslateDocument(db, docId, docVer);
				// A null result keeps the moniker's own database and number.
				if (result != null)
				{
					db = result.TargetDatabase;
					docId = result.TargetNumber.ToString();
					if (!string.IsNullOrEmpty(result.TargetServer))
					{
						Server = result.TargetServer;
					}
					// An unresolved result still yields a target from the returned database and
					// number; NrlHandler.CreateICommandContext may replace it using the stored
					// profile searches.
					if (!result.Resolved)
					{
						PartiallyParsed = true;
						ProfileSearches = result.ProfileSearches;
						ProfileSearchDatabase = result.TargetDatabase;
					}
				}
				LinkTarget = ELinkTargetType.Document;
				// The id joins database, number and version, e.g. DB, 123 and 4 give "DB!123.4".
				LinkTargetObjects.AddItem(new WObject(db, $"{db}!{docId}.{docVer}"));
				ManagedCommand = ProtectedByDefault ? FILE_OPEN_PROTECTED_COMMAND : FILE_OPEN_COMMAND;
			}
			else
			{
				var result = NrlTranslator.CreateInstance().TranslateFolder(db, folderId);
				if (result != null)
				{
					db = result.TargetDatabase;
					folderId = result.TargetNumber.ToString();
					if (!string.IsNullOrEmpty(result.TargetServer))
					{
						Server = result.TargetServer;
					}
				}
				LinkTarget = ELinkTargetType.Folder;
				// Folder ids carry no version, e.g. "DB!45"; the session reaches the command as
				// "session:<value>".
				LinkTargetObjects.AddItem(new WObject(db, $"{db}!{folderId}"));
				CustomProperties.Add("param", $"{nameof(session)}:{session}");
				ManagedCommand = FOLDER_OPEN_COMMAND;
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Swaps the single target for a document version found at run time; throws when the id is
		/// not a well-formed document version or the link holds other than one target, and leaves
		/// the list untouched when the ids already match.
		/// </summary>
		public void ReplaceLinkTarget(IWObject wObject)
		{
			if (wObject == null)
				throw new ArgumentNullException(nameof(wObject));
			if (!WObject.IsWellFormedIdString(wObject.ID, WObject.WObjectIdKind.DocumentVersion))
				throw new ArgumentOutOfRangeException(nameof(wObject), "not well formed object Id '" + wObject.ID + "'");

			if (LinkTargetObjects.Count != 1)
				throw new NotSupportedException("support single nrl link target only");

			// replace only if not equal
			if (!LinkTargetObjects.Item(0).HasSameID(wObject))
			{
				Log.Info("replace nrl link target with " + wObject.ID);
				LinkTargetObjects.Clear();
				LinkTargetObjects.AddItem(wObject);
			}
		}
	}
}
