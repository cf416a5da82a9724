/*
 * Shows the managed heap size and virtual memory figures in a small gauge refreshed once a second.
 * A button flushes caches and forces garbage collection. The timer is created and started on the
 * current dispatcher in the constructor, and it stops itself on the first tick after the control
 * becomes hidden.
 */
namespace DesktopNS
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Braveren;
    using Braveren.AppFramework;
    using Braveren.NGStudio;
    using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
    using Braveren.NGStudio.EditorComponents;
    using System.Runtime.InteropServices;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for MemoryGauge.xaml
    /// </summary>
    public partial class MemoryGauge : UserControl
    {
        private DispatcherTimer GaugeTimer;
        private delegate void TimerEventHandler();

        [DllImport("AfBaseToolsCPP.dll", EntryPoint = "?GetLargestFreeMemRegion@@YAKPAK0@Z")]
        public static extern uint GetLargestFreeMemRegion(out uint TotalFree, out uint TotalFreeBlocks);

        public MemoryGauge()
        {
            this.InitializeComponent();

            GaugeTimer = new DispatcherTimer(
                        TimeSpan.FromSeconds(1),
                        DispatcherPriority.Normal,
                        new EventHandler(this.OnTimedEvent),
                        System.Windows.Threading.Dispatcher.CurrentDispatcher);

            bar.Minimum = 0;
            // The bar shows the managed heap in megabytes, so it spans 0 to 500 MB.
            bar.Maximum = 500;
        }

        private void OnTimedEvent(object source, EventArgs e)
        {
            if (!this.IsVisible)
            {
                GaugeTimer.Stop();
                // Once stopped and cleared, the timer is not recreated anywhere in this class, so
                // the gauge stops updating.
                GaugeTimer = null;
                return;
            }

            uint memTotalFree = 0;
            uint memFreeBlocks = 0;
            uint memAvFree = 0;

            var stat = PublicInterface.Get<IStatistics>();
            if (stat != null)
            {
                MemoryInfo info = stat.GetMemoryInfo();

                // This is the average free block size in kB. For example, 838,860,800 bytes free
                // in 100 blocks gives 8,388,608 / 1024 = 8192 kB. Without statistics, all three
                // figures stay 0.
                memAvFree = (uint)(info.virtTotalFree / info.virtFreeBlocks / 1024);
                memFreeBlocks = (uint)(info.virtLargestBlock / 1024 / 1024);
                memTotalFree = (uint)(info.virtTotalFree / 1024 / 1024);
            }

            long memoryUsed = (GC.GetTotalMemory(false) / (1024 * 1024));

            bar.Value = memoryUsed;
            text.Text = "GC:" + memoryUsed.ToString() + "MB Lf:" + memFreeBlocks.ToString() + "MB Av:" + memAvFree.ToString() + "kB Tf:" + memTotalFree.ToString() + "MB";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var stat = PublicInterface.Get<IStatistics>();
            if (stat != null)
            {
                stat.FlushCacheRequest(null);
            }

            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
