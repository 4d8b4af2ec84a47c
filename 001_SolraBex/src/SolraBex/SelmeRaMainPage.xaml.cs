/*
 * Passes the page's size changes and a per-second tick count to the page's view model, only while
 * the binding context is a SelmeRaMainPageViewModel; the timer starts in the constructor and is
 * stopped and started as the page disappears and appears.
 */
using System;
using SolraBex.ViewModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace SolraBex
{
    public partial class SelmeRaMainPage : ContentPage
    {
        /// <summary>
        /// The count advances only after a delivered tick, so ticks with no matching view model
        /// don't consume a number.
        /// </summary>
        private int _tickcount;
        private IDispatcherTimer sysTimerElapsed;

        public SelmeRaMainPage()
        {
            InitializeComponent();
            SizeChanged += SelmeRaMainPage_SizeChanged;
            // A timer from the page's dispatcher raises Tick on that dispatcher's thread.
            sysTimerElapsed = Dispatcher.CreateTimer();
            sysTimerElapsed.Interval = TimeSpan.FromSeconds(1);
            sysTimerElapsed.IsRepeating = true;
            sysTimerElapsed.Tick += SysTimerElapsed_Tick;
            sysTimerElapsed.Start();
            // Stopped while the page is away and started again when it comes back.
            Appearing += (s, e) => sysTimerElapsed.Start();
            Disappearing += (s, e) => sysTimerElapsed.Stop();
        }

        /// <summary>
        /// Runs on the page's dispatcher every second while the page is shown.
        /// </summary>
        private void SysTimerElapsed_Tick(object sender, EventArgs e)
        {
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (BindingContext is SelmeRaMainPageViewModel viewModel)
                {
                    // The count is passed before it is incremented, so calls receive 0, 1, 2 and
                    // so on.
                    viewModel.SysTimerElapsed(_tickcount);
                    _tickcount++;
                }
            });
        }

        private void SelmeRaMainPage_SizeChanged(object sender, EventArgs e)
        {
            if (BindingContext is SelmeRaMainPageViewModel viewModel)
            {
                viewModel.SizeChanged(Width, Height);
            }
        }
    }
}
