using System.Collections;
using weldaVo.IWInterfaces;

namespace weldaVo.Work.Tools.WPickerData
{
    /// <summary>
    /// The kinds of objects a picker lets the user choose, as the type names the picker keeps
    /// ("workspace", "tab", "folder", "email", "document").
    /// </summary>
    public class WAllowedSelectionTypes
    {
        private readonly ArrayList _types;

        public WAllowedSelectionTypes(ArrayList types)
        {
            _types = types ?? new ArrayList();
        }

        public WAllowedSelectionTypes(IWEnumObjectSelectionType types)
        {
            _types = new ArrayList();
            Add(types, IWEnumObjectSelectionType.kWorkSpace, "workspace");
            Add(types, IWEnumObjectSelectionType.kTab, "tab");
            Add(types, IWEnumObjectSelectionType.kFolder, "folder");
            Add(types, IWEnumObjectSelectionType.kEmail, "email");
            Add(types, IWEnumObjectSelectionType.kDocument, "document");
        }

        private void Add(IWEnumObjectSelectionType types, IWEnumObjectSelectionType flag, string name)
        {
            if ((types & flag) == flag)
            {
                _types.Add(name);
            }
        }

        public ArrayList ToArrayList() => new ArrayList(_types);
    }

    /// <summary>The kinds of objects the open picker lets the user choose.</summary>
    public class WAllowedFileSelectionTypes : WAllowedSelectionTypes
    {
        public WAllowedFileSelectionTypes(ArrayList types) : base(types)
        {
        }

        public WAllowedFileSelectionTypes(IWEnumObjectSelectionType types) : base(types)
        {
        }
    }

    /// <summary>The kinds of locations the browse picker lets the user choose.</summary>
    public class WAllowedLocationSelectionTypes : WAllowedSelectionTypes
    {
        public WAllowedLocationSelectionTypes(ArrayList types) : base(types)
        {
        }

        public WAllowedLocationSelectionTypes(IWEnumObjectSelectionType types) : base(types)
        {
        }
    }

    /// <summary>The kinds of locations the save picker lets the user save into.</summary>
    public class WAllowedSaveLocationSelectionTypes : WAllowedSelectionTypes
    {
        public WAllowedSaveLocationSelectionTypes(ArrayList types) : base(types)
        {
        }
    }
}
