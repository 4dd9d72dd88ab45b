// Stand-in for the VSTO add-in base class (Microsoft.Office.Tools.AddInBase) that each host's ThisAddIn derives from.
using System;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Common;

namespace Microsoft.Office.Tools
{
	/// <summary>
	/// The base of a ThisAddIn class. A host program loads the add-in with Load, the way Office
	/// does (ribbon, then automation object, then Startup), and unloads it with Unload.
	/// </summary>
	public abstract class AddInBase
	{
		/// <param name="activeWindow">Gives the host's active window, which a task pane added without one belongs to.</param>
		protected AddInBase(Func<object> activeWindow)
		{
			CustomTaskPanes = new TaskPaneCollection(activeWindow);
		}

		public CustomTaskPaneCollection CustomTaskPanes { get; }

		public event EventHandler Startup;
		public event EventHandler Shutdown;

		protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
		{
			return null;
		}

		protected virtual object RequestComAddInAutomationService()
		{
			return null;
		}

		public IRibbonExtensibility Load(out object automationObject)
		{
			IRibbonExtensibility ribbon = CreateRibbonExtensibilityObject();
			automationObject = RequestComAddInAutomationService();
			Startup?.Invoke(this, EventArgs.Empty);
			return ribbon;
		}

		/// <summary>
		/// Loads the add-in as Office does when it shows the ribbon first: the ribbon, which the
		/// host reads (GetCustomUI, onLoad) in ribbonLoaded, then Startup, then the automation object.
		/// </summary>
		public IRibbonExtensibility Load(Action<IRibbonExtensibility> ribbonLoaded, out object automationObject)
		{
			IRibbonExtensibility ribbon = CreateRibbonExtensibilityObject();
			ribbonLoaded(ribbon);
			Startup?.Invoke(this, EventArgs.Empty);
			automationObject = RequestComAddInAutomationService();
			return ribbon;
		}

		public void Unload()
		{
			Shutdown?.Invoke(this, EventArgs.Empty);
			CustomTaskPanes.Dispose();
		}
	}
}
