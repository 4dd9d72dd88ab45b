/*
 * Wraps a top-level "data" JSON array of ColumnData items.
 */
using Newtonsoft.Json;

namespace weldaVo.iwFilePicker.DataService.FilePickerDataContracts
{
    public class FilePickerContainerResponseDataOnly
    {
        [JsonProperty("data")]
        public ColumnData[] ColumnData { get; set; }
    }
}
