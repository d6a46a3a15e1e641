/*
 * Exercises the Revit add-in against the ApiServer fixture through its static session view model.
 * The tests cover sign-in and logout through the session's commands, export of the whole model or
 * the active view, the form rules that block an export, and the ribbon button that toggles the
 * dockable pane. State and settings are reached by reflection and shared by all tests, so the
 * constructor points ApiUrl at the fixture and logs out before each one. Ready builds a signed-in
 * company session with a valid form and a fresh document, so the export tests differ only in the
 * command and source name.
 */
using System;
using System.Configuration;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using galreRia.Revit;
using galreRia.Revit.GalreRiaApi.Models;
using galreRia.Revit.GalreRiaApi.ViewModels;
using galreRia.Revit.UI;
using Xunit;

namespace galreRia.Tests
{
    [Collection("Revit")]
    public class RevitTests
    {
        // State and Settings are internal; the tests reach them by reflection.
        private static readonly System.Type StateType = typeof(Core).Assembly.GetType("galreRia.Revit.State");
        private static SessionViewModel Session => (SessionViewModel)StateType.GetProperty("Session").GetValue(null);
        private static readonly ApplicationSettingsBase Settings = (ApplicationSettingsBase)typeof(Core).Assembly
            .GetType("galreRia.Revit.Properties.Settings").GetProperty("Default").GetValue(null);

        private readonly ApiServer _server;

        public RevitTests(ApiServer server)
        {
            _server = server;
            // Set before each test so every request made by the session's commands reaches the
            // fixture.
            Settings["ApiUrl"] = server.Url;
            // Resets the shared session so no test starts signed in from an earlier one.
            Session.LogoutCommand.Execute(null);
        }

        private static void SignIn(string token)
        {
            Session.AccessToken = token;
            // Sign-in goes through SetTokenCommand with the token first placed in AccessToken; a
            // refused token leaves the session unauthorized with no user, as the first test
            // checks.
            Session.SetTokenCommand.Execute(null);
        }

        /// <summary>
        /// A signed-in company user with a form that passes every rule, and a newly opened model
        /// whose 3D view shows a wall and whose plan shows a wall and a door.
        /// </summary>
        private static void Ready(string newSourceName)
        {
            SignIn(ApiServer.CompanyToken);
            // Each value satisfies one rule that ExportRulesEachFail breaks in turn: a mode, an
            // EPSG code, a scope allowed for a company user, and a name whose slug is not already
            // taken.
            Session.SelectedMode = Mode.CreateDataSource;
            Session.NewSourceName = newSourceName;
            Session.Epsg = 3857;
            Session.SelectedVerticalDatum = VerticalDatum.Nn2000;
            Session.SelectedEntityScope = EntityScope.CompanyScope;

            var plan = new View(101, ViewType.FloorPlan);
            var threeD = new View(102, ViewType.ThreeD);
            // The plan passed here is the view ExportActiveViewCommand exports, and the Guid gives
            // each call its own file path.
            var doc = new Document($@"C:\Projects\Tower{Guid.NewGuid():N}.rvt", plan);
            // The wall is in both views, the door only in the plan and the roof only in the 3D
            // view. A whole-model export therefore gives Wall, Door, Roof, while the plan alone
            // gives Wall and Door.
            doc.Elements.Add(new Element("Wall", plan, threeD));
            doc.Elements.Add(new Element("Door", plan));
            doc.Elements.Add(new Element("Roof", threeD));
            // The export commands find the model through the host's active UI document.
            UIApplication.Host.ActiveUIDocument = new UIDocument(doc);
        }

        [Fact]
        public void SignInFillsTheSessionAndSavesTheToken_RefusedTokenStaysSignedOut()
        {
            SignIn("wrong-token");
            Assert.False(Session.IsAuthorized);
            Assert.Null(Session.User);

            SignIn(ApiServer.CompanyToken);
            Assert.True(Session.IsAuthorized);
            Assert.True(Session.IsCompany);
            Assert.Contains(Session.DataSources, d => d.Slug == "site-bim");
            // A successful sign-in also saves the token in settings.
            Assert.Equal(ApiServer.CompanyToken, Settings["Token"]);
        }

        [Fact]
        public void LogoutClearsTheSessionAndTheSavedToken()
        {
            SignIn(ApiServer.TeamToken);

            Session.LogoutCommand.Execute(null);

            Assert.False(Session.IsAuthorized);
            Assert.Null(Session.User);
            Assert.Empty(Session.DataSources);
            Assert.Equal("", Settings["Token"]);
        }

