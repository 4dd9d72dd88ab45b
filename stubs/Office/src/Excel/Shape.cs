// Stand-in for Excel's Shape (moved here from 024's embedded interop copy).
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Declares only TopLeftCell, BottomRightCell and ID; Excel's Shape also has Name, Type, Delete
	/// and many more.
	/// </summary>
	[ComImport]
	[Guid("00024439-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Shape
	{
		[DispId(620)]
		Range TopLeftCell
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(620)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(615)]
		Range BottomRightCell
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(615)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(570)]
		int ID
		{
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(570)]
			get;
		}
	}
}
