/*
 * Builds a bindable list item for one PELTAVIA objet entity. The entity constructor stores the
 * entity, creates command parameters keyed by its RowKey, and posts LoadContent to the main thread
 * without waiting for it. LoadContent fetches the cover image and the owner's user record and
 * thumbnail, then sets label and icon properties. The generated observable properties raise change
 * notifications, so bound views update as each value is assigned. Update runs the same load again
 * against the stored Entity.
 */
using System;
using CommunityToolkit.Mvvm.Input;

using System.Windows.Input;

using VelleRio.CloudService.Azure.TableDataEntity;
using DravaRen.Helpers;

using VelleRio.CloudService.Azure.CloudServices;
using CommunityToolkit.Mvvm.Messaging;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.PlatformConfiguration;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SolraBex.ViewModel
{
    public partial class PELTAVIAObjetViewModel : ObservableObject
    {
        bool _isLoaded = false;
        public string MessageID { get; set; }
        public ICommand? LoadedCommand { get; set; } = null;
        public string? Kind { get; set; }

        [ObservableProperty]
        private ImageSource _coverImage;

        [ObservableProperty]
        private string _objetKindName = string.Empty;

        [ObservableProperty]
        private string _flagIcon = "books_100.png";

        [ObservableProperty]
        private string _objetNameText = string.Empty;

        [ObservableProperty]
        private string _postingStatus = string.Empty;

        [ObservableProperty]
        private string _titleText = string.Empty;

        [ObservableProperty]
        private string _descriptionText = string.Empty;

        [ObservableProperty]
        private string _date = string.Empty;

        [ObservableProperty]
        private string _pELTAVIAObjetClassCode = string.Empty;

        [ObservableProperty]
        private string _pELTAVIAObjetCode = string.Empty;

        [ObservableProperty]
        private string _objetOwnerKind = string.Empty;

        [ObservableProperty]
        private string _objetOwner = string.Empty;

        [ObservableProperty]
        private ImageSource _objetOwnerTImage;

        [ObservableProperty]
        private string _iconFuncGeoGeo = string.Empty;

        [ObservableProperty]
        private bool _isActiveStoryChat;

        [ObservableProperty]
        private string _iconFuncKind = string.Empty;
        [ObservableProperty]
        private string _iconFuncGroup = string.Empty;

        [ObservableProperty]
        private string _iconFuncHasCommunity = string.Empty;

        [ObservableProperty]
        private bool _isSelected;


        public string? Guid { get; set; }
        public string ObjetKind { get; set; }
        public string Mode { get; set; }
        public string Status { get; set; }
        public PELTAVIAObjetDataEntity? Entity { get; set; }
        public ICommand? Command { get; set; }
        public CommandParamData? CommandParam { get; set; } = null;
        public CommandParamData? LongPressCommandParam { get; set; } = null;
        public CommandParamData? MoreMenuCommandParam { get; set; } = null;
        public CommandParamData? PELTAVIAObjetCodeMenuCommandParam { get; set; } = null;

        public string TagData { get; set; }
        public string Option { get; set; }
        /// <summary>
        /// Creates an empty item with no entity and no command parameters, and schedules no
        /// loading.
        /// </summary>
        public PELTAVIAObjetViewModel()
        {
        }
        public PELTAVIAObjetViewModel(PELTAVIAObjetDataEntity entity, bool hasMoreMenu = true)
        {
            Entity = entity;
            // Each parameter pairs the entity RowKey with an action string, so one shared command
            // handler can tell which item was used and by which gesture.
            CommandParam = new CommandParamData { Guid = entity.RowKey, CommandParam = "Select" };
            LongPressCommandParam = new CommandParamData { Guid = entity.RowKey, CommandParam = "LongPressSelect" };
            // Without a more menu, MoreMenuCommandParam stays null.
            if (hasMoreMenu)
            {
                MoreMenuCommandParam = new CommandParamData { Guid = entity.RowKey, CommandParam = "MoreMenuSelect" };
            }
            PELTAVIAObjetCodeMenuCommandParam = new CommandParamData { Guid = entity.RowKey, CommandParam = "PELTAVIAObjetCodeSelect" };

            // The constructor does not wait for loading. Content is filled in later on the main
            // thread, and the bound properties update as each value arrives. Exceptions from the
            // load never reach the caller; they are traced here, where nothing else observes them.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await LoadContent(entity);
                }
                catch (Exception ex)
                {
                    // Message, inner message and stack trace go into one line tagged with the
                    // runtime type name.
                    System.Diagnostics.Trace.WriteLine($"{this.GetType().Name}= {ex.Message}{ex.InnerException?.Message} {ex.StackTrace}");
                }
            });
        }
        /// <summary>
        /// Runs in a fixed order: cover image, name, location icon, owner, then kind icon; later
        /// steps may overwrite owner values set by earlier ones.
        /// </summary>
        async Task LoadContent(PELTAVIAObjetDataEntity entity)
        {
            // A null or empty cover name falls back to "CO_objet.png" from the same container; a
            // named cover is fetched with the extra "coverimage" argument.
            if (string.IsNullOrEmpty(entity.CoverImage))
            {
                this.CoverImage = await SCUtility.Instance.GetImageFileAsync(PELTAVIAObjetServiceManager.PELTAVIAObjetDataContainer, "CO_objet.png");
            }
            else
            {
                this.CoverImage = await SCUtility.Instance.GetImageFileAsync(PELTAVIAObjetServiceManager.PELTAVIAObjetDataContainer, entity.CoverImage, "coverimage");
            }

            this.ObjetNameText = entity.ObjetName;
            // "Active" and "ActiveBound" both show the location icon; any other status, including
            // null, clears it.
            switch (entity.GCStatus)
            {
                case "Active": 
                    IconFuncGeoGeo = "location_96.png";
                    break;
                case "ActiveBound": 
                    IconFuncGeoGeo = "location_96.png";
                    break;
                default:
                    IconFuncGeoGeo = null;
                    break;
            }
           
            PELTAVIAPlatformUserSignInItemEntity userEntity;
            // With a CreatorGuid, that user is looked up by RowKey; otherwise the entity's
            // PartitionKey is used as the owner's user RowKey. The column list limits which fields
            // the lookup returns.
            if (!string.IsNullOrEmpty(entity.CreatorGuid))
            {
                string[] columns = { "RowKey", "PartitionKey", "UserName", "UserPhotoThumbnail", "UserID" };
                userEntity = await PELTAVIAObjetServiceManager.Instance.GetTableDataItemAsync<PELTAVIAPlatformUserSignInItemEntity>((e) => e.RowKey == entity.CreatorGuid, columns);
                // When no user is found, the owner properties keep their earlier values, which are
                // empty on the first load or left over from a previous Update.
                if (userEntity != null)
                {

                    this.ObjetOwnerTImage = await SCUtility.Instance.GetUserTImageSourceByGuidAsync(userEntity?.RowKey);
                    this.ObjetOwner = userEntity?.UserName;
                    this.ObjetOwnerKind = "Commerical Collection";
                }
            }
            else
            {
                string[] columns = { "RowKey", "PartitionKey", "UserName", "UserPhotoThumbnail", "UserID" };
                userEntity = await PELTAVIAObjetServiceManager.Instance.GetTableDataItemAsync<PELTAVIAPlatformUserSignInItemEntity>((e) => e.RowKey == entity.PartitionKey, columns);
                if (userEntity != null)
                {
                    this.ObjetOwnerTImage = await SCUtility.Instance.GetUserTImageSourceByGuidAsync(userEntity?.RowKey);
                    this.ObjetOwner = userEntity?.UserName;
                    this.ObjetOwnerKind = "My Objet Collection";
                }

                // The signed-in user, when present, replaces the label set above: a PartitionKey
                // equal to that user's RowKey gives one label, any other owner the other. With no
                // signed-in user, the earlier label stays.
                var userentity = GlobalParameters.Instance.UserEntity;
                if(userentity != null)
                {
                    if(userentity.RowKey == entity.PartitionKey)
                        ObjetOwnerKind = "내 오브제";
                    else
                        ObjetOwnerKind = "링크 오브제";
                }
                // "CObjetDevice" and "CObjet" replace all three owner properties with a default
                // image and fixed labels, whatever the lookups found. This check runs only when
                // CreatorGuid is empty.
                switch(entity.Kind)
                {
                    case "CObjetDevice":
                    case "CObjet": 
                        ObjetOwnerTImage = SCUtility.Instance.GetDefaultImage("PELTAVIAObjet");
                        ObjetOwner = "엑시 오브제";
                        ObjetOwnerKind = "Computing Objet";
                        break;
                }
            }
            // Reads the view model's own Kind, not entity.Kind, and only after the image and user
            // lookups have been awaited. "LinkedObjet" gets the favorites icon; "MyObjet", null
            // and every other value get the object icon.
            switch (Kind)
            {
                case "LinkedObjet": IconFuncKind = "addfavorites_96.png"; break;
                case "MyObjet":
                default: IconFuncKind = "object_wf_96.png"; break;
            }
        }

        /// <summary>
        /// Unlike the constructor's load, this one is awaited by the caller, so its exceptions
        /// reach the caller. It needs Entity to be set, which only the entity constructor does.
        /// </summary>
        public async Task Update()
        {
            await LoadContent(this.Entity);
        }
    }
}
