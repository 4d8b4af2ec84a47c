/*
 * Starts the main page once in the AppHost over seeded storage, then checks what the page shows.
 * Besides the three books, the seed writes a user row with an avatar blob, a cover blob, a read
 * observation and two like reactions. Covers, authors and counts fill in after start, so tests
 * that read them poll with Until on the main thread. The licence tests and the empty-timer test
 * build their own view model instead of using the shared screen.
 */
using Azure.Storage.Blobs;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using SolraBex.Host;
using SolraBex.ViewModel;
using SolraBex.Views;
using Syncfusion.Maui.Barcode;
using VelleRio.CloudService.Azure.CloudServices;
using VelleRio.CloudService.Azure.TableDataEntity;

namespace SolraBex.Tests
{
    /// <summary>
    /// The main screen, started through the host stand-in as the README's start command does, over
    /// three books this class writes: one with its author, cover and counts, one whose cover blob
    /// is missing, one whose author is not in the user table.
    /// </summary>
    public class MainScreenTests
    {
        /// <summary>
        /// Cover returns the one cover view model for a book guid. Single fails if none or several
        /// are listed.
        /// </summary>
        record Screen(AppHost Host, SelmeRaMainPageViewModel ViewModel, SelviMexDataEntity Book, string MissingCover, string NoAuthor)
        {
            public SelviMexCoverViewModel Cover(string guid) => ViewModel.PELTAVIAObjetItems.Single(c => c.Guid == guid);
        }

        /// <summary>
        /// Lazy, so seeding and host start run once, and every test that reads it awaits the same
        /// task.
        /// </summary>
        static readonly Lazy<Task<Screen>> screen = new(StartScreenAsync);

        static async Task<Screen> StartScreenAsync()
        {
            await Storage.ReadyAsync();
            var manager = PELTAVIAObjetServiceManager.Instance;
            // The connection string comes from the environment variable named by the manager's
            // StorageSetting.
            var blobs = new BlobServiceClient(Environment.GetEnvironmentVariable(PELTAVIAObjetServiceManager.StorageSetting));
            string user = Storage.NewGuid(), missingCover = Storage.NewGuid(), noAuthor = Storage.NewGuid();
            var book = new SelviMexDataEntity(Storage.NewGuid(), user)
            {
                TitleText = "Moon River", AbstractText = "A night walk", MDXKind = "Story", PELTAVIAObjetCode = "7Q2K",
                CoverImage = $"cover-{user}.png", DocumentCreationTimeStamp = new DateTimeOffset(2026, 5, 1, 20, 0, 0, TimeSpan.Zero)
            };
            // User row keyed by the book's user guid. Its name and thumbnail are what a cover
            // shows as the author.
            await manager.SaveTableDataAsync(new PELTAVIAPlatformUserSignInItemEntity { PartitionKey = "User", RowKey = user, UserID = user, UserName = "Hana Kim", UserPhotoThumbnail = $"avatar-{user}.png" });
            // A 600 by 800 PNG is uploaded as the avatar, so the author image has a blob to load.
            await blobs.GetBlobContainerClient(PELTAVIAObjetServiceManager.UserPublicContainer).GetBlobClient($"avatar-{user}.png").UploadAsync(new BinaryData(TestBlobs.Png(600, 800)), true);
            // The cover blob is uploaded under the exact name held in the book's CoverImage.
            await blobs.GetBlobContainerClient(PELTAVIAObjetServiceManager.SelviMexDataContainer).GetBlobClient(book.CoverImage).UploadAsync(new BinaryData(TestBlobs.Png(600, 800)), true);
            await manager.SaveSelviMexDataEntityAsync(book);
            // Its CoverImage names a blob that is never uploaded.
            await manager.SaveSelviMexDataEntityAsync(new SelviMexDataEntity(missingCover, user) { TitleText = "No Cover", CoverImage = $"gone-{missingCover}.png" });
            // Partitioned under a fresh guid that has no user row.
            await manager.SaveSelviMexDataEntityAsync(new SelviMexDataEntity(noAuthor, Storage.NewGuid()) { TitleText = "Nobody's" });
            // IndexData 1234 is the read count the cover shows as 1.2K.
            await manager.SaveTableDataAsync(new PELTAVIAObjetObservationDataEntity { PartitionKey = book.RowKey, RowKey = "read", Kind = "SelviMexRead", IndexData = 1234 });
            // Two LikeIt reactions give a like count of 2.
            foreach (string like in new[] { "like-1", "like-2" })
                await manager.SaveTableDataAsync(new PELTAVIAObjetCommentDataEntity { PartitionKey = book.RowKey, RowKey = like, ObjetKind = "SelviMex", Kind = "Reaction", Data = "LikeIt" });

            // Started only after seeding, so the page's first load can find every row.
            var host = await AppHost.StartAsync();
            return new Screen(host, (SelmeRaMainPageViewModel)host.Page.BindingContext, book, missingCover, noAuthor);
        }

