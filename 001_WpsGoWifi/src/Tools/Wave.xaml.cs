/*
 * Holds a table of 180 sine heights for a small waveform control and an offset into that table. A
 * background loop moves the offset forward every 25 ms and reports progress each step.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WpsGoWifi.Server;
using WpsGoWifi.Viatalk;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Interaction logic for Wave.xaml
    /// </summary>
    public partial class Wave : UserControl
    {
        private BackgroundWorker worker;
        Random rnd = new Random();

        Polyline pline = new Polyline();
        PointCollection pointCollection = new PointCollection();

        private const int MAX_WAVE_HEIGHT = 16;
        /// <summary>
        /// One height per sample, and CalculateSineY fills them once in the constructor.
        /// </summary>
        private int[] values = new int[180];
        private int xOffset = 0;
        private int X_MULTIPLYER = 4;

        public Wave()
        {
            InitializeComponent();

            CalculateSineY();
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!worker.CancellationPending)
            {
                // The delay sets the pace: two samples every 25 ms.
                Thread.Sleep(25);
                // The offset rises by two until it is no longer below the last index, then returns
                // to 0.
                if (xOffset < values.Length - 1)
                    xOffset += 2;
                else
                    xOffset = 0;

                worker.ReportProgress(1);
            }
        }

        void CalculateSineY()
        {
            for (int i = 0; i < this.values.Length; i++)
            {
                // X_MULTIPLYER turns each index into degrees, so the 180 samples cover 720°, which
                // is two full periods.
                int x = i * X_MULTIPLYER;
                double radians = (x * Math.PI) / 180.0;
                // Adding MAX_WAVE_HEIGHT + 2 keeps heights positive. Truncation and the fact that
                // no sample lands exactly on 90° or 270° keep y between 3 and 33. Index 0 gives
                // 18, and index 22 (88°) gives 33.
                int y = (int)(Math.Sin(radians) * MAX_WAVE_HEIGHT) + MAX_WAVE_HEIGHT + 2;
                values[i] = y;
            }
        }

        private void Wave_OnUnloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
