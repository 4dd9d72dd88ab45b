/*
 * Defines the base item shared by documents, e-mails and folders: a name, parent and path
 * containers, an image key, author, description, dates, the backing IWObject, and shortcut data.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    using global::weldaVo.IWInterfaces;

    public interface IFilePickerItem
    {
        string Name { get; set;}

        IFilePickerContainer Parent { get; }

        string ImageKey { get; set; }

        IFilePickerContainer[] Path { get; }

        string Author { get; set; }

        string Description { get; set; }

        /// <summary>
        /// CreatedDate is nullable while ModifiedDate is not, so only the creation date can be
        /// absent.
        /// </summary>
        DateTime? CreatedDate { get; set; }

        DateTime ModifiedDate { get; set; }

        IWObject WObject { get; set; }

        bool IsShortCut { get; set; }

        string NonShortCutName { get; set; }
    }
}
