using System.Windows;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Pools UIElements for the BrowserPanel so that elements can be re-used
    /// instead of being created anew. When the pool is empty, NextElement returns null.
    /// </summary>
    class BrowserPanelElementPool : IFrameworkElementPool
    {
        /// <summary>
        /// Elements come back out in last-in, first-out order. Pushing the same element twice hands
        /// it out twice.
        /// </summary>
        private Stack<FrameworkElement> _freeElementPool = new Stack<FrameworkElement>();

        public BrowserPanelElementPool()
        {
            _freeElementPool = new Stack<FrameworkElement>();
        }

        public void AddElement(FrameworkElement elem)
        {
            _freeElementPool.Push(elem);
        }

        public FrameworkElement NextElement
        {
            get
            {
                // Stack.Pop throws on an empty stack, so the count check turns that case into a
                // null result.
                if (_freeElementPool.Count == 0)
                    return null;
                else
                    return _freeElementPool.Pop();
            }
        }

        public void Clear()
        {
            _freeElementPool.Clear();
        }
    }
}
