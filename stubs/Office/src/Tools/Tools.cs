// Stand-in for the VSTO add-in runtime (Microsoft.Office.Tools): custom task panes and their collection.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
	public interface CustomTaskPane : IDisposable
	{
		UserControl Control { get; }
		MsoCTPDockPosition DockPosition { get; set; }
		MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
		int Height { get; set; }
		string Title { get; }
		bool Visible { get; set; }
		dynamic Window { get; }
		int Width { get; set; }
		event EventHandler VisibleChanged;
	}

	public interface CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
	{
		int Count { get; }
		CustomTaskPane this[int Index] { get; }
		CustomTaskPane Add(UserControl control, string title);
		CustomTaskPane Add(UserControl control, string title, object window);
		/// <summary>
		/// Unlike the VSTO collection, this stub has no RemoveAt, only Remove by pane.
		/// </summary>
		bool Remove(CustomTaskPane customTaskPane);
	}
}
