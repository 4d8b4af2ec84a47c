using CommunityToolkit.Mvvm.ComponentModel;
using VelleRio.CloudService.Azure.TableDataEntity;
using System;
namespace SolraBex.ViewModel
{
    public partial class PELTAVIAObjetUserViewModel : ObservableObject
    {

        public PELTAVIAObjetUserViewModel()
        {
        }
        /// <summary>
        /// Backing field for IsSelected; write it only through the setter so that bound views get
        /// change notifications.
        /// </summary>
        private bool _isselectedItem;
        /// <summary>
        /// Builds three command parameters that carry the entity's RowKey and differ only by action
        /// string, so one Command handler can tell a tap, a long press and a more-menu request
        /// apart; Entity and Guid stay unset here.
        /// </summary>
        public PELTAVIAObjetUserViewModel(PELTAVIAObjetUserDataEntity entity)
        {
            this.CommandParam = new CommandParamData()
            {
                Guid = entity.RowKey,
                CommandParam = "Select"
            };

            this.LongPressCommandParam = new CommandParamData()
            {
                Guid = entity.RowKey,
                CommandParam = "LongPressSelect"
            };


            this.MoreMenuCommandParam = new CommandParamData()
            {
                Guid = entity.RowKey,
                CommandParam = "MoreMenuSelect"
            };
        }
        /// <summary>
        /// The toolkit generates a notifying UserRole property from this field; it starts empty,
        /// not null.
        /// </summary>
        [ObservableProperty]
        string _userRole = string.Empty;


        /// <summary>
        /// These auto-properties raise no change notifications, so a bound view shows only the
        /// values read at binding time.
        /// </summary>
        public string Date { get; set; }
        public string UserName { get; set; }
        public ImageSource UserImage { get; set; }
        public PELTAVIAObjetUserDataEntity Entity { get; set; }
        public string Guid { get; set; }





        public System.Windows.Input.ICommand Command { get; set; }
        public CommandParamData CommandParam { get; set; }
        public CommandParamData LongPressCommandParam { get; set; }
        public CommandParamData MoreMenuCommandParam { get; set; }
        public bool IsSelected {
            get => this._isselectedItem;
            set
            {
                // PropertyChanged fires only on a real change, so setting the same value twice
                // raises nothing.
                if (this._isselectedItem != value)
                {
                    this._isselectedItem = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }

        }


    }
}
