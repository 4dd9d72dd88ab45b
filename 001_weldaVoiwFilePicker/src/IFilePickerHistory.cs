/*
 * Keeps navigation history over containers, with a current entry and index. It supports forward,
 * back and up moves, checks for the first and last entries, and can be cleared or set to a given
 * container.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;

    public interface IFilePickerHistory
    {
        IFilePickerContainer Current { get; }
        void Add(IFilePickerContainer container);
        IFilePickerContainer Next();
        IFilePickerContainer Previous();
        IFilePickerContainer Up();
        bool IsFirst();
        bool IsLast();
        void Clear();
        /// <summary>
        /// ContainersList exposes a List, so callers see the stored entries directly.
        /// </summary>
        List<IFilePickerContainer> ContainersList { get; }
        void SetCurrent(IFilePickerContainer container);

        int CurrentIndex { get; }
    }
}
