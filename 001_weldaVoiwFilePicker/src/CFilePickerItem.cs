/*
 * Abstract base for file picker items, so instances only come from derived types. Every member is
 * a virtual auto-property that a subclass may override, and NonShortCutName starts as an empty
 * string rather than null.
 */
using weldaVo.IWInterfaces;
using System;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// A standard implementation of file picker item
    /// </summary>
    public abstract class CFilePickerItem : IFilePickerItem
    {
        public virtual string NonShortCutName { get; set; } = string.Empty;

        protected CFilePickerItem()
        {
        }

        public virtual IWObject WObject { get; set; }
        public virtual string Name { get; set; }
        public virtual IFilePickerContainer Parent { get; set; }
        public virtual string ImageKey { get; set; }

        /// <summary>
        /// In this base the value is the shared empty array, so an item reports no ancestor
        /// containers unless a subclass overrides it.
        /// </summary>
        public virtual IFilePickerContainer[] Path => Array.Empty<IFilePickerContainer>();
        public virtual string Author { get; set; }
        public virtual string Description { get; set; }
        public virtual DateTime? CreatedDate { get; set; }
        public virtual DateTime ModifiedDate { get; set; }
        public virtual bool IsShortCut { get; set; }
    }
}
