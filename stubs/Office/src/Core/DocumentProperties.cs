// Stand-in for the Office core DocumentProperties collection (moved here from 024's embedded interop copy).
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
namespace Microsoft.Office.Core
{
	/// <summary>
	/// The GUID is the Office type library's; the stand-in's document classes implement it.
	/// </summary>
	[ComImport]
	[Guid("2DF8D04D-5BFA-101B-BDE5-00AA0044DE52")]
	public interface DocumentProperties : IEnumerable
	{
		/// <summary>
		/// DISPID 0 makes this indexer the default member, and Index may be a name or a position.
		/// </summary>
		[DispId(0)]
		DocumentProperty this[[In] [MarshalAs(UnmanagedType.Struct)] object Index]
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[LCIDConversion(1)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null);
	}
}
