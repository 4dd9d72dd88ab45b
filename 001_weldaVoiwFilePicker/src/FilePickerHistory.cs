using System.Collections.Generic;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// Keeps the navigation history of file picker containers.
    /// </summary>
    /// <seealso cref="weldaVo.iwFilePicker.IFilePickerHistory" />
    public class FilePickerHistory : IFilePickerHistory
    {
        /// <summary>
        /// Back/forward list. _index points at the current entry and is -1 only while the list is
        /// empty.
        /// </summary>
        private readonly List<IFilePickerContainer> _containers;
        private int _index = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilePickerHistory" /> class.
        /// </summary>
        private FilePickerHistory()
        {
            _containers = new List<IFilePickerContainer>();
        }

        /// <summary>
        /// Creates a new history instance.
        /// </summary>
        /// <returns></returns>
        public static IFilePickerHistory CreateInstance()
        {
            return new FilePickerHistory();
        }

        /// <summary>
        /// Gets the current container.
        /// </summary>
        public IFilePickerContainer Current => _index < 0 ? null : _containers[_index];

        /// <summary>
        /// Gets the index of the current.
        /// </summary>
        /// <value>
        /// The index of the current.
        /// </value>
        public int CurrentIndex => _index;

        /// <summary>
        /// Adds the specified container.
        /// </summary>
        /// <param name="container">The container.</param>
        public void Add(IFilePickerContainer container)
        {
            // Adding after stepping back drops the forward entries, as a browser does: with A,B,C
            // at B, Add(D) gives A,B,D.
            if (!IsLast())
            {
                _containers.RemoveRange(_index + 1, _containers.Count - _index - 1);
            }

            _containers.Add(container);
            _index++;
        }

        /// <summary>
        /// Nexts this instance.
        /// </summary>
        /// <returns></returns>
        public IFilePickerContainer Next()
        {
            // Returns null at the end, or when empty, without moving.
            return IsLast() ? null : _containers[++_index];
        }

        /// <summary>
        /// Previouses this instance.
        /// </summary>
        /// <returns></returns>
        public IFilePickerContainer Previous()
        {
            // Returns null at the start, or when empty, without moving.
            return IsFirst() ? null : _containers[--_index];
        }

        /// <summary>
        /// Level up.
        /// </summary>
        /// <returns></returns>
        public IFilePickerContainer Up()
        {
            if (_index < 0 || _containers.Count == 0)
            {
                return null;
            }

            // Up is recorded as a new entry, so Back returns to the child. A null Parent is still
            // added and returned.
            var parent = _containers[_index]?.Parent;
            Add(parent);
            return parent;
        }

        /// <summary>
        /// Determines whether the current container is the last one.
        /// </summary>
        /// <returns></returns>
        public bool IsLast()
        {
            return (_index < 0) || (_index == _containers.Count - 1);
        }

        /// <summary>
        /// clears all containers and resets index to -1
        /// </summary>
        public void Clear()
        {
            _containers.Clear();
            _index = -1;
        }

        /// <summary>
        /// Determines whether the current container is the first one.
        /// </summary>
        /// <returns></returns>
        public bool IsFirst()
        {
            return (_index < 0) || (_index == 0);
        }

        /// <summary>
        /// Gets the containers list.
        /// </summary>
        public List<IFilePickerContainer> ContainersList => _containers;

        /// <summary>
        /// Sets the current container with the given container
        /// </summary>
        /// <param name="container">The container.</param>
        public void SetCurrent(IFilePickerContainer container)
        {
            // Searches back from the current entry only and matches by Name. The first match going
            // backward wins; with no match, the index is left unchanged.
            for (int index = _index; index >= 0; index--)
            {
                if (_containers[index].Name == container.Name)
                {
                    _index = index;
                    return;
                }
            }
        }
    }
}
