// The picker's data types are written as WPickerData.X in some files and imported as a
// namespace in others.
global using WPickerData = weldaVo.Work.Tools.WPickerData;
