// Stand-in for the VSTO task panes (Microsoft.Office.Tools custom task panes): panes holding a user control, per window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Common
{
	/// <summary>The task panes of an add-in; one added without a window belongs to the host's active window.</summary>
	public class TaskPaneCollection : CustomTaskPaneCollection
	{
		private readonly List<TaskPane> _panes = new List<TaskPane>();
		private readonly Func<object> _activeWindow;

		public TaskPaneCollection(Func<object> activeWindow)
		{
			_activeWindow = activeWindow;
		}

		public int Count => _panes.Count;
		public CustomTaskPane this[int Index] => _panes[Index];
		public IEnumerator<CustomTaskPane> GetEnumerator() => _panes.Cast<CustomTaskPane>().ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public CustomTaskPane Add(UserControl control, string title)
		{
			return Add(control, title, _activeWindow?.Invoke());
		}

		public CustomTaskPane Add(UserControl control, string title, object window)
		{
			var pane = new TaskPane(this, control, title, window);
			_panes.Add(pane);
			return pane;
		}

		public bool Remove(CustomTaskPane customTaskPane)
		{
			if (!_panes.Remove(customTaskPane as TaskPane))
				return false;
			customTaskPane.Dispose();
			return true;
		}

		public void Dispose()
		{
			foreach (TaskPane pane in _panes.ToList())
				Remove(pane);
		}
	}

	/// <summary>A task pane: showing or hiding it raises VisibleChanged.</summary>
	public class TaskPane : CustomTaskPane
	{
		private readonly TaskPaneCollection _owner;
		private bool _visible;

		internal TaskPane(TaskPaneCollection owner, UserControl control, string title, object window)
		{
			_owner = owner;
			Control = control;
			Title = title;
			Window = window;
		}

		public UserControl Control { get; private set; }
		public string Title { get; }
		public dynamic Window { get; }
		public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;
		public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
		/// <summary>
		/// Here Width and Height are plain values with no DockPosition check; VSTO throws
		/// InvalidOperationException when Width is set on a pane docked top or bottom, or Height on
		/// one docked left or right.
		/// </summary>
		public int Width { get; set; } = 300;
		public int Height { get; set; } = 600;
		public event EventHandler VisibleChanged;

		public bool Visible
		{
			get => _visible;
			// This only stores the flag and raises VisibleChanged, while a VSTO pane also shows or
			// hides on screen.
			set
			{
				if (Control == null)
					throw new ObjectDisposedException(Title);
				if (_visible == value)
					return;
				_visible = value;
				VisibleChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			_owner.Remove(this);
			Control?.Dispose();
			Control = null;
		}
	}
}
