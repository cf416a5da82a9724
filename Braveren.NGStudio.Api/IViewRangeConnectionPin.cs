/*
 * Connects a value range to screen points: it sets or drops the range, maps values to points and
 * reports values that fall out of view.
 */
using System;
using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    public interface IViewRangeConnectionPin<in T>
    {
        void SetConnectionRange(T startValue, T endValue);

        void Disconnect();

        Point ConnectionStart { get; }
        Point ConnectionEnd { get; }
        bool CheckSyncReady(Action syncReadyCallback);
        void SyncValue(T value, Point point);
        Point TranslateValue(T value, out bool bOutOfView);
    }
}
