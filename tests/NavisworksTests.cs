/*
 * Exercises the Navisworks add-in against the ApiServer fixture by driving its toolbar command,
 * document event watcher, API client and form view model, then checking both the session and what
 * the server recorded. The session view model and the settings are static singletons reached by
 * reflection, so every test changes the same objects. To keep tests independent, the constructor
 * points ApiUrl at the fixture and logs out first, so no test inherits a token or data sources
 * from an earlier one. SignedIn reproduces the sign-in state without the UI.
 */
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using Autodesk.Navisworks.Api;
using galreRia.Navisworks;
using galreRia.Navisworks.GalreRiaApi;
using galreRia.Navisworks.GalreRiaApi.Models;
using galreRia.Navisworks.GalreRiaApi.ViewModels;
using Xunit;

namespace galreRia.Tests
{
    [Collection("Navisworks")]
    public class NavisworksTests
    {
        // State and Settings are internal; the tests reach them by reflection.
        private static SessionViewModel Session => (SessionViewModel)typeof(Core).Assembly
            .GetType("galreRia.Navisworks.State").GetProperty("Session").GetValue(null);
        /// <summary>
        /// Unlike Session, which re-reads the State property on every access, the settings object
        /// is fetched once when the class is first used; values are read and written through its
        /// indexer by name, such as ApiUrl and Token.
        /// </summary>
        private static readonly ApplicationSettingsBase Settings = (ApplicationSettingsBase)typeof(Core).Assembly
            .GetType("galreRia.Navisworks.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>
        /// Supplied by xUnit through the constructor and used to read back what the add-in sent,
        /// through Sources and UploadedModel.
        /// </summary>
        private readonly ApiServer _server;

        public NavisworksTests(ApiServer server)
        {
            _server = server;
            // Set before any test body runs, so the API client's requests in each test go to the
            // fixture.
            Settings["ApiUrl"] = server.Url;
            // Clears whatever an earlier test left in the shared session;
            // LogoutClearsTheSessionAndTheSavedToken shows this resets IsAuthorized, AccessToken,
            // User, DataSources and the saved Token.
            Session.LogoutCommand.Execute(null);
        }

        /// <summary>What TryAuthorize stores on sign-in; TryAuthorize itself needs WPF's MessageBox.</summary>
        private static void SignedIn(string token)
        {
            Session.AccessToken = token;
            Session.User = GalreRiaApiClient.GetUser(token);
            // The data sources come from the slugs returned for this token; later tests look up
            // site-bim and site-gis in Session.DataSources.
            Session.UpdateDataSources(GalreRiaApiClient.GetSources(token).Slugs);
            Settings["Token"] = token;
            Session.IsAuthorized = true;
        }

        [Fact]
        public void AddInButtonLoadsTheRegisteredPaneAndTogglesIt()
        {
            var app = new App();

            // The first Execute loads the pane registered under this plugin id and shows it; the
            // second finds it already loaded, keeps the same instance and hides it.
            app.Execute();
            var record = Application.Plugins.FindPlugin("galreRia.Page.galreRia.Page");
            var pane = Assert.IsType<GalreRiaDockPane>(record.LoadedPlugin);
            Assert.True(pane.Visible);

            app.Execute();
            Assert.Same(pane, record.LoadedPlugin);
            Assert.False(pane.Visible);
        }

        [Fact]
        public void ActiveDocumentWithANewModelSetsThe3DFlagFromItsSheet()
        {
            var watcher = new EventWatcher();
            // Paired with OnUnloading in the finally block, so the watcher is unloaded even when
            // an assertion throws.
            watcher.OnLoaded();
            try
            {
                var flat = new Document("Flat.nwd") { ActiveSheetType = SheetType.Sheet2d };
                Application.ActiveDocument = flat;
                // Appending a file to the active document is what updates IsActiveView3D: the 2D
                // sheet gives false, and the second document, whose ActiveSheetType is left unset,
                // gives true.
                flat.AppendFile("Plan.dwg");
                Assert.False(Session.IsActiveView3D);

                var model = new Document("Plant.nwd");
                Application.ActiveDocument = model;
                model.AppendFile("Plant.nwc");
                Assert.True(Session.IsActiveView3D);
            }
            finally
            {
                watcher.OnUnloading();
            }
        }

        [Fact]
        public void ApiClientReadsTheUserAndSourcesAndUploadsWithTheFormSettings()
        {
            SignedIn(ApiServer.TeamToken);
            Assert.True(Session.User.IsTeam);
            Assert.Contains(Session.DataSources, d => d.Slug == "site-bim" && d.IsLocalCrs);

            // The zip holds one entry, Plant.nwd, whose text is Plant.nwc; UploadedModel later
            // reports that content back as the list of uploaded names.
            var zip = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("Plant.nwd").Open()))
            {
                writer.Write("Plant.nwc");
            }

