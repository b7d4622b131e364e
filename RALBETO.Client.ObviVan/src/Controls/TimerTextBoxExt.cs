using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RALBETO.Client.ObviVan.Controls
{
    /// <summary>
    /// Read-only text box showing a test clock as hh:mm:ss. In count-down mode (IsCountDown) it
    /// shows the time left (TimeSpan), raises CountDownTick every second and CountDownComplete once
    /// when the time reaches zero. Otherwise it shows the time spent (ElapsedTimeSpan), counting up.
    /// ElapsedTimeSpan grows every second in both modes.
    /// </summary>
    public class TimerTextBoxExt : TextBox
    {
        private static readonly TimeSpan OneSecond = TimeSpan.FromSeconds(1);

        private readonly DispatcherTimer _timer;
        private TimeSpan _timeSpan;
        private TimeSpan _elapsedTimeSpan;
        private bool _isCountDown;

        public TimerTextBoxExt()
        {
            IsReadOnly = true;
            IsTabStop = false;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;

            _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = OneSecond };
            _timer.Tick += OnTimerTick;

            UpdateText();
        }

        public event EventHandler CountDownComplete;

        public event EventHandler CountDownTick;

        /// <summary>Time left in count-down mode.</summary>
        public TimeSpan TimeSpan
        {
            get { return _timeSpan; }
            set
            {
                _timeSpan = value < TimeSpan.Zero ? TimeSpan.Zero : value;
                UpdateText();
            }
        }

        /// <summary>Time spent since the test started (also kept while counting down).</summary>
        public TimeSpan ElapsedTimeSpan
        {
            get { return _elapsedTimeSpan; }
            set
            {
                _elapsedTimeSpan = value < TimeSpan.Zero ? TimeSpan.Zero : value;
                UpdateText();
            }
        }

        public bool IsCountDown
        {
            get { return _isCountDown; }
            set
            {
                _isCountDown = value;
                UpdateText();
            }
        }

        public void StartTimer()
        {
            UpdateText();
            _timer.Start();
        }

        public void PauseTimer()
        {
            _timer.Stop();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            _elapsedTimeSpan = _elapsedTimeSpan.Add(OneSecond);

            if (!_isCountDown)
            {
                UpdateText();
                return;
            }

            _timeSpan = _timeSpan > OneSecond ? _timeSpan.Subtract(OneSecond) : TimeSpan.Zero;
            UpdateText();

            CountDownTick?.Invoke(this, EventArgs.Empty);

            // The clock stops at zero before the handlers run, so they may restart it.
            if (_timeSpan == TimeSpan.Zero)
            {
                _timer.Stop();
                CountDownComplete?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdateText()
        {
            // Hours are the total hours, so 1 day 2 h shows as 26:00:00.
            var shown = _isCountDown ? _timeSpan : _elapsedTimeSpan;
            Text = string.Format("{0:00}:{1:00}:{2:00}", (int)shown.TotalHours, shown.Minutes, shown.Seconds);
        }
    }
}
