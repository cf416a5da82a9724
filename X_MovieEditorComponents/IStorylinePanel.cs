/*
 * Declares what the storyline panel offers: mapping screen points and times to storyline indices
 * and positions, per-index element and rect lookup, and a layout refresh.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Braveren.TaltaNia;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface IStorylinePanel
    {
        ScrollViewer ScrollOwner { set; }

        IEnumerable<FakeInsertionInfo> FakeInsertions { set; }

        System.Windows.Size ClipSize { get; }

        uint TranslatePoint(System.Windows.Point p);
        double TranslateTime(MTime time, System.Windows.UIElement relativeTo);

        System.Windows.UIElement GetChildFromIndex(uint storylineIndex);
        System.Windows.Rect GetRectByIndex(uint storylineIndex);

        void InvalidateLayout();
    }
}
