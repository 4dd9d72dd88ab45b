// Stand-in for the Office core DocumentProperty (moved here from 024's embedded interop copy).
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Reflection;
namespace Microsoft.Office.Core
{
	/// <summary>
	/// Value is its default member.
	/// </summary>
	[ComImport]
	[Guid("2DF8D04E-5BFA-101B-BDE5-00AA0044DE52")]
	[DefaultMember("Value")]
	public interface DocumentProperty
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Delete();

		string Name { get; }

		/// <summary>
		/// The value is marshalled as a VARIANT, so its runtime type depends on the property kind.
		/// </summary>
		[DispId(0)]
		object Value
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[LCIDConversion(0)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[LCIDConversion(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}
	}
}