            // ExportModel is given only the token, archive, slug and name; CRS and datum come from
            // the session. Scope and team are left as a team sign-in sets them, so the server
            // records TeamPrivateScope and team roads.
            Session.Epsg = 27700;
            Session.SelectedVerticalDatum = VerticalDatum.Odn;
            GalreRiaApiClient.ExportModel(ApiServer.TeamToken, zip, "nw-team", "Plant.nwd");
            var team = _server.Sources("navisworks", ApiServer.TeamToken).Single(s => s.Slug == "nw-team");
            Assert.Equal(27700, team.Crs);
            Assert.Equal((int)VerticalDatum.Odn, team.Datum);
            Assert.False(team.IsLocalCrs);
            Assert.Equal((int)EntityScope.TeamPrivateScope, team.Scope);
            Assert.Equal("roads", team.TeamSlug);

            // With IsLocalCrs on, the recorded Crs is 4326 instead of the 27700 still in Epsg, and
            // company scope sends no team slug.
            Session.IsLocalCrs = true;
            Session.SelectedEntityScope = EntityScope.CompanyScope;
            GalreRiaApiClient.ExportModel(ApiServer.TeamToken, zip, "nw-company", "Plant.nwd");
            var company = _server.Sources("navisworks", ApiServer.TeamToken).Single(s => s.Slug == "nw-company");
            Assert.Equal(4326, company.Crs);
            Assert.True(company.IsLocalCrs);
            Assert.Null(company.TeamSlug);
            Assert.Equal(new[] { "Plant.nwc" }, _server.UploadedModel("nw-company", out _));

            // A team the server doesn't know makes ExportModel throw HttpRequestException, and the
            // refusal text naming the slug is also left in Session.ErrorMessage.
            Session.SelectedEntityScope = EntityScope.TeamPublicScope;
            Session.SelectedTeam = new TeamModel { Slug = "ghost" };
            Assert.Throws<HttpRequestException>(() => GalreRiaApiClient.ExportModel(ApiServer.TeamToken, zip, "nw-ghost", "Plant.nwd"));
            Assert.Contains("ghost", Session.ErrorMessage);
        }

        [Fact]
        public void LogoutClearsTheSessionAndTheSavedToken()
        {
            SignedIn(ApiServer.CompanyToken);
            Assert.True(Session.LogoutCommand.CanExecute(null));

            Session.LogoutCommand.Execute(null);

            Assert.False(Session.IsAuthorized);
            Assert.Null(Session.AccessToken);
            Assert.Null(Session.User);
            Assert.Empty(Session.DataSources);
            // The saved token becomes an empty string, not null.
            Assert.Equal("", Settings["Token"]);
        }

        [Fact]
        public void FormRules()
        {
            var session = Session;
            SignedIn(ApiServer.TeamToken);
            // A team user is offered only the two team scopes, in this order, and the team roads
            // is preselected.
            Assert.Equal(new[] { EntityScope.TeamPrivateScope, EntityScope.TeamPublicScope }, session.EntityScopes.ToArray());
            Assert.Equal("roads", session.SelectedTeam.Slug);

            // Picking an existing source copies its settings into the form: site-gis brings Epsg
            // 25832, Egm96 and a non-local CRS.
            session.SelectedSource = session.DataSources.Single(d => d.Slug == "site-gis");
            Assert.Equal(25832, session.Epsg);
            Assert.Equal(VerticalDatum.Egm96, session.SelectedVerticalDatum);
            Assert.False(session.IsLocalCrs);

            session.NewSourceName = "New Plant";
            // Setting ExportResult drives the local list: Failed adds nothing, while Succeeded
            // adds a source named from NewSourceName, New Plant giving new-plant, with the form's
            // Crs. Going through null and Succeeded again must not add a duplicate, since Single
            // would throw on two matches.
            session.ExportResult = Result.Failed;
            Assert.DoesNotContain(session.DataSources, d => d.Slug == "new-plant");
            session.ExportResult = Result.Succeeded;
            session.ExportResult = null;
            session.ExportResult = Result.Succeeded;
            var added = session.DataSources.Single(d => d.Slug == "new-plant");
            Assert.Equal(25832, added.Crs);
            session.NewSourceName = "Second Plant";
            session.ExportResult = Result.Succeeded;
            Assert.Contains(session.DataSources, d => d.Slug == "second-plant");

            // My_Site 2! becomes my-site-2: lower case, the underscore and space as hyphens, and
            // nothing left for the exclamation mark.
            Assert.Equal("my-site-2", Core.BuildDataSourceSlug("My_Site 2!"));
        }
    }
}
