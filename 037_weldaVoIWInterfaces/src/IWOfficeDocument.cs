/*
 * Declares an open Office document that extends IWIntegratedDocument and IDisposable, so whoever
 * holds one must dispose it. Its members cover window and state flags, the native object, closing
 * and footer editing. InsertOrUpdateFooter's userAction defaults to false when callers omit it.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A document open in an Office application.</summary>
    public interface IWOfficeDocument : IWIntegratedDocument, IDisposable
    {
        int ActiveWindowHwnd { get; }
        bool IsCompatibilityMode { get; }
        bool IsReadOnly { get; }
        bool IsVisible { get; }
        object NativeObject { get; }
        bool Saved { get; set; }
        bool Close(bool closeHiddenFile);
        void EditFooter();
        string GetFullName(bool nativeName);
        bool InsertOrUpdateFooter(string sFooter, bool updateOnly, bool userAction = false);
        bool IsOperatingInsideOtherContainer();
        bool ShouldHandleAfterClose();
    }
}
