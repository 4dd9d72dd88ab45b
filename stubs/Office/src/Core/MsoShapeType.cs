// Stand-in for the Office core MsoShapeType enum (moved here from 024's embedded interop copy).
using System.Runtime.InteropServices;
namespace Microsoft.Office.Core
{
	public enum MsoShapeType
	{
		/// <summary>
		/// Mixed is -2, and the other members count up from 1, which makes msoLinkedOLEObject 10.
		/// </summary>
		msoShapeTypeMixed = -2,
		msoAutoShape = 1,
		msoCallout,
		msoChart,
		msoComment,
		msoFreeform,
		msoGroup,
		msoEmbeddedOLEObject,
		msoFormControl,
		msoLine,
		/// <summary>
		/// The shape OLE link check compares against this member, so its position must not change.
		/// </summary>
		msoLinkedOLEObject,
		msoLinkedPicture,
		msoOLEControlObject,
		msoPicture,
		msoPlaceholder,
		msoTextEffect,
		msoMedia,
		msoTextBox,
		msoScriptAnchor,
		msoTable,
		msoCanvas,
		msoDiagram,
		msoInk,
		msoInkComment,
		msoSmartArt,
		msoSlicer,
		msoWebVideo
	}
}
