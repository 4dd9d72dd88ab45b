/*
 * Models the update channels offered in an update-available message and turns the IPC form into
 * agent objects. Parse validates the whole WIPCUpdateAvailableData and returns either a complete
 * WUpdateChannels or null, never a partial list. A WUpdateChannels holds channels and each channel
 * holds product records. The three IsIdentical methods nest the same way, so two snapshots compare
 * equal only when every level matches, with text compared ignoring case. Clone on a channel copies
 * its product array element by element, and IsUpdateAvailable reports whether any product has
 * UpToDate set to false.
 */
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;
using System.Linq;
using System.Collections.Generic;

namespace weldaVo.iwAgent
{
    public class WUpdatedProductDetail
    {
        // "ID" is the upgrade ID found in Apps & Features > Uninstall
        public string Description { get; set; }
        public string ID { get; set; }
        /// <summary>
        /// If true, the installed version of the product is greater or equal to the server version (provided to the update notification)
        /// </summary>
        public bool UpToDate { get; set; }
        /// <summary>
        /// If True, the product is installed on this machine
        /// </summary>
        public bool Installed { get; set; }
        /// <summary>
        /// If True, the product has been updated from the previous installer version
        /// </summary>
        public bool Updated { get; set; }

        /// <summary>
        /// Returns a field-by-field copy; every field is a string or a bool, so the copy shares no
        /// mutable state with the original.
        /// </summary>
        public WUpdatedProductDetail Clone()
        {
            return new WUpdatedProductDetail
            {
                ID = this.ID,
                Description = this.Description,
                UpToDate = this.UpToDate,
                Installed = this.Installed,
                Updated = this.Updated
            };
        }

        /// <summary>
        /// ID and Description must match ignoring case, and the three flags must match exactly. A
        /// null or empty ID or Description on either side gives false, so such a product is not
        /// identical even to its own clone.
        /// </summary>
        public bool IsIdentical(WUpdatedProductDetail other)
        {
            if (other == null) return false;
            if ((string.IsNullOrEmpty(this.Description)) || (string.IsNullOrEmpty(other.Description))) return false;
            if ((string.IsNullOrEmpty(this.ID)) || (string.IsNullOrEmpty(other.ID))) return false;
            if (string.Compare(this.ID, other.ID, true) != 0) return false;
            if (string.Compare(this.Description, other.Description, true) != 0) return false;
            if (this.UpToDate != other.UpToDate) return false;
            if (this.Installed != other.Installed) return false;
            if (this.Updated != other.Updated) return false;
            return true;
        }

        /// <summary>
        /// Returns Description, which can be null.
        /// </summary>
        public override string ToString()
        {
            return Description;
        }
    }

    public class WUpdateChannel
    {
        // "ID" and "Description" are defined by engineering
        public string ID { get; set; }
        public string Description { get; set; }
        public WUpdatedProductDetail[] Products { get; set; }
		public DateTime? UpdateDueDate { get; set; }
		/// <summary>
		/// Deep copy: each product is cloned into a new array, so changing a flag on the copy
		/// leaves this channel unchanged. A null product array stays null.
		/// </summary>
		public WUpdateChannel Clone()
        {
            WUpdateChannel newChannel = new WUpdateChannel();
            newChannel.ID = this.ID;
            newChannel.Description = this.Description;
            newChannel.UpdateDueDate = this.UpdateDueDate;
            if (this.Products != null)
            {
				List<WUpdatedProductDetail> products = new List<WUpdatedProductDetail>();
                foreach (var product in this.Products)
                {
                    products.Add(product.Clone());
                }
                newChannel.Products = products.ToArray();
            }
            else
            {
                newChannel.Products = null;
            }
            return newChannel;
        }

