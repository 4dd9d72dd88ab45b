namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    /// Model class for profile prop segments
    /// </summary>
    public class FilePickerProfPropSegmentModel
    {
        /// <summary>
        /// Mapping property for Id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// Mapping property for Label
        /// </summary>
        public string label { get; set; }
    }
}