        static async Task Until(Func<bool> done)
        {
            // Polls up to 240 times, 250 ms apart (about 60 s), evaluating done on the main
            // thread. On timeout it returns without failing, and the assertions that follow report
            // the problem.
            for (int i = 0; i < 240 && !await PlatformServices.RunOnMainThreadAsync(() => Task.FromResult(done())); i++)
                await Task.Delay(250);
        }

        [Fact]
        public async Task AppStartsOnMainPageBehindLicenceOverlay()
        {
            var host = (await screen.Value).Host;

            var page = Assert.IsType<SelmeRaMainPage>(host.Page);
            Assert.IsType<SelmeRaMainPageViewModel>(page.BindingContext);
            // The licence overlay is visible as soon as the app starts.
            Assert.True(host.Find<LicenseView>().Single().IsVisible);
            var grid = host.Find<UIMainViewPanel>().Single().FindByName<CollectionView>("collectionView");
            // The grid is bound to the view model's own list, not to a copy.
            Assert.Same(((SelmeRaMainPageViewModel)page.BindingContext).PELTAVIAObjetItems, grid.ItemsSource);
            Assert.False(host.Find<SelviMexContentViewPanel>().Single().IsVisible);
            // The printed element tree marks hidden elements.
            Assert.Contains("SelviMexContentViewPanel (hidden)", await host.PrintAsync());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not a key!")]
        [InlineData("0123456789ABCDEFGHJKMNPQRSTVWXYZ0123")]
        public async Task LicenceOverlayStaysUpWithoutAValidKey(string key)
        {
            // Made-up seed and secret; the well-formed key stops at its version byte ("unsupported version").
            Environment.SetEnvironmentVariable(SelmeRaMainPageViewModel.LicenseKeySetting, key);
            Environment.SetEnvironmentVariable(SelmeRaMainPageViewModel.LicenseSeedSetting, "TEST|NOWHERE|0000|2030-01-01T00:00:00.0000000+00:00");
            Environment.SetEnvironmentVariable(SelmeRaMainPageViewModel.LicenseSecretSetting, "not-a-secret");
            try
            {
                await Storage.ReadyAsync();
                var viewModel = new SelmeRaMainPageViewModel();
                // The licence state is read after the OnAppearing navigation has run.
                await viewModel.NavigateCommand.ExecuteAsync("OnAppearing");
                Assert.True(viewModel.IsLicenseInactive);
            }
            finally
            {
                // Cleared in finally so later tests in the same process do not see these settings.
                Environment.SetEnvironmentVariable(SelmeRaMainPageViewModel.LicenseKeySetting, null);
                Environment.SetEnvironmentVariable(SelmeRaMainPageViewModel.LicenseSeedSetting, null);
                Environment.SetEnvironmentVariable(SelmeRaMainPageViewModel.LicenseSecretSetting, null);
            }
        }

        [Fact]
        public async Task CoverGridShowsEachBookWithCoverAuthorAndCounts()
        {
            var s = await screen.Value;
            var cover = s.Cover(s.Book.RowKey);
            // Likes and the author image arrive after the cover itself, so the test waits for
            // both.
            await Until(() => cover.LikeCount == "2" && cover.UserTImage != null);

            Assert.Equal("Moon River", cover.TitleText);
            Assert.Equal("A night walk", cover.AbstractText);
            // Shown as the long form of the local date of the creation time.
            Assert.Equal(s.Book.DocumentCreationTimeStamp.ToLocalTime().Date.ToLongDateString(), cover.TimeStamp);
            Assert.Equal("7Q2K", cover.PELTAVIAObjetCode);
            // MDXKind Story is shown upper-cased.
            Assert.Equal("STORY", cover.StoryKindText);
            Assert.Equal("Hana Kim", cover.User);
            // 1234 reads are shown as 1.2K.
            Assert.Equal("1.2K", cover.ViewCount);
            string coverFile = Assert.IsType<FileImageSource>(cover.CoverImage).File;
            // The cover blob is downloaded to a file under the app's cache directory.
            Assert.StartsWith(FileSystem.CacheDirectory, coverFile);
            Assert.True(File.Exists(coverFile));
            string text = await s.Host.PrintAsync();
            Assert.Contains("Label Text=\"Hana Kim\"", text);
            Assert.Contains("Image Source=" + coverFile, text);
        }

        [Fact]
        public async Task CoverWhoseBlobIsMissingShowsTheDefaultImage()
        {
            var s = await screen.Value;
            var cover = s.Cover(s.MissingCover);
            await Until(() => cover.CoverImage != null);

            // A missing cover blob falls back to the bundled default image.
            Assert.Equal("noimage_200.png", Assert.IsType<FileImageSource>(cover.CoverImage).File);
            Assert.Equal("No Cover", cover.TitleText);
        }

        [Fact]
        public async Task BookWhoseAuthorIsNotInTheUserTableShowsNoAuthor()
        {
            var s = await screen.Value;
            var cover = s.Cover(s.NoAuthor);
            await Until(() => cover.TitleText == "Nobody's");
            // After the title appears, the extra half second gives a late author lookup time to
            // set User before the assertions.
            await Task.Delay(500);

            Assert.Equal("", cover.User);
            Assert.Null(cover.UserTImage);
        }

        [Fact]
        public async Task SelectingACoverOpensItsCardUnderTheOverlayAndTheBackdropClosesIt()
        {
            var s = await screen.Value;
            var cover = s.Cover(s.Book.RowKey);
            await Until(() => cover.LikeCount == "2");
            // The card is the Grid whose context is this cover and whose parent is the
            // CollectionView.
            var card = s.Host.Find<Grid>().Single(g => g.BindingContext == cover && g.Parent is CollectionView);
            var panel = s.Host.Find<SelviMexContentViewPanel>().Single();

            await s.Host.TapAsync(card);

            Assert.Same(cover, s.ViewModel.CurrentSelviMexCoverViewModel);
            Assert.True(panel.IsVisible);
            // Walk yields the panel and its descendants, and only their elements are kept.
            var shown = AppHost.Walk(panel).Select(e => e.Element).ToList();
            var qr = shown.OfType<SfBarcodeGenerator>().Single();
            Assert.Equal(cover.MicroQRCode, qr.Value);
            // A non-null Png shows that the QR code was rendered.
            Assert.NotNull(qr.Png);
            Assert.Contains(shown.OfType<Image>(), i => i.Source == cover.CoverImage);
            var labels = shown.OfType<Label>().Select(l => l.FormattedText?.ToString() ?? l.Text).ToList();
            Assert.Contains("Moon River", labels);
            Assert.Contains("Hana Kim", labels);
            Assert.Contains("1.2K", labels);
            Assert.Contains("7Q2K", labels);
            // The licence overlay stays the top layer.
            var layers = ((Grid)((ContentPage)s.Host.Page).Content).Children.OfType<VisualElement>().Where(v => v.IsVisible);
            // The last visible child of the page's root Grid is the top layer.
            Assert.IsType<LicenseView>(layers.Last());

            // The backdrop is the first view in the panel carrying a TouchBehavior.
            await s.Host.TapAsync(shown.OfType<View>().First(v => v.Behaviors.OfType<TouchBehavior>().Any()));

            Assert.False(panel.IsVisible);
        }

        [Fact]
        public async Task PageWidthSetsTheGridsTileSpan()
        {
            var s = await screen.Value;
            var layout = (GridItemsLayout)s.Host.Find<UIMainViewPanel>().Single().FindByName<CollectionView>("collectionView").ItemsLayout;

            await PlatformServices.RunOnMainThreadAsync(() =>
            {
                ((IView)s.Host.Page).Arrange(new Rect(0, 0, 1000, 1800));
                return Task.CompletedTask;
            });

            Assert.Equal(3, s.ViewModel.ViewTileSpan);
            Assert.Equal(3, layout.Span);
        }

        [Fact]
        public async Task TimerScrollsTheGridToTheNextCoverWrappingAround()
        {
            var s = await screen.Value;
            var cover = s.Cover(s.Book.RowKey);
            var grid = s.Host.Find<UIMainViewPanel>().Single().FindByName<CollectionView>("collectionView");
            // Completes on the first scroll request for this cover only, so scrolls to other
            // covers are ignored.
            var scrolled = new TaskCompletionSource<ScrollToRequestEventArgs>();
            grid.ScrollToRequested += (sender, e) =>
            {
                if (e.Item == cover)
                    scrolled.TrySetResult(e);
            };

            await PlatformServices.RunOnMainThreadAsync(() =>
            {
                // Adding Count makes the tick number wrap around. With n covers and this cover at
                // index i, tick i + n lands back on i.
                int index = s.ViewModel.PELTAVIAObjetItems.IndexOf(cover) + s.ViewModel.PELTAVIAObjetItems.Count;
                // SysTimerElapsed takes an elapsed time, and index * ScrollTickInterval is the
                // time of that tick.
                s.ViewModel.SysTimerElapsed(index * SelmeRaMainPageViewModel.ScrollTickInterval);
                return Task.CompletedTask;
            });

            // Fails if no scroll to this cover arrives within 10 seconds.
            var request = await scrolled.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(ScrollToPosition.Start, request.ScrollToPosition);
            Assert.True(request.IsAnimated);
        }

        [Fact]
        public void TicksWithNoCoversSendNothingAndDoNotThrow()
        {
            // A fresh view model has no covers to scroll to.
            var viewModel = new SelmeRaMainPageViewModel();
            // The hosts' page timers send from their own threads; only sends from this one count.
            int thread = Environment.CurrentManagedThreadId;
            var sent = new List<ViewActionMessage>();
            // The list itself is the recipient, so Unregister below can remove exactly this
            // handler.
            WeakReferenceMessenger.Default.Register<List<ViewActionMessage>, ViewActionMessage>(sent, (list, m) =>
            {
                if (Environment.CurrentManagedThreadId == thread)
                    list.Add(m);
            });
            try
            {
                // Tick 0 and the tick one interval later both run against the empty list.
                viewModel.SysTimerElapsed(0);
                viewModel.SysTimerElapsed(SelmeRaMainPageViewModel.ScrollTickInterval);
            }
            finally
            {
                // Unregistered in finally so the messenger stops routing messages into this list
                // after the test.
                WeakReferenceMessenger.Default.Unregister<ViewActionMessage>(sent);
            }

            Assert.Empty(sent);
        }
    }
}
