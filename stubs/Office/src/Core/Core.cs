// Stand-in for the Office core library (Microsoft.Office.Core): ribbon callbacks, COM add-ins, command bars, task-pane docking.
using System.Collections;

namespace Microsoft.Office.Core
{
	public interface IRibbonExtensibility
	{
		string GetCustomUI(string RibbonID);
	}

	public interface IRibbonUI
	{
		void ActivateTab(string ControlID);
		void Invalidate();
		void InvalidateControl(string ControlID);
	}

	public interface IRibbonControl
	{
		string Id { get; }
		string Tag { get; }
	}

	public interface COMAddIns : IEnumerable
	{
		int Count { get; }
	}

	public interface COMAddIn
	{
		string Description { get; set; }
		string Guid { get; }
		object Object { get; set; }
		string ProgId { get; }
	}

	public interface CustomXMLParts : IEnumerable
	{
		int Count { get; }
		CustomXMLPart Add(string XML = "");
	}

	public interface CustomXMLPart
	{
		string XML { get; }
		void Delete();
	}

	public interface CommandBars
	{
		void ExecuteMso(string idMso);
	}

	/// <summary>
	/// Office also defines msoCTPDockPositionBottom and msoCTPDockPositionFloating, which this stub
	/// leaves out.
	/// </summary>
	public enum MsoCTPDockPosition { msoCTPDockPositionLeft, msoCTPDockPositionTop, msoCTPDockPositionRight }
	public enum MsoCTPDockPositionRestrict { msoCTPDockPositionRestrictNoChange = 1, msoCTPDockPositionRestrictNoHorizontal, msoCTPDockPositionRestrictNoVertical }
}
