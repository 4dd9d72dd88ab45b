/*
 * Describes one file-picker data-grid column: its binding, sizing, font, sort and visibility
 * settings, plus a header text. The constructor fills defaults for every setting except ColumnId,
 * BindingField and ColumnSortDirection. HeaderText resolves through ProfileAttributeId. When a
 * server instance is set, OverrideHeaderText is false and ColumnId names a WSProfileAttributeID
 * member, the header comes from the server's captions; otherwise it is the stored text. CreateCopy
 * copies every property into a new instance.
 */
using weldaVo.IWInterfaces;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace weldaVo.iwFilePicker.DataGrid.Models
{
    public class FilePickerDataGridColumnModel : IFilePickerDataGridColumnModel
    {
        /// <summary>
        /// Backing store written by the HeaderText setter. It is both the fallback result and the
        /// default passed to the caption lookup.
        /// </summary>
        private string defaultHeaderText = "";

        public string ColumnId { get; set; }
        public string BindingField { get; set; }
        public BindingMode BindingFieldMode { get; set; }
        public bool CanUserReorder { get; set; }
        public bool CanUserResize { get; set; }
        public bool CanUserSort { get; set; }
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight ColumnFontWeight { get; set; }
        public bool OverrideHeaderText { get; set; }
        public string HeaderText
        {
            get
            {
                // With OverrideHeaderText set to true, or with ServerInstance null, the getter
                // returns the stored text unchanged.
                if ((ServerInstance != null) && (!OverrideHeaderText) )
                {
                    // A null or blank ColumnId falls back to the stored text.
                    if (ProfileAttributeId != null)
                    {
                        // With no Captions object the null-conditional yields null, which the next
                        // line turns into the stored text.
                        string headerText = ServerInstance.Captions?.GetLabelByID((WSProfileAttributeID)ProfileAttributeId, defaultHeaderText);
                        return (headerText != null) ? headerText : defaultHeaderText;
                    }
                }

                return defaultHeaderText;
            }
            set { defaultHeaderText = value; }
        }
        public Style HeaderStyle { get; set; }
        public bool IsReadOnly { get; set; }
        public double MaxWidth { get; set; }
        public double MinWidth { get; set; }
        public string HeaderStyleResourceKey { get; set; }
        public ListSortDirection ColumnSortDirection { get; set; }
        public Visibility ColumnVisibility { get; set; }
        public double Width { get; set; }
        public DataGridColumnType ColumnType { get; set; }
        public bool Enable { get; set; }
        public string DataGridTemplateColumnResourceKey { get; set; }
        public string SortMemberPath { get; set; }
        public IWGridViewField GridViewField { get; set; }

        public object ProfileAttributeId
        {
            get
            {
                // Whitespace is trimmed only for this emptiness test; the untrimmed ColumnId is
                // what gets matched.
                if (!string.IsNullOrEmpty(ColumnId?.Trim()))
                {
                    // With a string argument, IsDefined matches member names exactly and
                    // case-sensitively. A leading space, different casing or a numeric string such
                    // as "3" therefore yields null.
                    if (Enum.IsDefined(typeof(WSProfileAttributeID), ColumnId))
                    {
                        return Enum.Parse(typeof(WSProfileAttributeID), ColumnId);
                    }
                }
                return null;
            }
        }

        public IWWeldaVoServer ServerInstance
        {
            get;
            set;
        }
        
        public int DisplayIndex { get; set; }
        
        /// <summary>
        /// ColumnId and BindingField stay null, and ColumnSortDirection stays at Ascending, the
        /// enum's default, because none of them is set here.
        /// </summary>
        public FilePickerDataGridColumnModel()
        {
            BindingFieldMode = BindingMode.TwoWay;
            CanUserReorder = true;
            CanUserResize = true;
            CanUserSort = true;
            FontFamily = "Segoe UI";
            FontSize = 12;
            ColumnFontWeight = FontWeights.Normal;
            // This sets only the stored text; the getter can still return a caption instead.
            HeaderText = "";
            HeaderStyle = null;
            IsReadOnly = true;
            MaxWidth = 0;
            MinWidth = 54;
            HeaderStyleResourceKey = "";
            ColumnVisibility = Visibility.Visible;
            Width = -1;
            ColumnType = DataGridColumnType.Text;
            Enable = true;
            DataGridTemplateColumnResourceKey = "";
            SortMemberPath = "";
            GridViewField = null;
            ServerInstance = null;
            OverrideHeaderText = false;
            DisplayIndex = -1;
        }

        public IFilePickerDataGridColumnModel CreateCopy()
        {
            // HeaderText is read through the getter, so when a caption lookup applies, the copy
            // stores the resolved caption rather than this instance's stored text. The HeaderStyle
            // and ServerInstance references are shared with the original, not cloned.
            return new FilePickerDataGridColumnModel()
            {
                ColumnId = this.ColumnId,
                BindingField = this.BindingField,
                BindingFieldMode = this.BindingFieldMode,
                CanUserReorder = this.CanUserReorder,
                CanUserResize = this.CanUserResize,
                CanUserSort = this.CanUserSort,
                FontFamily = this.FontFamily,
                FontSize = this.FontSize,
                ColumnFontWeight = this.ColumnFontWeight,
                HeaderText = this.HeaderText,
                HeaderStyle = this.HeaderStyle,
                IsReadOnly = this.IsReadOnly,
                MaxWidth = this.MaxWidth,
                MinWidth = this.MinWidth,
                HeaderStyleResourceKey = this.HeaderStyleResourceKey,
                ColumnSortDirection = this.ColumnSortDirection,
                ColumnVisibility = this.ColumnVisibility,
                Width = this.Width,
                ColumnType = this.ColumnType,
                Enable = this.Enable,
                DataGridTemplateColumnResourceKey = this.DataGridTemplateColumnResourceKey,
                SortMemberPath = this.SortMemberPath,
                GridViewField = this.GridViewField,
                ServerInstance = this.ServerInstance,
                OverrideHeaderText = this.OverrideHeaderText,
                DisplayIndex = this.DisplayIndex
            };
        }
    }
}