        [Fact]
        public void ExportWholeModelUploadsEveryElementAndTheServerListsTheNewSource()
        {
            Ready("Revit Whole");

            Session.ExportWholeModelCommand.Execute(null);

            Assert.Equal(Result.Succeeded, Session.ExportResult);
            // Revit Whole becomes the slug revit-whole, added locally and listed by the server
            // under the revit client with the form's CRS, datum and scope.
            Assert.Contains(Session.DataSources, d => d.Slug == "revit-whole");
            var listed = _server.Sources("revit", ApiServer.CompanyToken).Single(s => s.Slug == "revit-whole");
            Assert.Equal(3857, listed.Crs);
            Assert.Equal((int)VerticalDatum.Nn2000, listed.Datum);
            Assert.False(listed.IsLocalCrs);
            Assert.Equal((int)EntityScope.CompanyScope, listed.Scope);
            // The upload holds all three element names in document order, in a model file named
            // with .ifc.
            Assert.Equal(new[] { "Wall", "Door", "Roof" }, _server.UploadedModel("revit-whole", out var modelName));
            Assert.EndsWith(".ifc", modelName);
        }

        [Fact]
        public void ExportActiveViewUploadsOnlyItsElements()
        {
            Ready("Revit Plan");

            Session.ExportActiveViewCommand.Execute(null);

            Assert.Equal(Result.Succeeded, Session.ExportResult);
            Assert.Equal(new[] { "Wall", "Door" }, _server.UploadedModel("revit-plan", out _));
        }

        [Fact]
        public void ExportRulesEachFail_ServerRefusalKeepsItsMessage()
        {
            Ready("Revit Rules");

            // Each block breaks one rule, expects Failed, then restores the value, so the next
            // block tests only its own rule.
            Session.SelectedMode = null;
            Session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, Session.ExportResult);
            Session.SelectedMode = Mode.CreateDataSource;

            Session.Epsg = null;
            Session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, Session.ExportResult);
            Session.Epsg = 3857;

            // A company user may not pick TeamPublicScope.
            Session.SelectedEntityScope = EntityScope.TeamPublicScope;
            Session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, Session.ExportResult);
            Session.SelectedEntityScope = EntityScope.CompanyScope;

            // SITE_bim differs from the existing site-bim only by case and underscore, so it is
            // refused.
            Session.NewSourceName = "SITE_bim";
            Session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, Session.ExportResult);
            // None of the failed attempts created a source on the server.
            Assert.DoesNotContain(_server.Sources("revit", ApiServer.CompanyToken), s => s.Slug == "revit-rules");

            // Here the form rules pass for a team user, but the unknown team ghost makes the
            // server refuse. ErrorMessage keeps the reason and no local source is added.
            SignIn(ApiServer.TeamToken);
            Session.NewSourceName = "Revit Refused";
            Session.SelectedTeam = new TeamModel { Slug = "ghost" };
            Session.ExportWholeModelCommand.Execute(null);
            Assert.Equal(Result.Failed, Session.ExportResult);
            Assert.Contains("ghost", Session.ErrorMessage);
            Assert.DoesNotContain(Session.DataSources, d => d.Slug == "revit-refused");
        }

        [Fact]
        public void RibbonButtonShowsThePaneThenHidesIt()
        {
            // The pane id comes from the internal State property; registering the pane under it
            // lets the host return the same pane the command toggles.
            var paneId = new DockablePaneId((Guid)StateType.GetProperty("GalreRiaDockablePaneId").GetValue(null));
            var application = new UIControlledApplication();
            GalreRiaUi.Initialize(application);
            application.RegisterDockablePane(paneId, "Publish to galreRia", null);

            // Initialize must create exactly one ribbon panel with exactly one button; the command
            // is built from that button's class name, as the host would build it.
            var button = (PushButtonData)application.GetRibbonPanels().Single().GetItems().Single();
            Assert.Equal("galreRia.Revit.dll", System.IO.Path.GetFileName(button.AssemblyName));
            var command = (IExternalCommand)typeof(Core).Assembly.CreateInstance(button.ClassName);
            var data = new ExternalCommandData { Application = UIApplication.Host };
            var message = "";
            var pane = UIApplication.Host.GetDockablePane(paneId);

            // The first run shows the pane and the second hides it.
            command.Execute(data, ref message, new ElementSet());
            Assert.True(pane.IsShown());
            command.Execute(data, ref message, new ElementSet());
            Assert.False(pane.IsShown());
        }
    }
}
