/*
 * Minimal grid column contract with only a settable name.
 */
namespace weldaVo.iwFilePicker
{
    public interface IweldaVoDataGridColumnBase
    {
        string Name { get; set; }
    }
}
