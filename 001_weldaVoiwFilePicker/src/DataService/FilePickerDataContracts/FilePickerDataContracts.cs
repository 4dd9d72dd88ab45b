/*
 * Two-level contract: a "data" object whose "results" array holds the ColumnData items.
 */
using Newtonsoft.Json;

namespace weldaVo.iwFilePicker.DataService.FilePickerDataContracts
{
    public class FilePickerContainerResponse
    {
        [JsonProperty("data")]
        public Data Data { get; set; }
    }

    public class Data
    {
        [JsonProperty("results")]
        public ColumnData[] ColumnData { get; set; }
    }
}
