/*
 * Holds the dock pane's bindable state; the instance held in State.Session is also what Core and
 * the API client read for validation and upload. Setters go through SetField, which raises
 * PropertyChanged only when the value actually changes. The view model listens to its own
 * PropertyChanged to derive dependent values: the slug and portal link from the source name, the
 * CRS and datum from the chosen source, the team and scopes from the user, the EPSG flags from the
 * local-CRS switch, and a new list entry after a successful export. The commands call into Core,
 * and the export commands store their result in ExportResult.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using galreRia.Navisworks.Commands;
using galreRia.Navisworks.GalreRiaApi.Models;

namespace galreRia.Navisworks.GalreRiaApi.ViewModels
{
    public class SessionViewModel : INotifyPropertyChanged
    {
        private bool _isAuthorized;
        private string _accessToken;
        private UserModel _user;
        private TeamModel _selectedTeam;
        private string _existingSourceSlug;
        private DataSourceViewModel _selectedSource;
        private string _newSourceName;
        private string _dataSourceSlug;
        private int? _epsg;
        private bool _isLocalCrs;
        private VerticalDatum _selectedVerticalDatum;
        private EntityScope _selectedEntityScope;
        private Mode? _selectedMode;
        private bool _isLoginButtonEnabled;
        private string _dataSourceLink;
        private Models.Result? _exportResult;
        private string _errorMessage;
        private bool _isCompany;
        private bool _isEpsgEntered;
        private bool _isActiveView3D;
        private bool _isDataSourceEntered;

        /// <summary>
        /// Each read builds a new command. The token typed into AccessToken is tried, and
        /// TryAuthorize writes it back to the session on success.
        /// </summary>
        public SetTokenCommand SetTokenCommand => new(_ => Core.TryAuthorize(AccessToken));

        /// <summary>
        /// Logout can run only while IsAuthorized is true.
        /// </summary>
        public LogoutCommand LogoutCommand => new(_ => Core.Logout(), _ => IsAuthorized);

        public OpenHyperlinkCommand OpenHyperlinkCommand => new(url => System.Diagnostics.Process.Start(url.ToString()));

        public ExportAllCommand ExportWholeModelCommand => new(_ => ExportResult = Core.Export());

        public ExportActiveCommand ExportActiveViewCommand => new(_ => ExportResult = Core.Export(true));

        public bool IsAuthorized
        {
            get => _isAuthorized;
            set => SetField(ref _isAuthorized, value);
        }

        public string AccessToken
        {
            get => _accessToken;
            set => SetField(ref _accessToken, value);
        }

        public UserModel User
        {
            get => _user;
            set => SetField(ref _user, value);
        }

        public TeamModel SelectedTeam
        {
            get => _selectedTeam;
            set => SetField(ref _selectedTeam, value);
        }

        public string ExistingSourceSlug
        {
            get => _existingSourceSlug;
            set => SetField(ref _existingSourceSlug, value);
        }

        public DataSourceViewModel SelectedSource
        {
            get => _selectedSource;
            set => SetField(ref _selectedSource, value);
        }

        public string NewSourceName
        {
            get => _newSourceName;
            set => SetField(ref _newSourceName, value);
        }

        public string DataSourceSlug
        {
            get => _dataSourceSlug;
            set => SetField(ref _dataSourceSlug, value);
        }

        public int? Epsg
        {
            get => _epsg;
            set => SetField(ref _epsg, value);
        }

        public bool IsLocalCrs
        {
            get => _isLocalCrs;
            set => SetField(ref _isLocalCrs, value);
        }

        public VerticalDatum SelectedVerticalDatum
        {
            get => _selectedVerticalDatum;
            set => SetField(ref _selectedVerticalDatum, value);
        }

        public EntityScope SelectedEntityScope
        {
            get => _selectedEntityScope;
            set => SetField(ref _selectedEntityScope, value);
        }

        public Mode? SelectedMode
        {
            get => _selectedMode;
            set => SetField(ref _selectedMode, value);
        }

        public bool IsLoginButtonEnabled
        {
            get => _isLoginButtonEnabled;
            set => SetField(ref _isLoginButtonEnabled, value);
        }

        /// <summary>
        /// Only the derivation in the PropertyChanged handler sets this.
        /// </summary>
        public string DataSourceLink
        {
            get => _dataSourceLink;
            private set => SetField(ref _dataSourceLink, value);
        }

        public Models.Result? ExportResult
        {
            get => _exportResult;
            // Raised even for an equal value, so each successful export can add its source.
            set
            {
                _exportResult = value;
                OnPropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetField(ref _errorMessage, value);
        }

        public bool IsCompany
        {
            get => _isCompany;
            set => SetField(ref _isCompany, value);
        }

        public bool IsEpsgEntered
        {
            get => _isEpsgEntered;
            set => SetField(ref _isEpsgEntered, value);
        }

        public bool IsActiveView3D
        {
            get => _isActiveView3D;

            set => SetField(ref _isActiveView3D, value);
        }

        public bool IsDataSourceEntered
        {
            get => _isDataSourceEntered;
            set => SetField(ref _isDataSourceEntered, value);
        }

        /// <summary>
        /// UpdateDataSources replaces its contents, and a successful export appends to it.
        /// Core.Export checks it for duplicate names.
        /// </summary>
        public ObservableCollection<DataSourceViewModel> DataSources { get; set; } = new();

        public ObservableCollection<EntityScope> EntityScopes { get; private set; } = new();

        public ObservableCollection<VerticalDatum> VerticalDatumValues { get; private set; } = new();

        public SessionViewModel()
        {
            UpdateVerticalDatumValues();
            // From here on, every later property change runs through the derivation handler below.
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Runs inside the setter that raised the event, so one assignment can cascade. For
        /// example, setting NewSourceName also sets DataSourceSlug and DataSourceLink, and those
        /// raise their own events. Properties without a case change nothing else.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(NewSourceName):
                    State.Session.NewSourceName = NewSourceName;
                    DataSourceSlug = Core.BuildDataSourceSlug(NewSourceName);
                    // For "Site A", the slug is "site-a" and the link is
                    // PortalUrl/sources/{CompanySlug}/site-a/config. With no user, the company
                    // segment is empty.
                    DataSourceLink = $"{State.PortalUrl}/sources/{User?.CompanySlug}/{DataSourceSlug}/config";
                    break;

                case nameof(ExistingSourceSlug):
                    State.Session.ExistingSourceSlug = ExistingSourceSlug;
                    DataSourceSlug = ExistingSourceSlug;
                    DataSourceLink = $"{State.PortalUrl}/sources/{User?.CompanySlug}/{DataSourceSlug}/config";
                    // Only the existing-source path updates this flag; typing a new name leaves it
                    // as it was.
                    IsDataSourceEntered = !string.IsNullOrEmpty(ExistingSourceSlug);
                    break;

                case nameof(SelectedSource):
                    // A chosen source brings its CRS, datum and local flag with it. Clearing the
                    // selection resets them to no EPSG, Egm2008 and not local. Setting IsLocalCrs
                    // here triggers that property's own case.
                    Epsg = SelectedSource?.Crs;
                    SelectedVerticalDatum = SelectedSource?.Datum ?? VerticalDatum.Egm2008;
                    IsLocalCrs = SelectedSource?.IsLocalCrs ?? false;
                    break;

                case nameof(User):
                    OnUserChanged();
                    break;

                case nameof(IsLocalCrs):
                    // A local CRS drops the EPSG and counts it as entered, and Core.Export skips
                    // its EPSG check in this case. Switching back counts it as entered only if a
                    // value remains, and after a switch to local none does.
                    if (IsLocalCrs)
                    {
                        Epsg = null;
                        IsEpsgEntered = true;
                    }
                    else
                    {
                        IsEpsgEntered = Epsg.HasValue;
                    }

                    break;

                case nameof(ExportResult):
                    OnExportResultChanged();
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static Equals treats two nulls as equal, so setting null twice raises nothing.
            if (Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnUserChanged()
        {
            if (User == null)
                return;

            // A team user starts with their first team, and a company user with none. A null user
            // returns early and leaves the team and scopes as they are, and ClearSession clears
            // those itself.
            SelectedTeam = User.IsTeam ? User.Teams[0] : null;
            IsCompany = !User.IsTeam;
            UpdateEntityScopeValues();
        }

        private void OnExportResultChanged()
        {
            // Only Succeeded adds a source. Failed and null, as set by ClearSession, do nothing.
            if (ExportResult != Models.Result.Succeeded)
                return;

            if (DataSources.Any(d => d.Slug.Equals(DataSourceSlug, System.StringComparison.OrdinalIgnoreCase)))
                return;

            // The new entry keeps the CRS settings used for the export, so choosing it later
            // restores them. The duplicate check above ignores case, so exporting again to the
            // same source adds nothing.
            DataSources.Add(new DataSourceViewModel { Slug = DataSourceSlug, Crs = Epsg, Datum = SelectedVerticalDatum, IsLocalCrs = IsLocalCrs });
        }

        /// <summary>
        /// Each assignment runs the handler. ExistingSourceSlug = null sets DataSourceSlug to null
        /// and IsDataSourceEntered to false. NewSourceName = null then turns DataSourceSlug into ""
        /// through BuildDataSourceSlug. IsLocalCrs = false sets IsEpsgEntered from whatever Epsg
        /// still holds.
        /// </summary>
        public void ClearSession()
        {
            IsAuthorized = false;
            AccessToken = null;
            User = null;
            SelectedTeam = null;
            DataSources.Clear();
            EntityScopes.Clear();
            ExistingSourceSlug = null;
            NewSourceName = null;
            SelectedMode = null;
            SelectedVerticalDatum = VerticalDatum.Egm2008;
            ExportResult = null;
            IsLocalCrs = false;
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Clears the list first, so it replaces the previous contents. Observers see one reset and
        /// then one add per item.
        /// </summary>
        public void UpdateDataSources(System.Collections.Generic.IEnumerable<DataSourceViewModel> dataSourceViewModels)
        {
            DataSources.Clear();
            foreach (var viewModel in dataSourceViewModels)
            {
                DataSources.Add(viewModel);
            }
        }

        /// <summary>
        /// Team users cannot choose CompanyScope. Defaulting to the first remaining value keeps
        /// SelectedEntityScope within the list.
        /// </summary>
        private void UpdateEntityScopeValues()
        {
            EntityScopes.Clear();

            var values = (EntityScope[])System.Enum.GetValues(typeof(EntityScope));
            if (User?.IsTeam ?? false)
            {
                values = values.Except(new[] { EntityScope.CompanyScope }).ToArray();
            }

            foreach (var item in values)
            {
                EntityScopes.Add(item);
            }

            // Enum.GetValues orders the members by their underlying value, so the default is the
            // lowest value still in the list.
            SelectedEntityScope = EntityScopes.First();
        }

        private void UpdateVerticalDatumValues()
        {
            VerticalDatumValues.Clear();
            // The datum list is sorted by name, not by value. The default stays Egm2008 whatever
            // the order.
            foreach (var item in ((VerticalDatum[])System.Enum.GetValues(typeof(VerticalDatum))).OrderBy(d => d.ToString()))
            {
                VerticalDatumValues.Add(item);
            }

            SelectedVerticalDatum = VerticalDatum.Egm2008;
        }
    }
}
