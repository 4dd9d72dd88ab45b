// Stand-in for Excel's RecentFiles (moved here from 024's embedded interop copy).
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Has only Count and the indexer; Excel's RecentFiles also has Maximum and Add.
	/// </summary>
	[ComImport]
	[Guid("00024406-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface RecentFiles : IEnumerable
	{
		[DispId(118)]
		int Count
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(118)]
			get;
		}

		[IndexerName("_Default")]
		[DispId(0)]
		RecentFile this[[In] int Index]
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
