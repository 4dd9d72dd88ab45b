/*
 * Describes one data-grid column by header, field name and type, with the profile attribute ID
 * looked up from the name. An unknown name leaves every property at its default.
 */
using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwFilePicker.DataGrid
{
	public class CFilePickerGridColumn: IFilePickerGridColumn
	{
		public CFilePickerGridColumn(string sHeader, string columnValue, DataGridColumnType oType)
		{
			if (CFilePickerGridColumns.ColumnExists(columnValue))
			{
				ID = CFilePickerGridColumns.GetAttributeIDForFieldCaption(columnValue);
				Header = sHeader;
				Name = columnValue;
				Type = oType;
			}
		}
		public WSProfileAttributeID? ID { get; set; }
		public string Header { get; set; }
		public DataGridColumnType Type { get; set; }
		public string Name { get; set; }
	}
}
