using SolraBex.Host;
using SolraBex.ViewModel;
using SolraBex.Views;

namespace SolraBex.Tests
{
    /// <summary>
    /// The main screen, started through the host stand-in as the README's start command does.
    /// </summary>
    public class MainScreenTests
    {
        [Fact]
        public async Task AppStartsOnMainPageBehindLicenceOverlay()
        {
            await Storage.ReadyAsync();
            var host = await AppHost.StartAsync();

            var page = Assert.IsType<SelmeRaMainPage>(host.Page);
            Assert.IsType<SelmeRaMainPageViewModel>(page.BindingContext);
            Assert.True(host.Find<LicenseView>().Single().IsVisible);
            var grid = host.Find<UIMainViewPanel>().Single().FindByName<CollectionView>("collectionView");
            Assert.Same(((SelmeRaMainPageViewModel)page.BindingContext).PELTAVIAObjetItems, grid.ItemsSource);
            Assert.False(host.Find<SelviMexContentViewPanel>().Single().IsVisible);
            Assert.Contains("SelviMexContentViewPanel (hidden)", await host.PrintAsync());
        }
    }
}
