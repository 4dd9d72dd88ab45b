// Stand-in for the Office ribbon runtime (the host side of IRibbonUI and IRibbonControl, under Microsoft.Office.Tools.Ribbon).
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
	/// <summary>The ribbon a host hands to the add-in's onLoad callback; it records what the add-in invalidates.</summary>
	public class RibbonUI : IRibbonUI
	{
		public bool Invalidated { get; set; }
		public HashSet<string> InvalidatedControls { get; } = new HashSet<string>();
		public string ActiveTab { get; private set; }

		public void ActivateTab(string ControlID) => ActiveTab = ControlID;
		public void Invalidate() => Invalidated = true;
		public void InvalidateControl(string ControlID) => InvalidatedControls.Add(ControlID);
	}

	/// <summary>The control a host passes to a ribbon callback.</summary>
	public class RibbonControl : IRibbonControl
	{
		public RibbonControl(string id, string tag = "")
		{
			Id = id;
			Tag = tag;
		}

		public string Id { get; }
		public string Tag { get; }
	}
}
