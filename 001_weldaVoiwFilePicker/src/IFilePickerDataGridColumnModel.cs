/*
 * Settings for one data grid column: id and binding field with a WPF BindingMode, user reorder,
 * resize and sort flags, font, header text and style, width limits, sort direction, visibility,
 * column type, template resource key and sort member path, plus the grid view field and server it
 * belongs to. CreateCopy returns the same interface type, so copies fit the configuration model's
 * dictionaries.
 */
namespace weldaVo.iwFilePicker
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Data;
    using weldaVo.IWInterfaces;

    public interface IFilePickerDataGridColumnModel
    {
        string ColumnId { get; set; }

        string BindingField { get; set; }

        /// <summary>
        /// WPF BindingMode applied to BindingField, such as OneWay or TwoWay.
        /// </summary>
        BindingMode BindingFieldMode { get; set; }

        bool CanUserReorder { get; set; }

        bool CanUserResize { get; set; }

        bool CanUserSort { get; set; }

        string FontFamily { get; set; }

        double FontSize { get; set; }

        FontWeight ColumnFontWeight { get; set; }

        string HeaderText { get; set; }

        Style HeaderStyle { get; set; }

        bool IsReadOnly { get; set; }

        double MaxWidth { get; set; }

        double MinWidth { get; set; }

        /// <summary>
        /// Names a style in resources, while HeaderStyle holds a Style object directly; both are
        /// settable.
        /// </summary>
        string HeaderStyleResourceKey { get; set; }

        ListSortDirection ColumnSortDirection { get; set; }

        Visibility ColumnVisibility { get; set; }

        double Width { get; set; }

        DataGridColumnType ColumnType { get; set; }

        bool Enable { get; set; }

        string DataGridTemplateColumnResourceKey { get; set; }

        string SortMemberPath { get; set; }

        IWGridViewField GridViewField { get; set; }

        /// <summary>
        /// Read-only and object-typed, unlike the WSProfileAttributeID used by the bottom-bar
        /// models.
        /// </summary>
        object ProfileAttributeId { get; }

        IWWeldaVoServer ServerInstance { get; set; }

        bool OverrideHeaderText { get; set; }

        int DisplayIndex { get; set; }

        IFilePickerDataGridColumnModel CreateCopy();
    }
}
