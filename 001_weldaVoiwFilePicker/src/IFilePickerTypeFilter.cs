/*
 * Names a type filter and pairs it with its filter properties.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerTypeFilter
    {
        string FilterName { get; set; }
        ITypeFilterProperty FilterProperty { get; set; }
    }
}
