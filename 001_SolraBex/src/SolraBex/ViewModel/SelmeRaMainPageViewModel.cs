using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SolraBex.ViewModel
{
    /// <summary>
    /// The signage screen: the cover grid, the detail card of the selected cover and the licence
    /// overlay.
    /// </summary>
    public partial class SelmeRaMainPageViewModel : ObservableObject
    {
        [ObservableProperty]
        bool _isLicenseInactive = true;

        [ObservableProperty]
        bool _isSelviMexContentViewVisible;

        [ObservableProperty]
        SelviMexCoverViewModel _currentSelviMexCoverViewModel;

        [ObservableProperty]
        ImageSource _pELTAVIAObjetCoverImage;

        [ObservableProperty]
        int _viewTileSpan = 4;

        public ObservableCollection<SelviMexCoverViewModel> PELTAVIAObjetItems { get; } = new();

        public SelmeRaMainPageViewModel()
        {
        }

        /// <summary>
        /// Takes the page's events by name and the items' CommandParamData.
        /// </summary>
        [RelayCommand]
        async Task Navigate(object param)
        {
        }

        public void SizeChanged(double width, double height)
        {
        }

        public void SysTimerElpased(int tick)
        {
        }
    }
}
