/*
 * Drives the Civil3D plug-in's session view model the way its panel would, against this
 * collection's API server. Each test checks the session's state and what the server then lists and
 * stores. xUnit builds a new test class for every test, so the constructor re-points the saved
 * ApiUrl setting and logs out, and every test starts signed out. Drawings are stub Documents with
 * a GUID in their name. Their objects are stub ids, whose handles are what the saved file, and so
 * the upload, contains.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using galreRia.Civil3D;
using galreRia.Civil3D.GalreRiaApi.Models;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using galreRia.Civil3D.GalreRiaApi.ViewModels;
using Type = galreRia.Civil3D.GalreRiaApi.Models.Type;

namespace galreRia.Tests
{
    [Collection("Civil3D")]
    public class Civil3DTests
    {
        // State and Settings are internal; the tests reach them by reflection.
        private static readonly System.Type StateType = typeof(Core).Assembly.GetType("galreRia.Civil3D.State");
        /// <summary>
        /// Read from the static State.Session on every use, so all tests and helpers act on the one
        /// shared session.
        /// </summary>
        private static SessionViewModel Session => (SessionViewModel)StateType.GetProperty("Session").GetValue(null);
        /// <summary>
        /// Settings.Default is the settings singleton. Indexing it by name reads and writes the
        /// same values the plug-in saves, such as ApiUrl and Token.
        /// </summary>
        private static readonly ApplicationSettingsBase Settings = (ApplicationSettingsBase)typeof(Core).Assembly
            .GetType("galreRia.Civil3D.Properties.Settings").GetProperty("Default").GetValue(null);

        private readonly ApiServer _server;

        public Civil3DTests(ApiServer server)
        {
            _server = server;
            // Set first, so the plug-in's later server calls in this test reach this collection's
            // port.
            Settings["ApiUrl"] = server.Url;
            Session.LogoutCommand.Execute(null);
        }

        /// <summary>
        /// Puts the token in the session, then runs SetTokenCommand to check it with the server. A
        /// refused token leaves the session unauthorized, as the first test shows.
        /// </summary>
        private static void SignIn(string token)
        {
            Session.AccessToken = token;
            Session.SetTokenCommand.Execute(null);
        }

        /// <summary>
        /// A signed-in company user with a form that passes every rule, on a new drawing whose
        /// name is new to the temp folder.
        /// </summary>
        private static Document Ready(string drawing, string newSourceName)
        {
            SignIn(ApiServer.CompanyToken);
            var session = Session;
            session.SelectedMode = Mode.CreateDataSource;
            session.NewSourceName = newSourceName;
            session.SelectedType = Type.Solids;
            session.Epsg = 25832;
            session.SelectedVerticalDatum = VerticalDatum.Navd88;
            session.SelectedEntityScope = EntityScope.CompanyScope;
            // The GUID makes each drawing name, and so any temp file named after it, unique to
            // this call.
            var doc = new Document($"{drawing}{System.Guid.NewGuid():N}.dwg");
            // Setting MdiActiveDocument makes this the current drawing and raises
            // DocumentBecameCurrent in the stub.
            Application.DocumentManager.MdiActiveDocument = doc;
            return doc;
        }

        [Fact]
        public void SignInFillsTheSessionAndSavesTheToken_RefusedTokenStaysSignedOut()
        {
            SignIn("wrong-token");
            Assert.False(Session.IsAuthorized);
            Assert.Null(Session.User);

            SignIn(ApiServer.TeamToken);
            Assert.True(Session.IsAuthorized);
            // Acme Surveys and the site-gis source come from the server's data for the team token.
            Assert.Equal("Acme Surveys", Session.User.CompanyName);
            Assert.Contains(Session.DataSources, d => d.Slug == "site-gis");
            Assert.Equal(ApiServer.TeamToken, Settings["Token"]);
        }

        [Fact]
        public void LogoutClearsTheSessionAndTheSavedToken()
        {
            SignIn(ApiServer.CompanyToken);
            Assert.True(Session.LogoutCommand.CanExecute(null));

            Session.LogoutCommand.Execute(null);

            Assert.False(Session.IsAuthorized);
            Assert.Null(Session.AccessToken);
            Assert.Null(Session.User);
            Assert.Empty(Session.DataSources);
            // Logout saves the Token setting as an empty string, not null, while the session's
            // AccessToken becomes null.
            Assert.Equal("", Settings["Token"]);
            Assert.False(Session.LogoutCommand.CanExecute(null));
        }

        [Fact]
        public void ExportWholeModelUploadsTheDrawingAndTheServerListsTheNewSource()
        {
            var doc = Ready("CivilWhole", "Civil Whole");
            // The two objects get consecutive handles from the stub's counter, and the upload must
            // list them in this order.
            var ids = new[] { doc.Database.Add(), doc.Database.Add() };

            Session.ExportWholeModelCommand.Execute(null);

            Assert.Equal(Result.Succeeded, Session.ExportResult);
            // The slug comes from the new source name: Civil Whole gives civil-whole.
            Assert.Contains(Session.DataSources, d => d.Slug == "civil-whole");
            var listed = _server.Sources("civil", ApiServer.CompanyToken).Single(s => s.Slug == "civil-whole");
            Assert.Equal(25832, listed.Crs);
            Assert.Equal((int)VerticalDatum.Navd88, listed.Datum);
            Assert.False(listed.IsLocalCrs);
            Assert.Equal((int)DataSourceType.NativeBim, listed.DataSourceType);
            Assert.Equal((int)EntityScope.CompanyScope, listed.Scope);
            // The stub's SaveAs writes one handle per line, so the uploaded lines equal the ids'
            // strings.
            Assert.Equal(ids.Select(i => i.ToString()), _server.UploadedModel("civil-whole", out var modelName));
            // The zipped file's name ends with an underscore followed by the drawing's name.
            Assert.EndsWith("_" + doc.Name, modelName);

            // A second export from the same drawing under a new name adds a second source.
            Session.NewSourceName = "Civil Whole Again";
            Session.ExportWholeModelCommand.Execute(null);
            Assert.Contains(Session.DataSources, d => d.Slug == "civil-whole-again");

            // A drawing with no objects still exports successfully. Its file is empty, so
            // UploadedModel returns no lines.
            Ready("CivilEmpty", "Civil Empty");
            Session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Succeeded, Session.ExportResult);
            Assert.Empty(_server.UploadedModel("civil-empty", out _));
        }

        [Fact]
        public void ExportSelectionUploadsOnlyTheSelectedObjects_NothingSelectedWritesNoFile()
        {
            var doc = Ready("CivilSelection", "Civil Selection");
            doc.Database.Add();
            var selected = doc.Database.Add();
            doc.Database.Add();

            // With nothing selected, the stub's SelectImplied returns Error and the export fails.
            // No file named with an underscore and the drawing's name is left in the temp folder.
            Session.ExportActiveViewCommand.Execute(null);
            Assert.Equal(Result.Failed, Session.ExportResult);
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*_" + Path.GetFileNameWithoutExtension(doc.Name) + ".*"));

            // SetImpliedSelection sets what SelectImplied returns, like objects picked before the
            // command. Only this one of the three objects may reach the upload.
            doc.Editor.SetImpliedSelection(new[] { selected });
            Session.ExportActiveViewCommand.Execute(null);

            Assert.Equal(Result.Succeeded, Session.ExportResult);
            Assert.Equal(new[] { selected.ToString() }, _server.UploadedModel("civil-selection", out _));

            // A name too long for the file system makes saving the selection fail.
            doc = Ready(new string('x', 300), "Civil Unsaved");
            doc.Editor.SetImpliedSelection(new[] { doc.Database.Add() });
            // Set so the test can check which database is the working one after the failed export.
            HostApplicationServices.WorkingDatabase = doc.Database;
            Session.ExportActiveViewCommand.Execute(null);
            Assert.Equal(Result.Failed, Session.ExportResult);
            // The working database is still the drawing's own after saving failed.
            Assert.Same(doc.Database, HostApplicationServices.WorkingDatabase);
        }

        [Fact]
        public void ExportRulesEachFail_ServerRefusalKeepsItsMessage()
        {
            var session = Session;
            var doc = Ready("CivilRules", "Civil Rules");
            doc.Database.Add();

            // Each rule is broken alone and restored before the next, so every Failed comes from
            // that one rule.
            session.SelectedMode = null;
            session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, session.ExportResult);
            session.SelectedMode = Mode.CreateDataSource;

            session.Epsg = null;
            session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, session.ExportResult);
            session.Epsg = 25832;

            session.SelectedEntityScope = EntityScope.TeamPrivateScope;
            session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, session.ExportResult);
            session.SelectedEntityScope = EntityScope.CompanyScope;

            // Site_GIS gives the slug site-gis, which the server already lists, so a new source by
            // that name is refused.
            session.NewSourceName = "Site_GIS";
            session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, session.ExportResult);

            session.SelectedMode = Mode.UpdateDataSource;
            session.SelectedType = Type.Vector;
            session.SelectedSource = session.DataSources.Single(d => d.Slug == "site-bim");
            session.ExistingSourceSlug = "site-bim";
            session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, session.ExportResult);
            session.SelectedType = Type.Solids;
            session.SelectedSource = session.DataSources.Single(d => d.Slug == "site-gis");
            session.ExistingSourceSlug = "site-gis";
            session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, session.ExportResult);
            // None of the refused exports above left a file named after the drawing in the temp
            // folder.
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*_" + Path.GetFileNameWithoutExtension(doc.Name) + ".*"));

            SignIn(ApiServer.TeamToken);
            session.SelectedMode = Mode.CreateDataSource;
            session.NewSourceName = "Civil Refused";
            // ghost is a team the server does not know, so the refusal comes from the server.
            // ErrorMessage keeps the server's text, which names the team.
            session.SelectedTeam = new TeamModel { Slug = "ghost", Name = "Ghost" };
            session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, session.ExportResult);
            Assert.Contains("ghost", session.ErrorMessage);
        }

        [Fact]
        public void FormRules()
        {
            var session = Session;
            SignIn(ApiServer.TeamToken);
            // A team user is offered only the two team scopes, with private chosen first and the
            // team roads preselected.
            Assert.Equal(new[] { EntityScope.TeamPrivateScope, EntityScope.TeamPublicScope }, session.EntityScopes.ToArray());
            Assert.Equal(EntityScope.TeamPrivateScope, session.SelectedEntityScope);
            Assert.Equal("roads", session.SelectedTeam.Slug);
            Assert.False(session.IsCompany);

            session.NewSourceName = "My Road";
            // The slug and the portal link follow NewSourceName as it changes. My Road gives
            // my-road, and the link joins PortalUrl, /sources/acme/, the slug and /config.
            Assert.Equal("my-road", session.DataSourceSlug);
            Assert.Equal(StateType.GetProperty("PortalUrl").GetValue(null) + "/sources/acme/my-road/config", session.DataSourceLink);

            // Choosing an existing source copies its EPSG code, vertical datum and local-CRS flag
            // into the form.
            session.SelectedSource = session.DataSources.Single(d => d.Slug == "site-gis");
            Assert.Equal(25832, session.Epsg);
            Assert.Equal(VerticalDatum.Egm96, session.SelectedVerticalDatum);
            Assert.False(session.IsLocalCrs);

            // Turning on a local CRS clears the EPSG code, yet the code still counts as entered.
            session.IsLocalCrs = true;
            Assert.Null(session.Epsg);
            Assert.True(session.IsEpsgEntered);

            // Vector turns the local CRS off again. With Epsg still null, the code no longer
            // counts as entered.
            session.SelectedType = Type.Vector;
            Assert.False(session.IsLocalCrs);
            Assert.False(session.IsEpsgEntered);

            // The name is lowercased, the underscore and the space each become a hyphen, and the !
            // is dropped.
            Assert.Equal("my-site-2", Core.BuildDataSourceSlug("My_Site 2!"));
        }
    }
}
