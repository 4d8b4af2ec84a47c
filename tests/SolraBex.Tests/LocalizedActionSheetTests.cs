using RensaTix.Helpers;
using SolraBex.Host;
using SolraBex.Views;

namespace SolraBex.Tests
{
    /// <summary>
    /// LocalizedActionSheet on the app's page, through the host stand-in, which holds the action
    /// sheet the page asks for as a platform shows its native sheet, until a button is tapped.
    /// </summary>
    public class LocalizedActionSheetTests
    {
        static readonly Lazy<Task<AppHost>> host = new(() => AppHost.StartAsync());

        static async Task<string> Tap(AppHost host, Func<Task<string>> show, string button)
        {
            var chosen = PlatformServices.RunOnMainThreadAsync(show);
            var sheet = await PlatformServices.RunOnMainThreadAsync(() => Task.FromResult(host.ActionSheet));
            Assert.Equal(("Share", "Cancel", null, "Save|Print"), (sheet.Title, sheet.Cancel, sheet.Destruction, string.Join("|", sheet.Buttons)));
            await host.TapActionSheetAsync(button);
            return await chosen;
        }

        [Fact]
        public async Task PageSheetGivesTheTappedLabelsActionKey()
        {
            var app = await host.Value;
            Task<string> show() => app.Page.DisplayLocalizedActionSheetAsync("Share", "Cancel", ("Save", "save"), ("Print", "print"));

            Assert.Equal("print", await Tap(app, show, "Print"));
            Assert.Null(await Tap(app, show, "Cancel"));
        }

        [Fact]
        public async Task ViewSheetShowsOnTheViewsPageWithoutShell()
        {
            var app = await host.Value;
            var view = app.Find<UIMainViewPanel>().Single();

            Assert.Equal("save", await Tap(app, () => view.DisplayLocalizedActionSheetAsync("Share", "Cancel", ("Save", "save"), ("Print", "print")), "Save"));
        }
    }
}
