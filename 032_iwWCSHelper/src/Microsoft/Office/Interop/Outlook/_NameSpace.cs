/*
 * Declares the single Outlook namespace member the program needs, which turns an entry ID string
 * into a folder object.
 */
#pragma warning disable CS1591

namespace Microsoft.Office.Interop.Outlook
{
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00063002-0000-0000-C000-000000000046")]
    public interface _NameSpace
    {

        /// <summary>
        /// EntryIDStore is optional and marshalled as a VARIANT; the helper passes only the folder
        /// ID, which it got from the MAPI session's default store.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.InteropServices.DispIdAttribute(8456)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        MAPIFolder GetFolderFromID([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string EntryIDFolder, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object EntryIDStore);
    }
}
#pragma warning restore CS1591
