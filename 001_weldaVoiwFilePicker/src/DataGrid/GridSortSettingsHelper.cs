/*
 * Stores each grid's column sort list in one indented JSON dictionary, kept in a file under the
 * user's local application data folder, and supplies default one-column sorts for known grid keys.
 * Load and Save each read or write the whole file, so callers load, change one key and write
 * everything back. Both methods catch and log any exception, and Load then returns an empty
 * dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using Newtonsoft.Json;
using Log = weldaVo.Utilities.Log;
using System;
using System.ComponentModel;

namespace weldaVo.iwFilePicker.DataGrid
{
    public static class GridSortSettingsHelper
    {
        private const string GRID_SETTINGS_FILE_NAME = "DataGridSortSettings.json";

        /// <summary>
        /// Keyed by each type's full name from Type.ToString, so a default applies only to a grid
        /// whose SettingsKey or Name equals that string; for example, the
        /// CFilePickerRecentDocuments key sorts by ACTIVITYDATE descending.
        /// </summary>
        public static readonly Dictionary<string, ColumnSortInfo> DefaultColumnSortingRules = new Dictionary<string, ColumnSortInfo>()
        {
            { typeof(CFilePickerRecentDocuments).ToString(), new ColumnSortInfo() {PropertyName = "ACTIVITYDATE", Direction = ListSortDirection.Descending} },
            { typeof(weldaVo.iwFilePicker.DataService.CFilePickerRecentFolders).ToString(), new ColumnSortInfo() {PropertyName = "ACTIVITYDATE", Direction = ListSortDirection.Descending} },
            { typeof(CFilePickerRecentWorkSpaces).ToString(), new ColumnSortInfo() {PropertyName = "ACTIVITYDATE", Direction = ListSortDirection.Descending} },
            { typeof(CFilePickerMyMatters).ToString(), new ColumnSortInfo() {PropertyName = "ORDEREDIMAGEKEY", Direction = ListSortDirection.Ascending} },
            { typeof(weldaVo.iwFilePicker.DataService.FilePickerRecentClients).ToString(), new ColumnSortInfo() {PropertyName = "ACTIVITYDATE", Direction = ListSortDirection.Descending} },
            { typeof(CFilePickerMyFavorites).ToString(), new ColumnSortInfo() {PropertyName = "NAME", Direction = ListSortDirection.Ascending} },
            { typeof(FilePickerRecentEmails).ToString(), new ColumnSortInfo() {PropertyName = "CREATEDATE", Direction = ListSortDirection.Descending} },
            { typeof(CFilePickerMyFiledEMails).ToString(), new ColumnSortInfo() {PropertyName = "RECEIVED", Direction = ListSortDirection.Descending} },
        };

        public static Dictionary<string, List<ColumnSortInfo>> Load()
        {
            Log.TraceEnter();
            try
            {
                var storagePath = GetStoragePath();
                // A missing file is the normal first-run case and yields an empty dictionary
                // rather than an error.
                if (!File.Exists(storagePath))
                {
                    Log.TraceExit("File does not exist.");
                    return new Dictionary<string, List<ColumnSortInfo>>();
                }
                var json = File.ReadAllText(storagePath);
                // Deserializing JSON that holds null gives null, which is replaced by an empty
                // dictionary so callers can index the result.
                var settings = JsonConvert.DeserializeObject<Dictionary<string, List<ColumnSortInfo>>>(json)
                               ?? new Dictionary<string, List<ColumnSortInfo>>();
                Log.TraceExit($"{settings.Count} settings retrieved.");
                return settings;
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
                Log.TraceExit();
                return new Dictionary<string, List<ColumnSortInfo>>();
            }
        }
        public static void Save(Dictionary<string, List<ColumnSortInfo>> settings)
        {
            Log.TraceEnter();
            try
            {
                var path = GetStoragePath();
                var json = JsonConvert.SerializeObject(settings, Formatting.Indented);
                // WriteAllText replaces the whole file; an I/O failure is logged by the catch
                // below, and this save is lost.
                File.WriteAllText(path, json);
            }
            catch (Exception exc)
            {
                Log.Error(exc.Message, exc);
            }
            Log.TraceExit();
        }
        private static string GetStoragePath()
        {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Windows path APIs accept the forward slashes in the relative part; the result is one
            // fixed file per user, shared by all grids.
            var configDirectory = Path.Combine(localAppData, "weldaVo/Work/Configs");
            return Path.Combine(configDirectory, GRID_SETTINGS_FILE_NAME);
        }
    }
}
