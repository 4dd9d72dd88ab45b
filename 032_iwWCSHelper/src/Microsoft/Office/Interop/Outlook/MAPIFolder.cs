/*
 * Declares only the part of the Outlook folder COM interface that the cleanup calls. Each member
 * is bound by dispatch ID, so a member's position in this interface does not matter. The folder's
 * entry ID is the one key that passes between the Outlook helper and the MAPI helper.
 */
#pragma warning disable CS1591

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Together with ComImport and the GUID, TypeIdentifier lets the runtime treat this interface
    /// as equivalent to any other interop type with the same GUID.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00063006-0000-0000-C000-000000000046")]
    public interface MAPIFolder
    {

        /// <summary>
        /// The cleanup only reads this value, byte-splitting each character before prefix matching
        /// and printing it in log lines.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12289)]
        string Name
        {
            [System.Runtime.InteropServices.DispIdAttribute(12289)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(12289)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }


        /// <summary>
        /// This read-only string is the folder's identity for both routes: the MAPI fallback
        /// reopens the folder with it through OpenFolder.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61470)]
        string EntryID
        {
            [System.Runtime.InteropServices.DispIdAttribute(61470)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }


        /// <summary>
        /// The search-folder scan enumerates this collection directly under the root folder and
        /// does not descend any deeper.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8451)]
        Folders Folders
        {
            [System.Runtime.InteropServices.DispIdAttribute(8451)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }


        /// <summary>
        /// A failing COM call surfaces here as an exception, which the Outlook helper catches and
        /// reports as false so that the MAPI route can be tried.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61509)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Delete();
    }
}
#pragma warning restore CS1591
