using weldaVo.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using DrawingColor = System.Drawing.Color;
using DrawingImage = System.Drawing.Image;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// Provide the Icon depend on Extension.
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        /// <summary>
        /// Holds the file icons.
        /// </summary>
        private static readonly Dictionary<string, BitmapSource> FileIconCache = new Dictionary<string, BitmapSource>();

        #region IValueConverter implementation

        /// <summary>
        /// Conversion for Processor.
        /// </summary>
        /// <param name="value">File Extension.</param>
        /// <param name="targetType">not used.</param>
        /// <param name="parameter">not used.</param>
        /// <param name="culture">not used.</param>
        /// <returns>return Image.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value returns null and does not touch the cache.
            if (value == null)
                return null;

            var extension = value.ToString();
            BitmapSource imageSource;

            // The cache is keyed by the exact string, case included, so "PDF" and "pdf" are stored
            // as separate entries.
            if (ImageConverter.FileIconCache.TryGetValue(extension, out imageSource))
            {
                return imageSource;
            }
            else
            {
                // Named internal icon keys are tried first; any other value falls back to the
                // shell icon for that file extension.
                var bmp = GetWeldaVoIcons(extension) ?? FileUtil.GetIconFromFileExtension(extension);

                // A null result is cached as well, so an extension with no icon is not looked up
                // again.
                imageSource = bmp == null ? null : ImageConverter.ToBitmapSource(bmp);

                //Creating new Bitmap Instance every time
                //Generates Resource Handle leak in Windows 7 
                //Using P/invoke to dispose the Hbitmap does not remove the handle because
                //we are not able to track the pointer value being used for Hwnd->PhysicalBitmap->BitmapFramework->PhysicalBitmapSource
                //Basically CLR is very aggressive in GC. If the object is not being used and has finalizer, it will be removed immediately and pointer value cannot be got.
                //hence following piece of code would be irrelevant even if successful because its being executed before GC.
                //Need to cache the values as done in this sample https://code.msdn.microsoft.com/windowsdesktop/Icons-from-extension-using-75ce5929#content
                FileIconCache[extension] = imageSource;

                // GetHbitmap creates a new handle here that is only created so it can be deleted;
                // the handle used for the cached image comes from ToBitmapSource.
                if (bmp != null)
                    MiscUtility.DeleteObject(bmp.GetHbitmap());
                
                return imageSource;
            }

        }

        /// <summary>
        /// Conversion back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Convert Bitmap to BitmapSource.
        /// </summary>
        /// <param name="source">BitMap.</param>
        /// <returns>BitmapSource.</returns>
        private static BitmapSource ToBitmapSource(Bitmap source)
        {
            // CreateBitmapSourceFromHBitmap copies the pixels, so the returned source does not
            // depend on the Bitmap staying alive.
            IntPtr hBitmap = source.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                            hBitmap,
                                            IntPtr.Zero,
                                            Int32Rect.Empty,
                                            BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                MiscUtility.DeleteObject(hBitmap);
            }
        }

        #region Private Methods

        /// <summary>
        /// Method to get an weldavo type icon.
        /// </summary>
        /// <param name="sIMIcon">Icon String</param>
        /// <returns>Icon object</returns>
        protected static Bitmap GetWeldaVoIcons(string sIMIcon)
        {
            Bitmap iconBitmap = null;
            try
            {
                // Every internal icon is scaled to 24 by 24 pixels.
                var newSize = new System.Drawing.Size(24, 24);

                switch (sIMIcon)
                {
                    case "imFolder":
                        iconBitmap = new Bitmap(Properties.Resource.imFolderIcon, newSize);
                        break;
                    case "imWorkspace":
                        iconBitmap = new Bitmap(Properties.Resource.imWorkSpaceIcon, newSize);
                        break;
                    case "imWorkspaceShortcut":
                        // The Icon is created only to get a bitmap and is disposed straight after
                        // ToBitmap.
                        Icon wsLinkIcon = new Icon(Properties.Resource.Workspace_Link, newSize);
                        iconBitmap = wsLinkIcon.ToBitmap();
                        wsLinkIcon.Dispose();
                        break;
                    case "imCategory":
                        Icon categoryIcon = new Icon(Properties.Resource.Category_Matters, newSize);
                        iconBitmap = categoryIcon.ToBitmap();
                        categoryIcon.Dispose();
                        break;
                    case "imTab":
                        iconBitmap = new Bitmap(Properties.Resource.Tab_Folder, newSize);
                        break;
                    case "imSearch":
                        iconBitmap = new Bitmap(Properties.Resource.Search_Folder, newSize);
                        break;
                    // Declared, archived and checked-out items all share the Record image.
                    case "imDeclared":
                        iconBitmap = new Bitmap(Properties.Resource.Record, newSize);
                        break;
                    case "imArchived":
                        iconBitmap = new Bitmap(Properties.Resource.Record, newSize);
                        break;
                    case "imCheckedOut":
                        iconBitmap = new Bitmap(Properties.Resource.Record, newSize);
                        break;
                    // The folder-shortcut case leaves the bitmap null, so Convert falls back to
                    // the shell lookup for "imFolderShortcut".
                    case "imFolderShortcut":
                        break;
                }
            }
            catch (Exception)
            {
            }
            return iconBitmap;
        }

        /// <summary>
        /// Method to get the HashTable containing Key-Image information
        /// </summary>
        public static Hashtable GetFilePickerImageData()
        {
            Hashtable imageHashTable = new Hashtable();

            // NoPhoto must stay in the table, because GetFilePickerImage falls back to this key
            // for any unknown key.
            AddKeyConfigurationToHash(ref imageHashTable, "NoPhoto", "NoPhoto.png");
            AddKeyConfigurationToHash(ref imageHashTable, "imRecentFolders", "RecentDocumentFolders.png");
            AddKeyConfigurationToHash(ref imageHashTable, "imRecentDocs", "RecentDocuments.png");
            // The search-documents key uses the same image as recent documents.
            AddKeyConfigurationToHash(ref imageHashTable, "imSearchDocs", "RecentDocuments.png");
            AddKeyConfigurationToHash(ref imageHashTable, "imCheckedoutDocs", "CheckedOutDocument.png");
            AddKeyConfigurationToHash(ref imageHashTable, "imMyMatters", "MyMatters.png");
            AddKeyConfigurationToHash(ref imageHashTable, "imMatters", "RecentMatter.png");
            AddKeyConfigurationToHash(ref imageHashTable, "imClients", "RecentClients.png");
            AddKeyConfigurationToHash(ref imageHashTable, "imMyFavorites", "MyFavorites.png");

            AddKeyConfigurationToHash(ref imageHashTable, "imRecentEmailFolders", "recent_email_folders_32.png");
            AddKeyConfigurationToHash(ref imageHashTable, "imRecentEMails", "RecentEmails.png");
            AddKeyConfigurationToHash(ref imageHashTable, "imMyFiledEmails", "my_filed_emails_32.png");

            AddKeyConfigurationToHash(ref imageHashTable, "RecentDocumentsMenuImage", "recentDocuments.ico");
            AddKeyConfigurationToHash(ref imageHashTable, "CheckedoutDocumentsMenuImage", "checkedOutDoc.ico");
            AddKeyConfigurationToHash(ref imageHashTable, "RecentFoldersMenu", "recent_document_folders.ico");

            AddKeyConfigurationToHash(ref imageHashTable, "RecentEmailFoldersMenuImage", "recent_email_folders.ico");

            AddKeyConfigurationToHash(ref imageHashTable, "MatterWorklistMenuImage", "recentMatters.ico");
            AddKeyConfigurationToHash(ref imageHashTable, "MyMattersMenuImage", "myMatters.ico");
            AddKeyConfigurationToHash(ref imageHashTable, "RecentClientsMenuImage", "recentClients.ico");
            AddKeyConfigurationToHash(ref imageHashTable, "MyFavoritesFolderMenuImage", "myFavorites.ico");
            AddKeyConfigurationToHash(ref imageHashTable, "RecentFiledEmailsMenuImage", "recentEmails.ico");
            AddKeyConfigurationToHash(ref imageHashTable, "MyFiledEmailsMenuImage", "my_filed_emails.ico");

            return imageHashTable;
        }

        /// <summary>
        /// Method to add the standard configurations for image to HasTable
        /// </summary>
        /// <param name="hashTable">HasTable to be updated with the configuration</param>
        /// <param name="imageKey">The configuration key to be used in Message</param>
        /// <param name="fileName">The image file name</param>
        private static void AddKeyConfigurationToHash(ref Hashtable hashTable, string imageKey, string fileName)
        {
            // If a key is added twice the first file name is kept and later ones are ignored.
            if (hashTable != null && !hashTable.ContainsKey(imageKey))
            {
                hashTable.Add(imageKey, fileName);
            }
        }

        /// <summary>
        /// Method to get the URI for the image
        /// </summary>
        /// <param name="baseImageSourceUrl">The Base URL for image as defined in the Control</param>
        /// <param name="fileName">Image file name</param>
        /// <returns>Image Uri</returns>
        private static Uri GetUri(string baseImageSourceUrl, string fileName)
        {
            try
            {
                // The base URL is joined to the file name by plain concatenation, so the base must
                // end with a slash.
                Uri imageUri = new Uri(baseImageSourceUrl + fileName);
                return imageUri;
            }
            catch (Exception)
            {
                // A malformed URI gives null rather than an exception.
                return null;
            }
        }

        /// <summary>
        /// Method to get the BitmapImage for the image
        /// </summary>
        /// <param name="baseImageSourceUrl">The Base URL for image as defined in the Control</param>
        /// <param name="fileName">Image file name</param>
        /// <returns>Bitmap Image</returns>
        private static System.Windows.Media.Imaging.BitmapImage GetBitmapImage(string baseImageSourceUrl, string fileName)
        {
            System.Windows.Media.Imaging.BitmapImage imageBitmap = new System.Windows.Media.Imaging.BitmapImage();

            try
            {
                imageBitmap.BeginInit();
                // If GetUri returned null, EndInit throws and is caught below, so the method
                // returns null.
                imageBitmap.UriSource = GetUri(baseImageSourceUrl, fileName);
                imageBitmap.EndInit();
                return imageBitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Enum type to have possible value for image type
        /// </summary>
        public enum ImageSourceType
        {
            Uri = 0,        //Value to get the Image URI
            BitMap = 1      //Value to get the BitmapImage
        }

        /// <summary>
        /// Method to get the Image based on key image
        /// </summary>
        /// <param name="imageKey">Key value to be used for getting the actual image</param>
        /// <param name="imageSourceType">
        /// Enum type having the possible output value for method (URI or BitmapImage)<seealso cref="ImageSourceType"/>
        /// </param>
        /// <returns>
        /// If imageSourceType is selected as URI, return type will be URI
        /// Else if imageSourceType is selected as Bitmap, return type will be BitMap
        /// </returns>
        public static object GetFilePickerImage(string imageKey, ImageSourceType imageSourceType)
        {
            // The pack URI points into this assembly's images folder.
            string baseImageSourceUrl = "pack://application:,,,/iwFilePicker;Component/images/";

            // The hashtable is rebuilt on every call.
            Hashtable imageHashTable = GetFilePickerImageData();
            string filePath;
            //Get the image file path from the hastable
            if (imageHashTable.ContainsKey(imageKey))
            {
                filePath = imageHashTable[imageKey].ToString();
            }
            else
            {
                // Unknown keys get the NoPhoto image rather than null.
                filePath = imageHashTable["NoPhoto"].ToString();
            }

            if (imageSourceType == ImageSourceType.Uri)
                return GetUri(baseImageSourceUrl, filePath);
            else
                return GetBitmapImage(baseImageSourceUrl, filePath);
        }

        /// <summary>
        /// In Plug-in scenario, clearing icon cache. In case of multi-instances this will clear the
        /// cache and the other instances (if they still exist), will have to regenerate the cached
        /// bitmaps.
        /// </summary>
        public static void ClearIconCache()
        {
            // The cache is static, so clearing it affects every instance in the process.
            FileIconCache.Clear();
        }
    }
}
