// The picker's data types are written as WPickerData.X in some files and imported as a
// namespace in others. The aliases below pick the picker-data types where weldaVo.iwObjects,
// imported beside them, has a class of the same name.
global using WPickerData = weldaVo.Work.Tools.WPickerData;
global using WOpenTypeFilters = weldaVo.Work.Tools.WPickerData.WOpenTypeFilters;
global using WSaveTypeFilter = weldaVo.Work.Tools.WPickerData.WSaveTypeFilter;
