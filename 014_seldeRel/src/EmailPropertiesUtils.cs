/*
 * Builds and reads the list of filing-location monikers stored on a message, and formats the
 * folder path shown for a filed message. Locations come from the single-value and list properties
 * and are merged in order. Each entry is trimmed, kept only if it ends in '!' followed by digits,
 * and added only once. If neither property yields a location, reading falls back to a legacy
 * custom property, and then, if configuration allows, to the folders that hold the document named
 * by the message's document ID. The file also declares small interfaces for a counted collection,
 * a progress dialog, a search-key map and a wait/signal event, plus a retrieval-mode enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using weldaVo.Utilities;
using dalveMex;

namespace seldeRel
{
	public static class EmailPropertiesUtils
	{
		public static class FilingLocationBuilder
		{
			/// <summary>
			/// Matches one or more characters, then '!', then only digits up to the end; "db!123"
			/// passes, while "db!12a" and "!123" do not.
			/// </summary>
			static Regex regExIsMoniker = new Regex(@"^.+!\d+$", RegexOptions.Compiled);

			/// <summary>
			/// Existing locations come first, then the new ones, so the earlier order is kept and
			/// duplicates are dropped. The result is written back as one comma-joined list, and the
			/// single-value property is emptied. A null message is ignored.
			/// </summary>
			public static void SetFilingLocations(Interop.MIVONOR.IMAPIExMessage oMsg, string[] sNewLocations)
			{
				if(oMsg != null)
				{
					var arLocations = new StringBuilderList();

					if(!string.IsNullOrEmpty(oMsg.FilingLocation)) //convert to FilingLocations
					{
						AddUniqueLocations(arLocations, oMsg.FilingLocation.Split( new char[]{';', ','}, StringSplitOptions.RemoveEmptyEntries ));
					}
					if(!string.IsNullOrEmpty(oMsg.FilingLocations))
					{
						AddUniqueLocations(arLocations, oMsg.FilingLocations.Split( new char[]{';', ','}, StringSplitOptions.RemoveEmptyEntries ));
					}

					if(!( sNewLocations is null || sNewLocations.Length==0 ))
					{
						foreach (string sLoc in sNewLocations)
						{
							if(!string.IsNullOrEmpty(sLoc))
							{
								Add(arLocations, sLoc);
							}
						}
					}
					Log.Debug($"SetFilingLocations - LocationsToAdd: {arLocations.ToString(',')}");
					oMsg.FilingLocations = arLocations.ToString(',');

					oMsg.FilingLocation = String.Empty; // Always clear old property
				}
			}


			/// <summary>
			/// Lowercases the whole input before splitting, so the database name returned is
			/// lowercase too.
			/// </summary>
			private static string GetFolderMonikerFromClassic(string sClassicFolderMoniker)
			{
				Log.TraceEnter();
				/* Classic - 72c2d7ab-b0ad-411d-9cd0-42af1a928ec8!database:OpenWorkspace!folder,SRV:version:276116_1:
				 * NRL     - G:\<store path>\View.7z @folder-relative-path=1!67bc15a1-c68d-48b4-be5b-6e07b852f0ba!database:OpenWorkspace!folder,SRV:version:1278611_1:
				 */

				var monikers = sClassicFolderMoniker.ToLowerInvariant().Split( new char[]{'!'}).Where(x=>!string.IsNullOrEmpty(x));
				// Only inputs with exactly three non-empty parts after splitting on '!' are
				// converted; the NRL form with its extra leading segment yields four parts and
				// returns empty here.
				if(monikers.Count() != 3)
				{
					Log.TraceExit("Does not have 3 parts" );
					return string.Empty;
				}
				string db = string.Empty; string folderid = string.Empty;
				foreach(string x in monikers)
				{
					if(x.StartsWith("database"))
					{
						string[] ar = x.Split( new char[]{':'}, StringSplitOptions.RemoveEmptyEntries );
						// Only "database:<name>" with exactly two parts sets the name;
						// "database:a:b" leaves it empty and the method returns empty.
						if(ar.Length == 2)
						{
							db = ar[1];
						}

						if(string.IsNullOrEmpty(db))
						{
							Log.TraceExit("Does not have database" );
							return string.Empty;
						}
					}

					if(x.StartsWith("folder"))
					{
						// Splitting "folder,srv:version:276116_1" on ',' and ':' gives four items;
						// the last one is the folder id.
						string[] ar = x.Split( new char[]{',', ':'}, StringSplitOptions.RemoveEmptyEntries );
						if(ar.Length == 4)
						{
							folderid = ar[3];
						}

						if(string.IsNullOrEmpty(folderid))
						{
							Log.TraceExit("Does not have folder id" );
							return string.Empty;
						}
					}
				}

				// For the classic sample in the comment above, the parts give db "openworkspace"
				// and folder id "276116_1", so this yields "openworkspace!276116_1".
				string idFormatted = db + "!" + folderid;
				Log.TraceExit(idFormatted);
				return idFormatted;
			}

			public static string[] GetFilingLocations(Interop.MIVONOR.IMAPIExMessage oMsg)
			{
				return GetFilingLocations(oMsg, null);
			}
			
			/// <summary>
			/// A null nMaxCount means no limit. Sources are tried in order: the single-value
			/// property, the list property, and then the fallbacks, which run only if both
			/// properties added nothing.
			/// </summary>
			public static string[] GetFilingLocations(Interop.MIVONOR.IMAPIExMessage oMsg, Int32? nMaxCount)
			{
				Log.TraceEnter();
				var arLocations = new StringBuilderList();

				if(oMsg != null)
				{
					if(!string.IsNullOrEmpty(oMsg.FilingLocation)) //convert to FilingLocations
					{
						Log.Debug($"Adding {nameof(oMsg.FilingLocation)} = '{oMsg.FilingLocation}'");
						AddUniqueLocations(arLocations, oMsg.FilingLocation.Split( new char[]{';', ','}, StringSplitOptions.RemoveEmptyEntries ), nMaxCount);
						Log.Debug($"Locations length is {arLocations.Length} after adding {nameof(oMsg.FilingLocation)}");
					}
					// Skips the list property entirely once the limit has already been reached by
					// the single-value property.
					if(!string.IsNullOrEmpty(oMsg.FilingLocations) && !(nMaxCount != null && arLocations.Count >= nMaxCount))
					{
						Log.Debug($"Adding {nameof(oMsg.FilingLocations)} = '{oMsg.FilingLocations}'");
						AddUniqueLocations(arLocations, oMsg.FilingLocations.Split( new char[]{';', ','}, StringSplitOptions.RemoveEmptyEntries ), nMaxCount);
						Log.Debug($"Locations length is {arLocations.Length} after adding {nameof(oMsg.FilingLocations)}");
					}

					if(arLocations.Length == 0)
					{
						object objLegacyMoniker = null;
						// A failure to read the legacy property is logged and treated as if the
						// property were absent.
						try
						{
							oMsg.GetCustomProp("FilingFolderID", Interop.MIVONOR.PropertySetId.AppFiling,Interop.MIVONOR.MAPIExDataType.PT_TSTRING, ref objLegacyMoniker );
						}
						catch(System.Exception e)
						{
							Log.Warn("Catched the exeption on getting FilingFolderID: " + e.Message);
						}

						if(objLegacyMoniker != null)
						{
							string sLegacyMoniker = objLegacyMoniker.ToString();
							if(!string.IsNullOrEmpty(sLegacyMoniker)) //convert to FilingLocations
							{
								Log.Debug($"FilingFolderID = '{sLegacyMoniker}'");
								string sOutputMoniker = GetFolderMonikerFromClassic(sLegacyMoniker);
								if(!string.IsNullOrEmpty(sOutputMoniker))
								{
									Log.Debug($"Adding folderID = '{sOutputMoniker}'");
									AddUniqueLocations(arLocations, sOutputMoniker.Split( new char[]{';', ','}, StringSplitOptions.RemoveEmptyEntries ), nMaxCount);
									Log.Debug($"Locations length is {arLocations.Length} after adding folderID");
								}
							}
						}

						// Tried only when the earlier sources still produced nothing, the
						// configuration switch is on, and a document ID exists.
						if(arLocations.Length == 0 && dalveMex.ConfigFileReader.UseFilingDocumentIDToGetFilingLocations && !string.IsNullOrEmpty(oMsg.FilingDocumentID))
						{
							Log.Debug($"FilingDocumentID = '{oMsg.FilingDocumentID}'");
							// If the ID cannot be resolved directly, it is parsed as an NRL
							// moniker instead; either route may still leave obj null.
							weldaVo.IWInterfaces.IWObject obj = (new weldaVo.iwObjects.InternalUtil()).GetPartialObjectInfoFromID(oMsg.FilingDocumentID);

							if(obj == null)
							{
								Log.Debug($"Parse nrl ID format");
								weldaVo.iwCommands.ParseNrl ParseNrl = new weldaVo.iwCommands.ParseNrl();
								ParseNrl.ParseMoniker(oMsg.FilingDocumentID);
								obj = ParseNrl.LinkObject;
							}

							if(obj != null)
							{
								Log.Debug($"Try to get the location from the document");
								weldaVo.IWInterfaces.IWWeldaVoServer iWServer = weldaVo.iwObjects.WServerMgr.Instance.Connect2DocServerByWObject(obj, null);
									
								if(iWServer != null)
								{
									object[] paths = iWServer.RestAgency.DocumentAgent.GetDocumentPath(obj);

									weldaVo.IWInterfaces.IWFolder[] folders = new weldaVo.IWInterfaces.IWFolder[]{};
									if(paths != null && paths.Length > 0)
									{
										// The result is used as a folder array itself, or else its
										// first element is taken to be the folder array.
										folders = (paths as weldaVo.IWInterfaces.IWFolder[]) ?? (weldaVo.IWInterfaces.IWFolder[])paths[0];
									}

									foreach(weldaVo.IWInterfaces.IWFolder folder in folders)
									{
										// Only entries of folder type contribute; their IDs are
										// split on ';' and ',' like the stored properties.
										if(folder.WSType == weldaVo.IWInterfaces.WSTypes.WST_FOLDER)
										{
											Log.Debug($"Adding folder = '{folder.Name}'");
											AddUniqueLocations(arLocations, folder.ID.Split( new char[]{';', ','}, StringSplitOptions.RemoveEmptyEntries ), nMaxCount);
											Log.Debug($"Locations length is {arLocations.Length} after adding folder");
										}
									}
								}
								else
								{
									Log.Warn("Cannot get the server");
								}
							}
						}
					}
					else
					{
						Log.Debug($"Locations length is {arLocations.Length}");
					}
				}

				Log.TraceExit(arLocations.ToString());
				return arLocations.ToArray();
			}

			static void AddUniqueLocations(StringBuilderList listLocations, string[]sArrLocations)
			{
				AddUniqueLocations(listLocations, sArrLocations, null);
			}

			/// <summary>
			/// The limit is checked before each entry. Because Add can reject invalid or duplicate
			/// entries, only accepted entries count toward nMaxCount.
			/// </summary>
			static void AddUniqueLocations(StringBuilderList listLocations, string[]sArrLocations, Int32? nMaxCount)
			{
				foreach (string sLocationMoniker in sArrLocations)
				{
					if(nMaxCount != null && listLocations.Count >= nMaxCount)
					{
						break;
					}
					Add(listLocations, sLocationMoniker.Trim());
				}
			}

			static void Add(StringBuilderList listLocations, string sLocationMoniker)
			{
				string sLocation = sLocationMoniker?.Trim();
				// An entry is stored only if it is non-empty after trimming, matches the moniker
				// pattern, and is not already in the list.
				if(!string.IsNullOrEmpty(sLocation) && regExIsMoniker.IsMatch(sLocation) && !listLocations.Contains(sLocation))
				{
					listLocations.Add(sLocation);
				}
			}

		} // FilingLocationBuilder

		public static class FolderPathFormatter
		{
			/// <summary>
			/// Detects a path that already ends with a count suffix, such as "DB\Inbox (+2)".
			/// </summary>
			static Regex rx = new Regex(@"^.+ \(\+\d+\)$", RegexOptions.Compiled);
				
			/// <summary>
			/// Folder path format: \\<Workspace name>\<Database name>\<Folder path> (+<number of additional folders>)
			/// sNewFolderPath param contains <Database name> part and <Folder path> part.
			/// </summary>

			public static string GetFolderPath(Interop.MIVONOR.MAPIExMessage oMessage, string sNewFolderPath)
			{
				// The message's stored folder path wins over the one passed in; the passed-in path
				// is used only when the stored one is empty.
				string sPath = !string.IsNullOrEmpty(oMessage?.FilingFolder) ? oMessage.FilingFolder : sNewFolderPath;

				if(!string.IsNullOrEmpty(sPath))
				{
					int nLocationCount = GetLocationCount(oMessage);
					if(nLocationCount > 1)
					{
						if(rx.IsMatch(sPath))
						{
							sPath = TrimExistingPath(sPath); // Trim existing ending (+number)
						}
						// With 3 locations and sPath "DB\Inbox", this gives "\\DB\Inbox (+2)" when
						// the prefix is enabled. An old suffix is stripped first, so suffixes
						// never stack.
						return new StringBuilder(GetFilingLocationPrefix(sPath)).Append(sPath).Append(" (+").Append(nLocationCount - 1).Append(")").ToString();
					}
				}

				// With one location or none, or when both paths are empty, the result is based on
				// sNewFolderPath rather than the stored path. Leading backslashes are removed so
				// the prefix is added only once.
				sNewFolderPath = sNewFolderPath?.TrimStart(new char[] {'\\'}) ?? ""; // Trim \ if exist on folder path begining
				return new StringBuilder(GetFilingLocationPrefix(sNewFolderPath)).Append(sNewFolderPath).ToString();
			}

			private static int GetLocationCount(Interop.MIVONOR.IMAPIExMessage oMsg)
			{
				return oMsg?.GetFilingLocations()?.Length ?? 0;
			}

			private static string TrimExistingPath(string sPath)
			{
				// "\\DB\Inbox (+2)" is cut before the last '(', trimmed, and its leading
				// backslashes removed, which gives "DB\Inbox".
				return sPath.Substring(0, sPath.LastIndexOf('(')).Trim().TrimStart(new char[] {'\\'});
			}

			private static string GetFilingLocationPrefix(string sPath)
			{
				// Returns "\\" only when the configuration switch is on and the path does not
				// already start with "\\"; otherwise it returns an empty string.
				return (!ConfigFileReader.UseFilingLocationPrefix || (!string.IsNullOrEmpty(sPath) && sPath.StartsWith(@"\\"))) ? "" : @"\\";
			}

		} // FolderPathFormatter

	} // EmailPropertiesUtils

	#region
	/// <summary>
	/// An enumerable sequence that also exposes its element count.
	/// </summary>
	public interface IMAPICollection<T> : IEnumerable<T>
	{
		int Count { get; }
	}
	#endregion

	#region ProgressDialog
	/// <summary>
	/// Shown against a parent window with a caption and icon, updated with an index and a total,
	/// and disposable once finished.
	/// </summary>
	public interface IProgressDialog : IDisposable
	{
		ProgressDialog Show(IntPtr parentWindow, string sCaption, FilingProgress_Images nIconIndex);
		void UpdateProgressDialog(int nIndex, int nCount);
		bool IsClosed { get; }
		void Close();
	}
	#endregion

	#region SearchKeyMap
	/// <summary>
	/// Maps a store ID and search key to an entry ID; WriteToDisk persists the entries added so
	/// far.
	/// </summary>
	public interface ISearchKeyMap
	{
		void Add(string sStoreId, string sEntryId, string sSearchKey);
		void WriteToDisk();
		string GetEntryIdFromSearchKey(string sStoreId, string sSearchKey);
	}
	#endregion

	#region IfVelveMexAutoResetEvent
	/// <summary>
	/// Offers a wait that can block with or without a millisecond timeout, plus Set and Reset to
	/// change the signal state.
	/// </summary>
	public interface IfVelveMexAutoResetEvent
	{
		bool WaitOne();
		bool WaitOne(int nMilliSeconds);
		void Set();
		void Reset();
	}
	#endregion

	#region MessageRetrievalMode
	/// <summary>
	/// Has two modes, Default and Online.
	/// </summary>
	public enum MessageRetrievalMode {Default, Online}
	#endregion
}
