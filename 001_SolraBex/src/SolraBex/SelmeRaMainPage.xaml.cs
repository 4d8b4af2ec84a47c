using System;
using SolraBex.ViewModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace SolraBex
{
    public partial class SelmeRaMainPage : ContentPage
    {
        private int _tickcount;
        private IDispatcherTimer sysTimerElpased;

        public SelmeRaMainPage()
        {
            InitializeComponent();
            SizeChanged += SelmeRaMainPage_SizeChanged;
            sysTimerElpased = Dispatcher.CreateTimer();
            sysTimerElpased.Interval = TimeSpan.FromSeconds(1);
            sysTimerElpased.IsRepeating = true;
            sysTimerElpased.Tick += SysTimerElpased_Tick;
            sysTimerElpased.Start();
            // Stopped while the page is away and started again when it comes back.
            Appearing += (s, e) => sysTimerElpased.Start();
            Disappearing += (s, e) => sysTimerElpased.Stop();
        }

        /// <summary>
        /// Runs on the page's dispatcher every second while the page is shown.
        /// </summary>
        private void SysTimerElpased_Tick(object sender, EventArgs e)
        {
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (BindingContext is SelmeRaMainPageViewModel viewModel)
                {
                    viewModel.SysTimerElpased(_tickcount);
                    // Counts only ticks delivered to the view model, so the first call receives 0
                    // and ticks with another binding context are not counted.
                    _tickcount++;
                }
            });
        }

        private void SelmeRaMainPage_SizeChanged(object sender, EventArgs e)
        {
            if (BindingContext is SelmeRaMainPageViewModel viewModel)
            {
                // Sends the new page size in device-independent units.
                viewModel.SizeChanged(Width, Height);
            }
        }
    }
}