        /// <summary>
        /// True when at least one product has UpToDate false; a null or empty product list gives
        /// false. For flags [true, false, true] the loop sets result on the second item, keeps
        /// scanning, and returns true.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get
            {
                if (this.Products == null || !this.Products.Any()) return false;
                bool result = false;
                foreach (var product in this.Products)
                {
                    if (!product.UpToDate) result = true;
                }
                return result;
            }
        }
        /// <summary>
        /// Channels match when their IDs and Descriptions agree ignoring case, both have non-empty
        /// product arrays of equal length, their due dates agree, and each of other's products
        /// finds an identical product here. A channel with no products is never identical to
        /// anything, itself included.
        /// </summary>
        public bool IsIdentical(WUpdateChannel other)
        {
            if (other == null) return false;
            if ((string.IsNullOrEmpty(this.ID)) || (string.IsNullOrEmpty(other.ID))) return false;
            if ((string.IsNullOrEmpty(this.Description)) || (string.IsNullOrEmpty(other.Description))) return false;
            if ((this.Products == null) || (!this.Products.Any()) || (other.Products == null) || (!other.Products.Any())) return false;
            if (string.Compare(this.ID, other.ID, true) != 0) return false;
            if (string.Compare(this.Description, other.Description, true) != 0) return false;
            if (this.Products.Length != other.Products.Length) return false;
            // False when exactly one due date is set, or when both are set and differ. Two null
            // due dates pass, while null against a value fails.
            if (((this.UpdateDueDate != null) || (other.UpdateDueDate != null)) &&
				((this.UpdateDueDate == null) || (other.UpdateDueDate == null) || (this.UpdateDueDate != other.UpdateDueDate))) return false;
			// Each of other's products is searched for in this channel's list. A product here may
			// satisfy more than one of them.
			foreach (var otherProduct in other.Products)
            {
                bool match = false;
                foreach (var thisProduct in this.Products)
                {
                    if (otherProduct.IsIdentical(thisProduct))
                    {
                        match = true;
                        break;
                    }
                }
                if (!match) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Snapshot of one update message: the channel list, the selected channel ID, and the download
    /// and channel-selection options.
    /// </summary>
    public class WUpdateChannels
    {
        public string SelectedChannelID { get; set; }
        public WUpdateChannel[] Channels { get; set; }
        /// <summary>
        /// Looked up through GetChannelByID on every read, so it is null when SelectedChannelID
        /// names none of the Channels.
        /// </summary>
        public WUpdateChannel SelectedChannel { get { return this.GetChannelByID(this.SelectedChannelID); } }
        public bool AutoDownload { get; set; }
        public bool DisableChannelSelection { get; set; }

        /// <summary>
        /// Returns the first channel whose ID matches ignoring case. Returns null when the list is
        /// null, empty or has no match. A null id matches only a channel whose ID is also null.
        /// </summary>
        public WUpdateChannel GetChannelByID(string id)
        {
            if ((this.Channels == null) || (this.Channels.Length <= 0)) return null;
            WUpdateChannel result = null;
            foreach(var item in this.Channels)
            {
                if (string.Compare(item.ID, id, true) == 0)
                {
                    result = item;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Same search as GetChannelByID but on Description; the first match wins if descriptions
        /// repeat.
        /// </summary>
        public WUpdateChannel GetChannelByDescription(string description)
        {
            if ((this.Channels == null) || (this.Channels.Length <= 0)) return null;
            WUpdateChannel result = null;
            foreach (var item in this.Channels)
            {
                if (string.Compare(item.Description, description, true) == 0)
                {
                    result = item;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Follows the same nested rule as the channel comparison. Selected IDs (ignoring case),
        /// both flags and the channel counts must match, and each of other's channels needs an
        /// identical channel here. A missing selected ID or an empty channel list on either side
        /// gives false.
        /// </summary>
        public bool IsIdentical(WUpdateChannels other)
        {
            if (other == null) return false;
            if ((string.IsNullOrEmpty(this.SelectedChannelID)) || (string.IsNullOrEmpty(other.SelectedChannelID))) return false;
            if ((this.Channels == null) || (!this.Channels.Any()) || (other.Channels == null) || (!other.Channels.Any())) return false;
            if (string.Compare(this.SelectedChannelID, other.SelectedChannelID, true) != 0) return false;
            if (this.AutoDownload != other.AutoDownload) return false;
            if (this.DisableChannelSelection != other.DisableChannelSelection) return false;
            if (this.Channels.Length != other.Channels.Length) return false;
            foreach (var otherChannel in other.Channels)
            {
                bool match = false;
                foreach (var thisChannel in this.Channels)
                {
                    if (otherChannel.IsIdentical(thisChannel))
                    {
                        match = true;
                        break;
                    }
                }
                if (!match) return false;
            }
            return true;
        }
        /// <summary>
        /// Converts the IPC message, logging an error and returning null at the first problem: no
        /// channels, no selected channel, a channel without an ID, Description or products, or a
        /// product without an ID or Description.
        /// </summary>
        public static WUpdateChannels Parse(WIPCUpdateAvailableData data)
        {
            if ((data == null) || (data.UpdateChannels == null) || (data.UpdateChannels.Channels == null) || (!data.UpdateChannels.Channels.Any()))
            {
                Log.Error("empty channel list in update message, abort");
                return null;
            }
            if (string.IsNullOrEmpty(data.UpdateChannels.SelectedChannel))
            {
                Log.Error("missing selected channel in update message, abort");
                return null;
            }
            // OK carries a failure out of the nested loops. The inner break leaves only the
            // product loop, so the check after that loop stops the channel loop, and the final
            // check discards every channel built so far.
            bool OK = true;
            List<string> installedProducts = new List<string>();
            List<WUpdateChannel> channels = new List<WUpdateChannel>();
            foreach (var srcChannel in data.UpdateChannels.Channels)
            {
                if ((string.IsNullOrEmpty(srcChannel.ID)) ||
                    (string.IsNullOrEmpty(srcChannel.Description)) ||
                    (srcChannel.Products == null) ||
                    (!srcChannel.Products.Any()))
                {
                    Log.Error("invalid channel found in update message, abort");
                    OK = false;
                    break;
                }
                var channel = new WUpdateChannel
                {
                    ID = srcChannel.ID,
                    Description = srcChannel.Description,
					UpdateDueDate = srcChannel.UtcUpdateDueDateObject,
				};
                List<WUpdatedProductDetail> products = new List<WUpdatedProductDetail>();
                foreach (var srcProduct in srcChannel.Products)
                {
                    if ((string.IsNullOrEmpty(srcProduct.ID))
                        || (string.IsNullOrEmpty(srcProduct.Description)))
                    {
                        Log.Error("invalid product found in update message, abort");
                        OK = false;
                        break;
                    }
                    products.Add(new WUpdatedProductDetail
                    {
                        Description = srcProduct.Description,
                        ID = srcProduct.ID,
                        UpToDate = srcProduct.UpToDate,
                        Installed = srcProduct.Installed,
                        Updated = srcProduct.Updated
                    });
                    if ((srcChannel.ID == data.UpdateChannels.SelectedChannel) && (srcProduct.Installed))
                    {
                        installedProducts.Add(srcProduct.Description);
                    }
                }
                if (!OK) break;
                channel.Products = products.ToArray();
                channels.Add(channel);
            }
            if (!OK) return null;
            // Options are copied as received; SelectedChannelID is kept without checking it
            // against the channel IDs, so SelectedChannel on the result can be null.
            WUpdateChannels result = new WUpdateChannels
            {
                SelectedChannelID = data.UpdateChannels.SelectedChannel,
                Channels = channels.ToArray(),
                AutoDownload = data.UpdateChannels.AutoDownload,
                DisableChannelSelection = data.UpdateChannels.DisableChannelSelection
            };
            return result;
        }
    }
}
