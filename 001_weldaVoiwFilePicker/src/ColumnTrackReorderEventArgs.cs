/*
 * Event data for a column reorder: the column's name, the column count, and its start and end
 * positions.
 */
using System;

namespace weldaVo.iwFilePicker {
    public class ColumnTrackReorderEventArgs : EventArgs{
        public string ColumnName { get; set; }
        public int NumColumns { get; set; }
        public int ColumnStartPosition { get; set; }
        public int ColumnEndPosition { get; set; }
    }
}
