using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RensaTix.Helpers;
using VelleRio.CloudService.Azure.CloudServices;

namespace SolraBex.ViewModel
{
    /// <summary>
    /// The signage screen: the cover grid, the detail card of the selected cover and the licence
    /// overlay.
    /// </summary>
    public partial class SelmeRaMainPageViewModel : ObservableObject
    {
        /// <summary>
        /// The environment variables that give the licence key, its seed (ProductId, Region,
        /// CustomerSerialNo and ExpiresUtc in "O" form, joined by '|') and the secret.
        /// </summary>
        public const string LicenseKeySetting = "SOLRABEX_LICENSE_KEY";
        public const string LicenseSeedSetting = "SOLRABEX_LICENSE_SEED";
        public const string LicenseSecretSetting = "SOLRABEX_LICENSE_SECRET";

        /// <summary>
        /// Seconds between two scrolls of the grid, and the width of one cover tile.
        /// </summary>
        public const int ScrollTickInterval = 10;
        public const double TileWidth = 320;

        private bool _isStarted;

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
        /// Takes the page's events by name and the items' CommandParamData. The first appearance
        /// or load checks the licence and fills the grid from the book table.
        /// </summary>
        [RelayCommand]
        async Task Navigate(object param)
        {
            switch (param is CommandParamData data ? data.CommandParam : param as string)
            {
                case "OnAppearing":
                case "Loaded":
                    if (_isStarted)
                        break;
                    _isStarted = true;
                    IsLicenseInactive = !IsLicenseValid();
                    await LoadBooksAsync();
                    break;
                case "Select":
                    CurrentSelviMexCoverViewModel = PELTAVIAObjetItems.FirstOrDefault(x => x.Guid == (param as CommandParamData)?.Guid);
                    IsSelviMexContentViewVisible = CurrentSelviMexCoverViewModel != null;
                    break;
                case "ExitSelviMexEditPanel":
                    IsSelviMexContentViewVisible = false;
                    break;
            }
        }

        /// <summary>
        /// True only when the key validates for the seed and secret of the settings and has not
        /// expired; a missing or malformed setting gives false.
        /// </summary>
        static bool IsLicenseValid()
        {
            string key = Environment.GetEnvironmentVariable(LicenseKeySetting);
            string secret = Environment.GetEnvironmentVariable(LicenseSecretSetting);
            string[] seed = Environment.GetEnvironmentVariable(LicenseSeedSetting)?.Split('|');
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secret) || seed?.Length != 4 || !DateTimeOffset.TryParse(seed[3], out var seedExpires))
                return false;
            var licenseKeySeed = new LicenseKeySeed { ProductId = seed[0], Region = seed[1], CustomerSerialNo = seed[2], ExpiresUtc = seedExpires };
            if (!LicenseKeyUtility.TryValidate(key, licenseKeySeed, secret, out var expiresUtc, out string error))
            {
                Trace.WriteLine("License: " + error);
                return false;
            }
            return expiresUtc > DateTimeOffset.UtcNow;
        }

        async Task LoadBooksAsync()
        {
            try
            {
                var books = await PELTAVIAObjetServiceManager.Instance.GetSelviMexDataEntityAsync();
                foreach (var book in books ?? new())
                {
                    PELTAVIAObjetItems.Add(new SelviMexCoverViewModel(book) { Command = NavigateCommand });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("LoadBooksAsync: " + ex.Message);
            }
        }

        /// <summary>
        /// One column per TileWidth of the page's width, at least one.
        /// </summary>
        public void SizeChanged(double width, double height)
        {
            ViewTileSpan = Math.Max(1, (int)(width / TileWidth));
        }

        /// <summary>
        /// Every ScrollTickInterval ticks, asks the grid to scroll to the next cover, wrapping
        /// after the last.
        /// </summary>
        public void SysTimerElapsed(int tick)
        {
            if (tick % ScrollTickInterval != 0 || PELTAVIAObjetItems.Count == 0)
                return;
            var item = PELTAVIAObjetItems[tick / ScrollTickInterval % PELTAVIAObjetItems.Count];
            WeakReferenceMessenger.Default.Send(new ViewActionMessage(new CommandParamData { CommandParamOption = item.Guid, CommandSubParam = "Animated" }));
        }
    }
}
