/*
 * Wraps one selectable object (a document class, subclass, user, custom attribute or app type) as
 * a list record, deriving its Id and DisplayText when Object is assigned. Selected is stored
 * through the base class's SetField. ParentId is computed on each read from the wrapped object, so
 * matching code can tell apart custom attributes or subclasses that share an Id.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    public class AdvancedSearchMultiSelectWndwRecordModel : BindableSource, IAdvancedSearchMultiSelectWndwRecordModel
    {
        #region Properties

        /// <summary>
        /// Backing field for Object; ParentId reads it directly.
        /// </summary>
        private object _object;

        /// <summary>
        ///     Gets or sets the Id of the record
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        ///     Gets or sets the display text of the record
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the record is selected
        /// </summary>
        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set
            {
                // Unlike the auto properties, Selected goes through SetField of BindableSource.
                SetField(ref _selected, value);
            }
        }

        /// <summary>
        ///     Gets or sets the interface object of the record
        /// </summary>
        public object Object
        {
            get => _object;
            set
            {
                // The type checks run in order and only the first matching branch sets fields. An
                // object of any other type keeps the previous Id and DisplayText.
                _object = value;

                if (_object == null)
                {
                    // Null gives empty strings rather than null values.
                    Id = string.Empty;
                    DisplayText = string.Empty;
                }
                else if (_object is IWDocumentClass)
                {
                    var documentClass = _object as IWDocumentClass;
                    Id = documentClass.Id;
                    // DisplayText combines the id and description through FormatAliasDescription;
                    // subclasses, custom attributes and app types are treated the same way.
                    DisplayText =
                        FilePickerDataServiceBase.FormatAliasDescription(documentClass.Id, documentClass.Description);

                }
                else if (_object is IWDocumentSubClass)
                {
                    var documentSubClass = _object as IWDocumentSubClass;
                    Id = documentSubClass.Id;
                    DisplayText =
                        FilePickerDataServiceBase.FormatAliasDescription(documentSubClass.Id,
                            documentSubClass.Description);
                }
                else if (_object is IWUser)
                {
                    var user = _object as IWUser;
                    // Users are the one case that shows the full name alone and sets the user
                    // fields; the initials come from GetInitials on that name.
                    Id = user.id;
                    DisplayText = user.full_name;
                    IsUserRecord = true;
                    UserInitialsDisplayText = FilePickerDataServiceBase.GetInitials(user.full_name);
                }
                else if (_object is IWCustomAttribute)
                {
                    var customAttribute = _object as IWCustomAttribute;
                    // A custom attribute's Name serves as its Id.
                    Id = customAttribute.Name;
                    DisplayText =
                        FilePickerDataServiceBase.FormatAliasDescription(customAttribute.Name,
                            customAttribute.Description);
                }
                else if (_object is IWAppType)
                {
                    IWAppType workspace = _object as IWAppType;
                    Id = workspace.ID;
                    DisplayText = FilePickerDataServiceBase.FormatAliasDescription(workspace.ID,workspace.Description);
                }
            }
        }

        /// <summary>
        /// Only the user branch of the Object setter sets this, and only to true.
        /// </summary>
        public bool IsUserRecord { get; set; }
        public string UserInitialsDisplayText { get; set; }

        /// <summary>
        /// Computed on each read: the parent's Name for a custom attribute with a parent, the
        /// ParentId for a document subclass, and otherwise an empty string, never null.
        /// </summary>
        public string ParentId
        {
            get
            {
                var customAttribute = _object as IWCustomAttribute;
                if (customAttribute != null && customAttribute.Parent != null)
                {
                    return customAttribute.Parent.Name;
                }

                var subClass = Object as IWDocumentSubClass;
                if (subClass != null && subClass.ParentId != null)
                {
                    return subClass.ParentId;
                }

                return string.Empty;
            }
        }

        #endregion
    }
}
