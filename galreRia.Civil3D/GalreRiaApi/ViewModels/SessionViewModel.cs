/*
 * Holds the bindable state of one session: token, user, chosen data source, CRS and datum
 * settings, export mode, type and result. Every property change raises PropertyChanged, and the
 * constructor subscribes the class's own handler to that event, so one change cascades into
 * others: a source name or slug sets DataSourceSlug and DataSourceLink, a selected source fills
 * Epsg, datum and local-CRS flag, a new User rebuilds EntityScopes, and a successful ExportResult
 * appends the exported source to DataSources. Commands are built anew on each read, and all but
 * the hyperlink one call Core. ClearSession resets the state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Geometry;
using galreRia.Civil3D.Commands;
using galreRia.Civil3D.GalreRiaApi.Models;
using Type = galreRia.Civil3D.GalreRiaApi.Models.Type;

namespace galreRia.Civil3D.GalreRiaApi.ViewModels
{
    public class SessionViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Fields, backing store properties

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
        private Type? _selectedType;
        private bool _isLoginButtonEnabled;
        private string _dataSourceLink;
        private Result? _exportResult;
        private string _errorMessage;
        private bool _isCompany;
        private bool _isEpsgEntered;
        private bool _isActiveView3D;
        private bool _isDataSourceEntered;
        private bool _isTypeSelected;

        #endregion

        #region Public properties

        /// <summary>
        /// Tries to authorize with the entered access token
        /// </summary>
        public SetTokenCommand SetTokenCommand =>
            new SetTokenCommand(
                (obj) =>
                {
                    // AccessToken is read when the command runs, not when it is built, so the
                    // current token text is used.
                    Core.TryAuthorize(AccessToken);
                });

        /// <summary>
        /// Logs out of the current session
        /// </summary>
        public LogoutCommand LogoutCommand =>
            new LogoutCommand(
                (obj) =>
                {
                    // The second delegate below ties the command's availability check to
                    // IsAuthorized.
                    Core.Logout();
                },
                (obj) => IsAuthorized);

        /// <summary>
        /// Opens link in browser
        /// </summary>
        public OpenHyperlinkCommand OpenHyperlinkCommand =>
            new OpenHyperlinkCommand(
                (obj) => { System.Diagnostics.Process.Start(obj.ToString()); },
                null
            );

        /// <summary>
        /// Exports whole model
        /// </summary>
        public ExportAllCommand ExportWholeModelCommand =>
            new ExportAllCommand(
                (obj) =>
                {
                    // The returned result goes through the ExportResult setter, which runs
                    // OnExportResultChanged via the cascade handler.
                    ExportResult = Core.Export(false);
                });

        /// <summary>
        /// Exports active view
        /// </summary>
        public ExportActiveCommand ExportActiveViewCommand =>
            new ExportActiveCommand(
                (obj) =>
                {
                    // Same flow as the whole-model export, with true selecting the active view.
                    ExportResult = Core.Export(true);
                });

        /// <summary>
        /// Use this to track successful authorization
        /// </summary>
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

        /// <summary>
        /// Changing User runs OnUserChanged, which picks the default team, sets IsCompany and
        /// rebuilds EntityScopes.
        /// </summary>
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

        /// <summary>
        /// A change is mirrored to State.Session and becomes DataSourceSlug, which drives the
        /// portal link and the entry added after a successful export.
        /// </summary>
        public string ExistingSourceSlug
        {
            get => _existingSourceSlug;
            set => SetField(ref _existingSourceSlug, value);
        }

        /// <summary>
        /// Selecting a source copies its Crs, Datum and IsLocalCrs into Epsg, SelectedVerticalDatum
        /// and IsLocalCrs; null clears Epsg and falls back to Egm2008 and false.
        /// </summary>
        public DataSourceViewModel SelectedSource
        {
            get => _selectedSource;
            set => SetField(ref _selectedSource, value);
        }

        /// <summary>
        /// Each change is turned into DataSourceSlug by Core.BuildDataSourceSlug.
        /// </summary>
        public string NewSourceName
        {
            get => _newSourceName;
            set => SetField(ref _newSourceName, value);
        }

        /// <summary>
        /// Slug that an export targets; it comes from NewSourceName or ExistingSourceSlug,
        /// whichever changed last.
        /// </summary>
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

        /// <summary>
        /// Turning it on clears Epsg and counts the EPSG input as entered; turning it off makes
        /// IsEpsgEntered depend on whether Epsg has a value.
        /// </summary>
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

        /// <summary>
        /// Choosing Vector forces IsLocalCrs off; IsTypeSelected follows whether any type is set.
        /// </summary>
        public Type? SelectedType
        {
            get => _selectedType;
            set => SetField(ref _selectedType, value);
        }


        public bool IsLoginButtonEnabled
        {
            get => _isLoginButtonEnabled;
            set => SetField(ref _isLoginButtonEnabled, value);
        }

        /// <summary>
        /// Only the cascade handler sets it, as PortalUrl + "/sources/" + CompanySlug + "/" +
        /// DataSourceSlug + "/config"; a null User or slug yields an empty segment, since string
        /// concatenation treats null as empty.
        /// </summary>
        public string DataSourceLink
        {
            get => _dataSourceLink;
            private set => SetField(ref _dataSourceLink, value);
        }

        /// <summary>
        /// Null means no result is shown; ClearSession and the page set it back to null.
        /// </summary>
        public Result? ExportResult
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

        /// <summary>
        /// The page's EPSG text handler also writes this flag, so it reflects the text box as well
        /// as Epsg.
        /// </summary>
        public bool IsEpsgEntered
        {
            get => _isEpsgEntered;
            set => SetField(ref _isEpsgEntered, value);
        }

        /// <summary>
        /// Computed once in the constructor and not recomputed later.
        /// </summary>
        public bool IsActiveView3D
        {
            get => _isActiveView3D;
            set => SetField(ref _isActiveView3D, value);
        }

        /// <summary>
        /// Set here from ExistingSourceSlug and by the page according to the selected mode.
        /// </summary>
        public bool IsDataSourceEntered
        {
            get => _isDataSourceEntered;
            set => SetField(ref _isDataSourceEntered, value);
        }
        public bool IsTypeSelected
        {
            get => _isTypeSelected;
            set => SetField(ref _isTypeSelected, value);
        }

        #endregion

        #region Collections

        /// <summary>
        /// Refilled by UpdateDataSources and extended by each successful export of a source not yet
        /// listed.
        /// </summary>
        public ObservableCollection<DataSourceViewModel> DataSources { get; set; } =
            new ObservableCollection<DataSourceViewModel>();

        /// <summary>
        /// Rebuilt whenever User changes to a non-null value; holds every EntityScope value, minus
        /// CompanyScope for team users.
        /// </summary>
        public ObservableCollection<EntityScope> EntityScopes { get; private set; } =
            new ObservableCollection<EntityScope>();

        /// <summary>
        /// Filled once in the constructor, sorted by enum name.
        /// </summary>
        public ObservableCollection<VerticalDatum> VerticalDatumValues { get; private set; } =
            new ObservableCollection<VerticalDatum>();

        #endregion

        /// <summary>
        /// Requires an active drawing: MdiActiveDocument is dereferenced directly, so with none
        /// open the constructor throws a NullReferenceException.
        /// </summary>
        public SessionViewModel()
        {
            UpdateVerticalDatumValues();
            // True when the drawing extents reach above Z = 0 by more than the global point
            // tolerance; a flat drawing with Extmax.Z of 0 gives false.
            IsActiveView3D = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument
                .Database.Extmax.Z > Tolerance.Global.EqualPoint;
            // Subscribing last means the property sets above raise PropertyChanged without running
            // the cascade handler.
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Each case reacts to one property and may set others, which re-enters this method under
        /// their names; for example SelectedSource sets IsLocalCrs, whose case then adjusts Epsg
        /// and IsEpsgEntered.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(NewSourceName):
                {
                    // When State.Session is this same object, SetField sees an equal value and
                    // raises nothing.
                    State.Session.NewSourceName = NewSourceName;
                    // The slug is set before the link so that the link is built from the new slug.
                    DataSourceSlug = Core.BuildDataSourceSlug(NewSourceName);
                    DataSourceLink = State.PortalUrl + "/sources/" + User?.CompanySlug + "/" + DataSourceSlug +
                                     "/config";
                }
                    break;
                case nameof(ExistingSourceSlug):
                {
                    State.Session.ExistingSourceSlug = ExistingSourceSlug;
                    DataSourceSlug = ExistingSourceSlug;
                    DataSourceLink = State.PortalUrl + "/sources/" + User?.CompanySlug + "/" + DataSourceSlug +
                                     "/config";
                    // For a new source name the page computes this flag instead, from the filtered
                    // name.
                    IsDataSourceEntered = !string.IsNullOrEmpty(ExistingSourceSlug);
                }
                    break;
                case nameof(SelectedSource):
                    Epsg = SelectedSource?.Crs;
                    // Egm2008 is also the default chosen in UpdateVerticalDatumValues and
                    // ClearSession.
                    SelectedVerticalDatum = SelectedSource?.Datum ?? VerticalDatum.Egm2008;
                    IsLocalCrs = SelectedSource?.IsLocalCrs ?? false;
                    break;
                case nameof(User):
                    OnUserChanged();
                    break;
                case nameof(IsLocalCrs):
                    if (IsLocalCrs)
                    {
                        // When local crs then reset epsg value
                        Epsg = null;
                        IsEpsgEntered = true;
                    }
                    else
                    {
                        IsEpsgEntered = Epsg != null;
                    }

                    break;
                case nameof(ExportResult):
                    OnExportResultChanged();
                    break;
                case nameof(SelectedType):
                    // Vector implies no local CRS; resetting IsLocalCrs runs its case, which
                    // recomputes IsEpsgEntered from Epsg.
                    IsTypeSelected = SelectedType is not null;
                    if (SelectedType == Type.Vector)
                    {
                        IsLocalCrs = false;
                    }
                    break;
            }
        }

        #region INotifyPropertyChanged implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, CallerMemberName fills in the calling property's name, as the
        /// ExportResult setter relies on.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Returns false and raises nothing when the new value equals the old under the default
        /// comparer, which keeps the cascade handler from looping; setting IsLocalCrs to true twice
        /// runs its case only once.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion

        private void OnUserChanged()
        {
            // A null User, as set by ClearSession, leaves team, IsCompany and scopes as they are;
            // ClearSession resets team and scopes itself.
            if (User == null)
            {
                return;
            }

            // Just to be sure, pick first team by default
            SelectedTeam = User.IsTeam ? User.Teams[0] : null;

            IsCompany = !User.IsTeam;
            UpdateEntityScopeValues();
        }

        private void OnExportResultChanged()
        {
            // Null after a reset and any result other than Succeeded add nothing.
            if (ExportResult != Result.Succeeded)
            {
                return;
            }
            // Do not add already existing source to the list
            if (DataSources.Any(d => d.Slug.Equals(DataSourceSlug, StringComparison.OrdinalIgnoreCase)))
            {
                // The match is ordinal and ignores case, so a listed "road-a" keeps "Road-A" from
                // being added.
                return; 
            }

            // The entry keeps the current Epsg, datum and local flag, so selecting it later
            // restores them through the SelectedSource case.
            DataSources.Add(new DataSourceViewModel()
            {
                Slug = DataSourceSlug,
                Crs = Epsg,
                Datum = SelectedVerticalDatum,
                IsLocalCrs = IsLocalCrs
            });
        }

        /// <summary>
        /// Setting ExistingSourceSlug and NewSourceName to null runs their cases when they change,
        /// recomputing DataSourceSlug and DataSourceLink; ExportResult becomes null before
        /// IsLocalCrs, and OnExportResultChanged ignores null.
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
            SelectedType = null;
        }

        /// <summary>
        /// Replaces the contents in place, so bindings to this collection instance see one Clear
        /// and then one Add per item; a null argument throws only after the list is cleared.
        /// </summary>
        public void UpdateDataSources(System.Collections.Generic.IEnumerable<DataSourceViewModel> dataSourceViewModels)
        {
            DataSources.Clear();
            foreach (var dataSourceViewModel in dataSourceViewModels)
            {
                DataSources.Add(dataSourceViewModel);
            }
        }

        private void UpdateEntityScopeValues()
        {
            EntityScopes.Clear();
            // Enum.GetValues returns the values in ascending order of their underlying numbers.
            var values = ((EntityScope[])Enum.GetValues(typeof(EntityScope)))
                .AsEnumerable();

            if (User?.IsTeam ?? false)
            {
                values = values.Except(new[] { EntityScope.CompanyScope });
            }

            foreach (var value in values)
            {
                EntityScopes.Add(value);
            }

            // The first remaining value is selected each time, so a user change discards the
            // earlier choice.
            SelectedEntityScope = EntityScopes.First();
        }

        private void UpdateVerticalDatumValues()
        {
            VerticalDatumValues.Clear();

            // Sorted alphabetically by name, not by numeric value.
            foreach (var verticalDatumValue in ((VerticalDatum[])Enum.GetValues(typeof(VerticalDatum)))
                         .OrderBy(d => d.ToString()))
            {
                VerticalDatumValues.Add(verticalDatumValue);
            }

            SelectedVerticalDatum = VerticalDatum.Egm2008;
        }
    }
}
