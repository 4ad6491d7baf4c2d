using System;
using System.Timers;
using System.Collections.Generic;
using Android.App;
using Android.Support.V4.Content;
using Android.Views;
using Com.Tomergoldst.Tooltips;

namespace Weather.General
{
    /// <summary>
    /// Shows queued tooltips one at a time, three seconds apart, in the order they were added.
    /// </summary>
    public class TooltipHelper
    {
        private Timer timer;
        private List<ToolTip.Builder> tooltips;
        private Activity activity;
        private ViewGroup root;

        private int startpos;
        private ToolTipsManager manager;

        public TooltipHelper(Activity activity, ViewGroup root)
        {
            timer = new Timer();
            timer.Interval = 3000; // in milliseconds
            timer.Elapsed += timer_Elapsed;
            // One-shot timer; ShowNext re-enables it after each tooltip, which is what chains the
            // sequence.
            timer.AutoReset = false;

            this.tooltips = new List<ToolTip.Builder>();
            this.root = root;
            this.activity = activity;

            manager = new ToolTipsManager();

            this.startpos = 0;
        }

        /// <summary>
        /// Runs on a timer thread, not the UI thread.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.ShowNext();
        }

        void ShowNext()
        {
            try
            {
                // Once startpos passes the last tooltip, the indexer throws, the catch swallows it
                // and the timer is not re-enabled, so the sequence ends.
                var tip = tooltips[startpos];
                startpos++;
                // Showing a tooltip touches views, so it must be posted to the UI thread.
                activity.RunOnUiThread(() =>
                {
                    try
                    {
                        manager.Show(tip.Build());
                    }
                    catch (Exception ex)
                    {
                    }
                });
                
                timer.Enabled = true;
            }
            catch (Exception ex)
            {
            }
            
        }

        public void AddToolTip(View theView, String tooltip, int tooltippos)
        {
             // Builders are kept and built only when shown, so the anchor view is measured at
             // display time.
             var tip = new ToolTip.Builder(activity, theView, root, tooltip, tooltippos);
            tip.SetBackgroundColor(ContextCompat.GetColor(activity, Resource.Color.color_tooltip_background));
            tooltips.Add(tip);
        }

        public void Stop()
        {
            timer.Enabled = false;
        }

        /// <summary>
        /// The first tooltip appears only after one full interval.
        /// </summary>
        public void Start()
        {
            timer.Enabled = true;
        }
    }

}
