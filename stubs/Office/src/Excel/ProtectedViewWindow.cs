// Stand-in for Excel's ProtectedViewWindow (moved here from 024's embedded interop copy).
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection;
namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// This dispatch-only embedded interface is called through IDispatch DISPIDs, so only those IDs
	/// have to match.
	/// </summary>
	[ComImport]
	[Guid("000244CD-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[DefaultMember("_Default")]
	public interface ProtectedViewWindow
	{
		[DispId(0)]
		string _Default
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Caption has no DispId here, unlike the Excel interop, which gives it one.
		/// </summary>
		string Caption { get; set; }

		[DispId(558)]
		bool Visible
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(558)]
			get;
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(558)]
			set;
		}

		[DispId(752)]
		Workbook Workbook
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(752)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(277)]
		bool Close();

		/// <summary>
		/// Edit also lacks a DispId here, which the Excel interop declares.
		/// </summary>
		Workbook Edit(object WriteResPassword = null, object UpdateLinks = null);
	}
}
