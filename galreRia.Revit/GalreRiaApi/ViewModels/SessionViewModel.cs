/*
 * Holds all session state for the publishing pane as bindable properties, shared through
 * State.Session by the UI, Core and the API client. Every setter goes through SetField, which
 * raises PropertyChanged only on a real change. The constructor subscribes the class to its own
 * event, so one assignment can cascade into others: a source name drives the slug and portal link,
 * a chosen source fills the CRS fields, and a new user refreshes the team and scope choices. The
 * export buttons raise Revit external events, so exports run later in Revit's API context rather
 * than inside the click.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.UI;
using galreRia.Revit.Commands;
using galreRia.Revit.GalreRiaApi.Models;
using Process = System.Diagnostics.Process;

namespace galreRia.Revit.GalreRiaApi.ViewModels
{
    public class SessionViewModel : INotifyPropertyChanged
    {
        private readonly ExternalEvent _wholeModelEvent;
        private readonly ExternalEvent _activeViewEvent;

        /// <summary>
        /// Each of these getters builds a new command on every read; only LogoutCommand gets a
        /// condition, IsAuthorized.
        /// </summary>
        public SetTokenCommand SetTokenCommand => 
            new SetTokenCommand(obj => { Core.TryAuthorize(AccessToken); }, null);

        public LogoutCommand LogoutCommand =>
            new LogoutCommand(obj => { Core.Logout(); }, obj => IsAuthorized);

        /// <summary>
        /// Raise only queues the request, so the click returns before any export runs; the handler
        /// runs when Revit next offers API context.
        /// </summary>
        public ExportAllCommand ExportWholeModelCommand =>
            new ExportAllCommand(obj => { _wholeModelEvent.Raise(); }, null);

        public ExportActiveCommand ExportActiveViewCommand =>
            new ExportActiveCommand(obj => { _activeViewEvent.Raise(); }, null);

        /// <summary>
        /// The command parameter's string is passed to Process.Start, which opens it with its
        /// default handler.
        /// </summary>
        public OpenHyperlinkCommand OpenHyperlinkCommand =>
            new OpenHyperlinkCommand(obj => { Process.Start(obj.ToString()); }, null);


        private bool _isAuthorized;

        public bool IsAuthorized
        {
            get => _isAuthorized;
            set => SetField(ref _isAuthorized, value);
        }

        private string _accessToken;

        public string AccessToken
        {
            get => _accessToken;
            set => SetField(ref _accessToken, value);
        }

        private UserModel _user;

        public UserModel User
        {
            get => _user;
            set => SetField(ref _user, value);
        }

        private TeamModel _selectedTeam;

        public TeamModel SelectedTeam
        {
            get => _selectedTeam;
            set => SetField(ref _selectedTeam, value);
        }

        private string _existingSourceSlug;

        public string ExistingSourceSlug
        {
            get => _existingSourceSlug;
            set => SetField(ref _existingSourceSlug, value);
        }

        private DataSourceViewModel _selectedSource;

        public DataSourceViewModel SelectedSource
        {
            get => _selectedSource;
            set => SetField(ref _selectedSource, value);
        }

        private string _newSourceName;

        public string NewSourceName
        {
            get => _newSourceName;
            set => SetField(ref _newSourceName, value);
        }

        private string _dataSourceSlug;

        public string DataSourceSlug
        {
            get => _dataSourceSlug;
            set => SetField(ref _dataSourceSlug, value);
        }

        private int? _epsg;

        public int? Epsg
        {
            get => _epsg;
            set => SetField(ref _epsg, value);
        }

        private bool _isLocalCrs;

        public bool IsLocalCrs
        {
            get => _isLocalCrs;
            set => SetField(ref _isLocalCrs, value);
        }

        private VerticalDatum _selectedVerticalDatum;

        public VerticalDatum SelectedVerticalDatum
        {
            get => _selectedVerticalDatum;
            set => SetField(ref _selectedVerticalDatum, value);
        }

        private EntityScope _selectedEntityScope;

        public EntityScope SelectedEntityScope
        {
            get => _selectedEntityScope;
            set => SetField(ref _selectedEntityScope, value);
        }

        private Mode? _selectedMode;

        public Mode? SelectedMode
        {
            get => _selectedMode;
            set => SetField(ref _selectedMode, value);
        }

        private bool _isLoginButtonEnabled;

        public bool IsLoginButtonEnabled
        {
            get => _isLoginButtonEnabled;
            set => SetField(ref _isLoginButtonEnabled, value);
        }

        private string _dataSourceLink;

        public string DataSourceLink
        {
            get => _dataSourceLink;
            // Only the PropertyChanged handler below sets the link, built from the user's company
            // slug and DataSourceSlug.
            private set => SetField(ref _dataSourceLink, value);
        }

        private Result? _exportResult;

        public Result? ExportResult
        {
            get => _exportResult;
            set => SetField(ref _exportResult, value);
        }

        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetField(ref _errorMessage, value);
        }

        /// <summary>
        /// UpdateDataSources and ClearSession change this collection's contents in place rather
        /// than replacing it.
        /// </summary>
        public ObservableCollection<DataSourceViewModel> DataSources { get; set; } =
            new ObservableCollection<DataSourceViewModel>();

        public ObservableCollection<EntityScope> EntityScopes { get; private set; } =
            new ObservableCollection<EntityScope>();

        public ObservableCollection<VerticalDatum> VerticalDatumValues { get; private set; } =
            new ObservableCollection<VerticalDatum>();


        private bool _isActiveView3D;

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


        private bool _isCompany;
        private bool _isEpsgEntered;

        private bool _isDataSourceEntered;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with EqualityComparer&lt;T&gt;.Default and returns false without raising an
        /// event when the value is unchanged. Assigning the same value therefore never re-runs the
        /// handler below, and cascades stop once values settle. propertyName is filled with the
        /// calling setter's name.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;

            field = value;
            OnPropertyChanged(propertyName);

            return true;
        }

        public SessionViewModel()
        {
            _wholeModelEvent = ExternalEvent.Create(new ExportWholeModelCommand());
            _activeViewEvent = ExternalEvent.Create(new ExportActiveViewCommand());

            // This runs before the handler is subscribed, so the default datum set here triggers
            // no cascade.
            UpdateVerticalDatumValues();

            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof yields only the member name, so the first two cases match this instance's own
            // NewSourceName and ExistingSourceSlug. For example, NewSourceName "Site A" gives
            // DataSourceSlug "site-a" and a link of PortalUrl/sources/<company>/site-a/config;
            // with no user, the company part is empty. The existing-slug case uses the slug
            // unchanged and also updates IsDataSourceEntered.
            switch (e.PropertyName)
            {
                case nameof(State.Session.NewSourceName):
                    State.Session.NewSourceName = NewSourceName;
                    DataSourceSlug = Core.BuildDataSourceSlug(NewSourceName);
                    DataSourceLink = State.PortalUrl + "/sources/" + User?.CompanySlug + "/" + DataSourceSlug + "/config";
                    break;

                case nameof(State.Session.ExistingSourceSlug):
                    State.Session.ExistingSourceSlug = ExistingSourceSlug;
                    DataSourceSlug = ExistingSourceSlug;
                    DataSourceLink = State.PortalUrl + "/sources/" + User?.CompanySlug + "/" + DataSourceSlug + "/config";
                    IsDataSourceEntered = !string.IsNullOrEmpty(ExistingSourceSlug);
                    break;

                case nameof(SelectedSource):
                    // Clearing the selection resets to Epsg null, Egm2008 and a non-local CRS.
                    // Each assignment that changes a value runs its own case; for example,
                    // IsLocalCrs going from true to false re-evaluates IsEpsgEntered.
                    Epsg = SelectedSource?.Crs;
                    SelectedVerticalDatum = SelectedSource?.Datum ?? VerticalDatum.Egm2008;
                    IsLocalCrs = SelectedSource?.IsLocalCrs ?? false;
                    break;

                case nameof(User):
                    OnUserChanged();
                    break;

                case nameof(IsLocalCrs):
                    // A local CRS needs no EPSG code, so Epsg is cleared and the code counts as
                    // entered. Otherwise, entry is judged by whether Epsg currently holds a value.
                    if (IsLocalCrs)
                    {
                        Epsg = null;
                        IsEpsgEntered = true;
                    }
                    else
                    {
                        IsEpsgEntered = Epsg != null;
                    }
                    break;
            }
        }

        private void OnUserChanged()
        {
            // A null user, as on sign-out, leaves team, company flag and scopes untouched;
            // ClearSession clears the team and scopes itself.
            if (User == null) return;

            // A team user gets their first team preselected; a company user starts with none.
            SelectedTeam = User.IsTeam ? User.Teams[0] : null;

            IsCompany = User.IsCompany;

            UpdateEntityScopeValues();
        }

        public void ClearSession()
        {
            // Each assignment that changes a value runs through the handler. Nulling
            // ExistingSourceSlug sets DataSourceSlug to null and IsDataSourceEntered to false.
            // Nulling NewSourceName then sets DataSourceSlug to "" through BuildDataSourceSlug,
            // and IsLocalCrs false re-evaluates IsEpsgEntered. SelectedEntityScope,
            // SelectedSource, Epsg and IsCompany are not reset here.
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

        public void UpdateDataSources(System.Collections.Generic.IEnumerable<DataSourceViewModel> dataSourceViewModels)
        {
            // The same collection instance is refilled, so anything bound to DataSources sees the
            // new items.
            DataSources.Clear();

            foreach (var model in dataSourceViewModels)
            {
                DataSources.Add(model);
            }
        }

        /// <summary>
        /// Team users cannot choose CompanyScope. The first remaining scope becomes the default.
        /// </summary>
        private void UpdateEntityScopeValues()
        {
            EntityScopes.Clear();

            // Enum.GetValues returns members in ascending order of their underlying values, so
            // First() below picks the lowest-valued allowed scope.
            var scopes = (EntityScope[])Enum.GetValues(typeof(EntityScope));

            if (User?.IsTeam ?? false)
            {
                scopes = scopes.Except(new []{ EntityScope.CompanyScope }).ToArray();
            }

            foreach (var scope in scopes)
            {
                EntityScopes.Add(scope);
            }

            SelectedEntityScope = EntityScopes.First();
        }

        private void UpdateVerticalDatumValues()
        {
            VerticalDatumValues.Clear();

            // Names are sorted alphabetically for display, and Egm2008 is the default whatever its
            // position.
            foreach (var value in ((VerticalDatum[])Enum.GetValues(typeof(VerticalDatum))).OrderBy(d => d.ToString()))
            {
                VerticalDatumValues.Add(value);
            }

            SelectedVerticalDatum = VerticalDatum.Egm2008;
        }
    }
}
