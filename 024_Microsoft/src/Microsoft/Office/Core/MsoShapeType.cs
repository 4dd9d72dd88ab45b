using System.Runtime.InteropServices;
namespace Microsoft.Office.Core
{
	[TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoShapeType")]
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
