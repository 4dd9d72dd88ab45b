/*
 * Type filter settings: an id, a default flag and an unsigned index.
 */
namespace weldaVo.iwFilePicker
{
    public interface ITypeFilterProperty
    {
        string FilterId { get; set; }
        bool IsDefault { get; set; }
        uint FilterTypeIndex { get; set; }
    }
}
