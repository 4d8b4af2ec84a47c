/*
 * Backs one book cover tile: the entity constructor maps a stored book record's mode and kind to
 * display labels. The Loaded command then fetches the cover image, text fields and author
 * thumbnail once, and Update fills the view and like counts from separate table queries. Each
 * instance carries Select, LongPressSelect and MoreMenuSelect parameters tagged with its Guid, so
 * shared command handlers can tell which tile and gesture fired. IsSelected drives highlight
 * colour and opacity, but only while MenuCommand is unset.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;



namespace SolraBex.ViewModel
{
    public partial class SelviMexCoverViewModel : ObservableObject
    {
        /// <summary>
        /// The CommunityToolkit source generator turns each field marked this way into a public
        /// property that raises change notification; width and height start as NaN rather than
        /// zero.
        /// </summary>
        [ObservableProperty]
        double _viewWidth = double.NaN;

        [ObservableProperty]
        double _viewHeight = double.NaN;

        [ObservableProperty]
        string _titleText = string.Empty;

        [ObservableProperty]
        string _timeStamp = string.Empty;

        [ObservableProperty]
        string _abstractText = string.Empty;

        [ObservableProperty]
        ImageSource? _coverImage;

        [ObservableProperty]
        ImageSource? _userTImage;
     
        [ObservableProperty]
        string _user = string.Empty;

        [ObservableProperty]
        string _flagIcon = "books_100.png";
              
        [ObservableProperty]
        string _postingStatus = string.Empty;

        [ObservableProperty]
        string _pELTAVIAObjetCode = string.Empty;

        [ObservableProperty]
        string _pELTAVIAObjetClassCode = string.Empty;

        [ObservableProperty]
        string _storyKindText = string.Empty;

        [ObservableProperty]
        string _likeCount = "0";

        [ObservableProperty]
        string _viewCount = "0";

        [ObservableProperty]
        string _bookMode = string.Empty;

        public string MicroQRCode { get; set; } = "http://wwww.bookcover.example";

        [ObservableProperty]
        ICommand _command;

        [ObservableProperty]
        ICommand _menuCommand;


        public SelviMexCoverViewModel()
        {
        }

        /// <summary>
        /// Sets only the command parameters, leaving Entity and Guid null, so Loaded and Update
        /// need the entity constructor.
        /// </summary>
        public SelviMexCoverViewModel(string guid)
        {
           
            CommandParam = new CommandParamData { Guid = guid, CommandParam= "Select" };
            LongPressCommandParam = new CommandParamData { Guid = guid, CommandParam = "LongPressSelect" };
            MoreMenuCommandParam = new CommandParamData { Guid = guid, CommandParam = "MoreMenuSelect" };
        }
        
        /// <summary>
        /// Guid is taken from the entity's RowKey, so Guid and Entity.RowKey hold the same value
        /// for tiles built here.
        /// </summary>
        public SelviMexCoverViewModel(VelleRio.CloudService.Azure.TableDataEntity.SelviMexDataEntity  entity)
        {
            Entity = entity;
            Guid = entity.RowKey;
            CommandParam = new CommandParamData { Guid = entity.RowKey, CommandParam = "Select" };
            LongPressCommandParam = new CommandParamData { Guid = entity.RowKey, CommandParam = "LongPressSelect" };
            MoreMenuCommandParam = new CommandParamData { Guid = entity.RowKey, CommandParam = "MoreMenuSelect" };


            // A BookMode or MDXKind value not listed below leaves the matching label as an empty
            // string.
            switch (entity.BookMode)
            {
                case "MyHomePageBook":
                    BookMode = "My Home";

                    break;
                case "MyStoryBook":
                    BookMode = "My Story";

                    break;
                case "MyMemoBook":
                    BookMode = "My Memo";

                    break;
            }

            switch (entity.MDXKind)
            {
                case "Story":
                    StoryKindText = "STORY";
                    break;

                case "TimeLine":
                    StoryKindText = "TIMELINE";
                    break;

                case "ShortStory":
                    StoryKindText = "SHORT";
                    break;

                case "Social":
                    StoryKindText = "SOCIAL";
                    break;
            }

        }

        private bool _isLoaded;

        /// <summary>
        /// The generator exposes this as LoadedCommand.
        /// </summary>
        [RelayCommand]
        async Task Loaded()
        {
            var entity = Entity;
            // The flag is set before the first await, so a second invocation while loading is
            // still in progress does nothing.
            if (_isLoaded == false)
            {
                _isLoaded = true;

                // Text fields are copied only together with the cover fetch, so a cover image
                // assigned before loading also skips TitleText, AbstractText and the codes.
                if (CoverImage == null)
                {
                    CoverImage = await DravaRen.Helpers.SCUtility.Instance.GetImageFileAsync(VelleRio.CloudService.Azure.CloudServices.PELTAVIAObjetServiceManager.SelviMexDataContainer, entity.CoverImage, "coverimage");

                    TitleText = entity.TitleText;
                    AbstractText = entity.AbstractText;

                    // Converts to local time before taking the date, so the shown day follows the
                    // device's zone, then formats it with the current culture's long date pattern.
                    TimeStamp = entity.DocumentCreationTimeStamp.ToLocalTime().Date.ToLongDateString();

                    PELTAVIAObjetCode = entity.PELTAVIAObjetCode;
                    PELTAVIAObjetClassCode = entity.PELTAVIAObjetClassCode;
                    SelviMexKind = entity.MDXKind;
                }

                if (UserTImage == null)
                {
                    // Only these columns are requested; the filter accepts a user whose RowKey or
                    // UserID equals the book entity's PartitionKey.
                    string[] cp = { "RowKey", "PartitionKey", "UserName", "UserPhotoThumbnail", "UserID" };
                    var userEntity = await VelleRio.CloudService.Azure.CloudServices.PELTAVIAObjetServiceManager.Instance.GetTableDataItemAsync<VelleRio.CloudService.Azure.TableDataEntity.PELTAVIAPlatformUserSignInItemEntity>(e => e.RowKey == entity.PartitionKey || e.UserID == entity.PartitionKey, cp);
              
                    if (userEntity != null)
                    {
                        UserTImage = await DravaRen.Helpers.SCUtility.Instance.GetUserTImageSourceByGuidAsync(userEntity?.RowKey);

                        User = userEntity?.UserName;
                    }
                }

                Update();




               
            }


        }

        /// <summary>
        /// Raises PropertyChanged for the given name so bindings reread that property.
        /// </summary>
        public void Update(string property)
        {
            OnPropertyChanged(property);
        }

        public async void Update()
        {
            // Requesting only IndexData keeps the read small; the observation row is found by this
            // tile's Guid and the SelviMexRead kind.
            string[] cp = { "IndexData" };
            var ob = await VelleRio.CloudService.Azure.CloudServices.PELTAVIAObjetServiceManager.Instance.GetTableDataItemAsync<VelleRio.CloudService.Azure.TableDataEntity.PELTAVIAObjetObservationDataEntity>(e => e.PartitionKey
              == Guid && e.Kind == "SelviMexRead", cp);

            if (ob != null)
            {
                // FormattedCount turns the raw number into display text; a null result becomes an
                // empty string.
                ViewCount = DravaRen.Helpers.Utility.FormattedCount(ob.IndexData) ?? "";
            }

            // Each LikeIt reaction row is counted; only ItemGuid is fetched because the number of
            // rows is all that is needed.
            cp = new string[] { "ItemGuid" };
            var reactions =  await VelleRio.CloudService.Azure.CloudServices.PELTAVIAObjetServiceManager.Instance.GetTableDataAsync<VelleRio.CloudService.Azure.TableDataEntity.PELTAVIAObjetCommentDataEntity>(e => e.PartitionKey
              == Entity.RowKey && e.ObjetKind == "SelviMex" && e.Kind == "Reaction" && e.Data == "LikeIt",cp).ToListAsync();

            if (reactions != null)
            {
                LikeCount = DravaRen.Helpers.Utility.FormattedCount(reactions.Count()) ?? "";
            }
            else
                LikeCount = "0";
        }
     
        public string SelviMexClass { get; set; }

        public DravaRen.Data.DataItem Data { get; set; }
        public string SelviMexGuid { get; set; }
        public string MicroDocumentGuid { get; set; }
        public string SelviMexKind { get; set; }
        public string MicroCode { get; set; }

        public VelleRio.CloudService.Azure.TableDataEntity.SelviMexDataEntity Entity { get; set; }

        public string Guid { get; set; }

        public CommandParamData CommandParam { get; set; }

        public CommandParamData LongPressCommandParam { get; set; }

        public CommandParamData MoreMenuCommandParam {  get; set; }

        bool _isselectedItem;
        public bool IsSelected
        {
            get
            {
                return _isselectedItem;
            }
            set
            {
                // SetProperty stores the value and raises the change; the block below recolours
                // the tile only when MenuCommand is null.
                SetProperty(ref _isselectedItem, value);

                if (MenuCommand == null)
                {
                    if (_isselectedItem == true)
                    {
                        // Selected state shows orange at 0.05 opacity, and unselected shows white
                        // at 0, so unselected tiles carry no visible tint.
                        SelectedColor = Colors.Orange;
                        SelectionOpacity = 0.05;
                    }
                    else
                    {
                        SelectedColor = Colors.White;
                        SelectionOpacity = 0.00;
                    }
                    // Setting the generated properties already notifies; these calls raise the
                    // same names again, IsSelected included.
                    OnPropertyChanged("SelectedColor");
                    OnPropertyChanged("SelectionOpacity");
                    OnPropertyChanged("IsSelected");
                }

            }
        }

        [ObservableProperty]
        double _selectionOpacity;

        [ObservableProperty]
        Color _selectedColor = Colors.White;

        /// <summary>
        /// TagData, Option and ObjectData are plain properties with no change notification, so
        /// bindings do not see later updates to them.
        /// </summary>
        public string TagData { get; set; }
        public string Option { get; set; }
        public object ObjectData { get; set; }
    }
}
