// Stand-in for Excel's ProtectedViewWindows (moved here from 024's embedded interop copy).
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
using System.Reflection;
namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// DefaultMember names _Default, but this stub declares no _Default indexer, unlike the Excel
	/// interop, which exposes one for picking a window by index.
	/// </summary>
	[ComImport]
	[Guid("000244CC-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[DefaultMember("_Default")]
	public interface ProtectedViewWindows : IEnumerable
	{
		[DispId(118)]
		int Count
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(118)]
			get;
		}

		/// <summary>
		/// DISPID -4 is the standard enumerator ID, and the custom marshaller turns IEnumVARIANT
		/// into IEnumerator.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		IEnumerator GetEnumerator();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1923)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ProtectedViewWindow Open([In][MarshalAs(UnmanagedType.BStr)] string Filename, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Password, [In][Optional][MarshalAs(UnmanagedType.Struct)] object AddToMru, [In][Optional][MarshalAs(UnmanagedType.Struct)] object RepairMode);
	}
}
