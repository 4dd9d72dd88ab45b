/*
 * Works out what kind of document an open Office file is by running checks in a fixed order:
 * coauthored document, local file with a profile, Ngc file, mail properties, and finally a drive
 * document. Each answer is stored in a static cache keyed by the lower-cased path. All public
 * GetFileType overloads funnel into the private one. GetDocumentOnlineObject resolves the backing
 * document object in a similar order, stops at the first match, and does not use the cache.
 */
using System;
using System.Collections.Generic;
using weldaVo;
using weldaVo.IWInterfaces;
using IAddinInterface = Com.weldaVo.IWAddinInterfaces;
using iwObjects = weldaVo.iwObjects;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Utilities;


namespace Com.weldaVo.WorkOfficeAddIn
{
	public static class OfficeFileInspector
	{
		/// <summary>
		/// Shared by every caller for the life of the process. Keys are lower-cased full paths.
		/// Entries are only ever overwritten here; the one exception is a Temporary entry, which is
		/// removed once the file shows up in the recent list.
		/// </summary>
		static Dictionary<string, EnumFileType> _inspectedFiles = new Dictionary<string, EnumFileType>();


		public static EnumFileType GetFileType(object oApp, object oDocument, string fullFileName)
		{
			// Discards every out value, and may answer from the cache.
			return GetFileType(oApp, oDocument, fullFileName, false, out _, out _, out _, out _);
		}

		public static EnumFileType GetFileType(object oApp, object oDocument, string fullFileName,
				out string database, out IWDocument wdoc, out IWDriveDocument driveDoc, out IWNgcFile ngcFile)
		{
			// Passing getDatabase as true skips the cache read, so the file is always re-inspected
			// and database can be filled. The result is still written back to the cache.
			return GetFileType(oApp, oDocument, fullFileName, true, out database, out wdoc, out driveDoc, out ngcFile);
		}

		public static EnumFileType GetFileType(object oApp, object oDocument, string fullFileName,
				out IWDocument wDoc, out IWDriveDocument driveDoc, out IWNgcFile ngcFile)
		{
			string unused;
			return GetFileType(oApp, oDocument, fullFileName, false, out unused, out wDoc, out driveDoc, out ngcFile);
		}

		private static EnumFileType GetFileType(object oApp, object oDocument, string fullFileName, bool getDatabase,
				out string database, out IWDocument wDoc, out IWDriveDocument driveDoc, out IWNgcFile ngcFile)
		{
			Log.TraceEnter();

			// The outs are assigned first so that every early return and the exception path leave
			// them defined.
			database = string.Empty;
			wDoc = null;
			driveDoc = null;
			ngcFile = null;

			EnumFileType fileType = EnumFileType.Unknown;

			try
			{
				if (oApp == null || oDocument == null || string.IsNullOrWhiteSpace(fullFileName))
				{
					Log.Debug("null argument, abort");
					Log.TraceExit(fileType.ToString());
					return fileType;
				}

				// Lower-casing lets paths that differ only in case share one cache entry.
				string lookupKey = fullFileName.ToLowerInvariant();

				// Checked before the cache, and never cached itself.
				if(lookupKey.EndsWith(".tmp"))
				{
					Log.Debug("xxx.tmp file, ignored");
					Log.TraceExit(fileType.ToString());
					return EnumFileType.Temporary;
				}			

				if (!getDatabase && _inspectedFiles.ContainsKey(lookupKey))
				{
					Log.Debug("found in cache");
					fileType = _inspectedFiles[lookupKey];

					// The outs are not cached, so driveDoc is rebuilt on each hit. A cached
					// Unknown is upgraded to Drive, and re-cached, once the factory recognizes the
					// path.
					if (fileType == EnumFileType.Drive || fileType == EnumFileType.Unknown)
					{
						driveDoc = iwObjects.WGlobals.DriveDocumentFactory.CreateDocumentByFilePath(fullFileName);
						if (driveDoc != null && fileType == EnumFileType.Unknown)
						{
							fileType = EnumFileType.Drive;
							_inspectedFiles[lookupKey] = fileType;
						}
					}
					else if (fileType == EnumFileType.NgcFile)
					{
						if (NgcUtility.IsNgcFile(fullFileName, out ngcFile))
							_inspectedFiles[lookupKey] = fileType;
					}

					// A cached Temporary file that now appears in the recent documents is dropped
					// from the cache and falls through to full inspection. fileType stays
					// Temporary, which is why the later checks accept Temporary as well as
					// Unknown. Every other cached type returns here.
					if (fileType == EnumFileType.Temporary && WDocumentManager.IsDocumentInRecent(null, fullFileName))
					{
						_inspectedFiles.Remove(lookupKey);
					}
					else
					{
						Log.TraceExit(fileType.ToString());
						return fileType;
					}
				}

				iwObjects.WCoauthoredDocument codoc = new iwObjects.WCoauthoredDocument(fullFileName);
				if (codoc.IsValid)
				{
					if (getDatabase)
						database = codoc.DatabaseName;

					fileType = EnumFileType.SharePointCoauthoredDocument;
				}

				// This branch is reached when the file was neither coauthored nor resolved from
				// the cache.
				if (fileType == EnumFileType.Unknown || fileType == EnumFileType.Temporary)
				{
					if (FileUtil.FileExists(fullFileName) == 1)
					{
						wDoc = WDocProfileManager.GetWDocumentFromPath(fullFileName);

						if (wDoc != null)
						{
							if (getDatabase)
								database = wDoc.Database;

							fileType = WPortableManager.IsPortableDocument(wDoc) ?
										EnumFileType.Offline : EnumFileType.Online;
						}
						else if(fileType == EnumFileType.Unknown && FileUtil.FileSize(fullFileName) > 0)
						{
							fileType = EnumFileType.Temporary;
						}	
					}
				}

				if (fileType == EnumFileType.Unknown)
				{
					if (NgcUtility.IsNgcFile(fullFileName, out ngcFile))
					{
						// The read-only flag is taken from the Office application's view of the
						// document.
						ngcFile.ReadOnly = BaseOfficeAppPatcher.IsDocumentReadOnly(oApp, oDocument);
						wDoc = ngcFile.GetWDocument();
						fileType = EnumFileType.NgcFile;
					}
				}

				if (fileType == EnumFileType.Unknown || fileType == EnumFileType.Temporary)
				{
					// check for email
					string documentCustomXmlParts = BaseOfficeAppPatcher.GetWMailFileProperties(oApp, oDocument, iwObjects.WServerMgr.Instance.PreferredServer?.LoginUser?.email);
					if (!string.IsNullOrEmpty(documentCustomXmlParts))
					{
						if (getDatabase)
						{
							IWMailFileProperties mailFileProperties = iwObjects.WMailFileProperties.FromXml(documentCustomXmlParts);
							database = mailFileProperties.Database;
						}

						fileType = EnumFileType.SmartDocument;
					}
				}

				// Trying the file as a drive document is the last fallback, and it applies only to
				// files still marked Temporary.
				if (fileType == EnumFileType.Temporary)
				{
					driveDoc = iwObjects.WGlobals.DriveDocumentFactory.CreateDocumentByFilePath(fullFileName);
					if (driveDoc != null)
					{
						fileType = EnumFileType.Drive;
					}
				}

				// Every outcome is cached, including Unknown. If an exception is thrown, caching
				// is skipped and the type reached so far is returned.
				_inspectedFiles[lookupKey] = fileType;
			}
			catch (Exception ex)
			{
				iwObjects.WProdCloudLog.PublishException(ExceptionType.Critical, ex, "unexpected error in OfficeFileInspector::GetFileType");
			}

			Log.TraceExit(fileType.ToString());
			return fileType;
		}

