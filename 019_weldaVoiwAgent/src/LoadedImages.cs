/*
 * Builds two caches on first use, an icon and a bitmap for each EWorkImages value, from the
 * resource manager. Every getter calls Load first, so the caches are filled once under a lock and
 * then assigned as a whole. Logo has only an image, picked by the screen's DPI, so GetIcon gives
 * null for it while GetImage gives the scaled logo. Activity types are mapped onto these images
 * for notifications.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// The agent's icons and images (Properties.Resources), loaded once at the size of a small
    /// system icon; the logo in the variant that suits the screen's scaling.
    /// </summary>
    public static class LoadedImages
    {
        public enum EWorkImages
        {
            Attention, Beamer, CanUpdate, CheckedIn, CheckedOut, Checkin, Checkmark, CheckmarkHighlight, Checkout,
            Close, Configure, Delete, Download, Edit, EmptyList, Error, GoBack, WeldaVo, WeldaVoWork, Information,
            Install, Kebab, Less, Minimize, More, Notification, Offline, Print, Retry, Succeeded, Systray,
            SystrayWarning, Updated, Upload, WebDownload, Logo
        }

        /// <summary>
        /// Guards Load, so that concurrent first calls build the caches only once.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Both stay null until Load finishes; _icons is assigned after _images and is the one Load
        /// tests, so once it is set both are complete.
        /// </summary>
        private static Dictionary<EWorkImages, Icon> _icons;
        private static Dictionary<EWorkImages, Image> _images;

        /// <summary>The resource of each icon (Information shows the notification icon).</summary>
        private static string ResourceName(EWorkImages image)
        {
            // Only members whose resource name is not simply the lowercased enum name are listed;
            // the rest use the default, e.g. GoBack → "goback", Systray → "systray".
            switch (image)
            {
                case EWorkImages.CanUpdate: return "can_update";
                case EWorkImages.CheckmarkHighlight: return "checkmark_highlight";
                case EWorkImages.SystrayWarning: return "systray_warning";
                case EWorkImages.Information: return "notification";
                case EWorkImages.WeldaVo: return "weldaVo";
                case EWorkImages.WeldaVoWork: return "weldaVoWork";
                default: return image.ToString().ToLowerInvariant();
            }
        }

        public static void Load()
        {
            lock (_lock)
            {
                // A later call returns at once; a concurrent first call waits on the lock and then
                // finds the finished caches.
                if (_icons != null)
                {
                    return;
                }
                // Filled as locals and assigned only at the end, so an exception partway through
                // leaves the caches null and the next call tries again.
                var icons = new Dictionary<EWorkImages, Icon>();
                var images = new Dictionary<EWorkImages, Image>();
                foreach (EWorkImages image in Enum.GetValues(typeof(EWorkImages)))
                {
                    // Logo is a bitmap resource, not an icon, so it goes into _images only.
                    if (image == EWorkImages.Logo)
                    {
                        images[image] = Logo();
                        continue;
                    }
                    var icon = (Icon)Properties.Resources.ResourceManager.GetObject(ResourceName(image), Properties.Resources.Culture);
                    // Resized to the small system icon size (16×16 at 100 % scaling), and the
                    // bitmap below is made from the resized icon.
                    icons[image] = new Icon(icon, SystemInformation.SmallIconSize);
                    images[image] = icons[image].ToBitmap();
                }
                _images = images;
                _icons = icons;
            }
        }

        public static Icon GetIcon(EWorkImages image)
        {
            Load();
            // TryGetValue because Logo has no icon entry; null is returned for it.
            return _icons.TryGetValue(image, out Icon icon) ? icon : null;
        }

        public static Image GetImage(EWorkImages image)
        {
            Load();
            // Every member, Logo included, has an image entry, so the indexer finds each value.
            return _images[image];
        }

        /// <summary>The icon of a kind of activity, for its notifications.</summary>
        public static Image GetImage(weldaVo.iwObjects.WIPCActivityType activity)
        {
            // SyncCheckin and SaveSyncRequest share the Upload image; any activity not listed
            // falls back to Updated.
            switch (activity)
            {
                case weldaVo.iwObjects.WIPCActivityType.Open: return GetImage(EWorkImages.CheckedOut);
                case weldaVo.iwObjects.WIPCActivityType.WCC_WebClientService: return GetImage(EWorkImages.WebDownload);
                case weldaVo.iwObjects.WIPCActivityType.AddinEnable: return GetImage(EWorkImages.Install);
                case weldaVo.iwObjects.WIPCActivityType.ConfigDownload: return GetImage(EWorkImages.Download);
                case weldaVo.iwObjects.WIPCActivityType.SyncCheckin:
                case weldaVo.iwObjects.WIPCActivityType.SaveSyncRequest: return GetImage(EWorkImages.Upload);
                case weldaVo.iwObjects.WIPCActivityType.ResumeMonitorRequest: return GetImage(EWorkImages.Edit);
                default: return GetImage(EWorkImages.Updated);
            }
        }

        /// <summary>Work_Logo_100 … Work_Logo_200 by the screen's scaling (96 dpi is 100 %).</summary>
        private static Image Logo()
        {
            // Stays 100 when the DPI cannot be read, since the catch leaves it unchanged.
            int percent = 100;
            try
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    // Rounds the scale to the nearest 25 %: at 144 dpi, 144×100/96 = 150, /25 = 6,
                    // ×25 = 150; at 110 dpi, 114.6/25 ≈ 4.58 → 5 → 125.
                    percent = (int)Math.Round(graphics.DpiX * 100 / 96 / 25) * 25;
                }
            }
            catch (Exception ex) when (ex is NotImplementedException || ex is ArgumentException || ex is OutOfMemoryException)
            {
            }
            // Clamps to 100–200, so very high DPI gets Work_Logo_200; the default covers 100.
            switch (Math.Max(100, Math.Min(200, percent)))
            {
                case 125: return Properties.Resources.Work_Logo_125;
                case 150: return Properties.Resources.Work_Logo_150;
                case 175: return Properties.Resources.Work_Logo_175;
                case 200: return Properties.Resources.Work_Logo_200;
                default: return Properties.Resources.Work_Logo_100;
            }
        }
    }
}
