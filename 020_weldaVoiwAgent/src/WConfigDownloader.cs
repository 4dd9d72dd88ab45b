/*
 * Downloads configuration files for one server through its REST client. When GetSettingFilesInfo
 * returns 0 with a non-empty list, the email-template and office-config subsets go to their
 * downloaders. Otherwise the home-server folder creator runs with whatever list came back, which
 * can be null. The constructor only stores the client and display name for ExecuteDownload.
 */
using System;

using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
	public class WConfigDownloader
	{
		public WConfigDownloader(IiClientV2 restService, string serverDisplayName)
		{
			_restService = restService;
			_serverDisplayName = serverDisplayName;
		}

		public void ExecuteDownload()
		{
			Log.TraceEnter();

			string errMsg = null;

			// get the config file list on server
			if (_restService.GetSettingFilesInfo("", out IWConfigFileInfos configFileInfos, ref errMsg) == 0 &&
			    configFileInfos != null && configFileInfos.Count > 0)
			{
				// download email template
				Log.Debug("Download email templates");
				DownloadConfigs(WEmailTemplateDownload.GetInstance(_restService, _serverDisplayName, true),
					configFileInfos.FilterByCategory(ConfigFileCategory.EmailTemplate));

				// download office integration configs
				Log.Debug("Download office integration config");
				DownloadConfigs(WOfficeIntegrationConfigDownload.GetInstance(_restService, true),
					configFileInfos.FilterByCategory(ConfigFileCategory.OfficeConfig));
			}
			else
			{
				// create HomeServer folder
				Log.Debug("Create or update HomeServer folder");
				DownloadConfigs(WHomeServerConfigCreate.GetInstance(_restService), configFileInfos);
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Publishes any exception from the downloader instead of rethrowing, so a failure in the
		/// email step does not stop the office step.
		/// </summary>
		private static void DownloadConfigs(IWConfigDownload downloader, IWConfigFileInfos fileInfos)
		{
			try
			{
				downloader.ExecuteDownload(fileInfos);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Unknown, e, e.Message);
			}
		}

		private readonly IiClientV2 _restService;
		private readonly string _serverDisplayName;
	}
}