		/// <summary>
		/// Tries, in order: Ngc file, coauthored document, the command manager's path lookup, then
		/// mail properties. findDone stops the search at the first branch that applies. Returns
		/// null on missing arguments, when nothing matches, or on an exception.
		/// </summary>
		public static IWObject GetDocumentOnlineObject(object oApp, object oDocument, string fullFileName, CommandsManager cmdMgr)
		{
			Log.TraceEnter();

			IWObject returnValue = null;
			try
			{
				if (oApp == null || oDocument == null || string.IsNullOrWhiteSpace(fullFileName) || cmdMgr == null)
				{
					Log.Debug("null argument, abort");
					Log.TraceExit();
					return returnValue;
				}

				bool findDone = false;

				IWNgcFile ngcFile;
				if (NgcUtility.IsNgcFile(fullFileName, out ngcFile))
				{
					returnValue = ngcFile.GetWDocument();
					findDone = true;
				}

				IWDocument wDoc;

				if (!findDone && iwObjects.WCoauthoredDocument.IsCoauthoredDocument(fullFileName))
				{
					IWWeldaVoServer server = WDocumentManager.GetPartialDocumentInfoFromID(new iwObjects.WCoauthoredDocument(fullFileName).GetWObject().ID)?.Server;

					if (server != null)
					{
						returnValue = VelveMexDocument.GetCoauthoredDocument(fullFileName, server, "imPortable");
					}

					// findDone is set even when no server was found, so a coauthored path returns
					// null instead of trying the later lookups.
					findDone = true;
				}

				if (!findDone)
				{
					wDoc = cmdMgr.GetWDocumentByPath(fullFileName, true);
					// A virtual document is not accepted, so the search goes on to the
					// mail-property check.
					if (wDoc != null && !wDoc.IsVirtual)
					{
						findDone = true;
						returnValue = wDoc;
					}
				}

				if (!findDone)
				{
					// check for email
					string documentCustomXmlParts = BaseOfficeAppPatcher.GetWMailFileProperties(oApp, oDocument, iwObjects.WServerMgr.Instance.PreferredServer?.LoginUser?.email);
					if (!string.IsNullOrEmpty(documentCustomXmlParts))
					{
						IWMailFileProperties mailFileProperties = iwObjects.WMailFileProperties.FromXml(documentCustomXmlParts);
						if (mailFileProperties != null)
						{
							returnValue = new iwObjects.WObject(mailFileProperties.Database, mailFileProperties.DocumentId);
						}
					}
				}
			}
			catch (Exception ex)
			{
				iwObjects.WProdCloudLog.PublishException(ExceptionType.Critical, ex, "unexpected error in OfficeFileInspector::GetDocumentID");
			}

			Log.TraceExit(returnValue?.ID);
			return returnValue;
		}
	}
}
