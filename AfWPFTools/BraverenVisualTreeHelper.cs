using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Hit test result
    /// </summary>
    public enum HitResult
    {
        /// <summary>
        /// No hit
        /// </summary>
        Nohit,

        /// <summary>
        /// The border has been hit
        /// </summary>
        HitBorder,

        /// <summary>
        /// A handle has been hit
        /// </summary>
        HitHandle,

        /// <summary>
        /// Something in graph area has been hitted
        /// </summary>
        HitAnywhere
    }

    /// <summary>
    /// Hit test results
    /// </summary>
    public struct BraverenDrawHitResultStruct
    {
        /// <summary>
        /// Hit test result
        /// </summary>
        public HitResult Result;

        /// <summary>
        /// Handle number
        /// </summary>
        public int HitHandleNumber;

        /// <summary>
        /// Hit item index
        /// </summary>
        public int GraphIndex;
    }

    /// <summary>
    /// A delegate that notifies the graph data changed
    /// </summary>
    /// <param name="obj">BraverenDrawCanvas Object</param>
    /// <param name="handlerNum">Now the handler number</param>
    public delegate void GraphDataChangedEvnetHandler(object obj, int handlerNum);
}
