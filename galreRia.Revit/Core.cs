/*
 * Signs in, signs out and publishes the model as IFC. TryAuthorize and Logout move the access
 * token between saved settings and the shared session. Export validates the session's choices,
 * writes an IFC file to the temp folder, zips it and uploads it through GalreRiaApiClient. The
 * export helpers hand the working file path to one another through the static _exportTempPath.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using galreRia.Revit.GalreRiaApi;
using galreRia.Revit.GalreRiaApi.Models;

namespace galreRia.Revit
{
    public static class Core
    {
        private static string _exportTempPath;

        public static void TryAuthorize(string token = null)
        {
            // An explicit token wins; otherwise the token saved by the last successful sign-in is
            // used. An empty result returns quietly, which is the usual case before anyone has
            // signed in.
            token = token ?? Properties.Settings.Default["Token"] as string;

            if (string.IsNullOrEmpty(token)) return;

            try
            {
                // Both requests must succeed before any session field or saved setting changes, so
                // a failure leaves the previous state as it was.
                var user = GalreRiaApiClient.GetUser(token);

                var sourcesModel = GalreRiaApiClient.GetSources(token);

                State.Session.AccessToken = token;
                State.Session.User = user;
                State.Session.UpdateDataSources(sourcesModel.Slugs);

                Properties.Settings.Default["Token"] = token;
                Properties.Settings.Default.Save();

                State.Session.IsAuthorized = true;
            }
            catch (Exception e)
            {
                TaskDialog.Show("Unable to authorize", e.Message);
            }
        }

        public static void Logout()
        {
            State.Session.ClearSession();

            // With the saved token empty, TryAuthorize returns early at the next startup.
            Properties.Settings.Default["Token"] = "";
            Properties.Settings.Default.Save();
        }

        public static Result Export(Document doc, ElementId elementId)
        {
            // The checks run in this order and stop at the first failure with a dialog and
            // Result.Failed. A mode must be chosen. An EPSG code is required unless the CRS is
            // local. A team is required unless the scope is CompanyScope. In create mode, the slug
            // must not already be listed, compared case-insensitively.
            if (State.Session.SelectedMode == null)
            {
                TaskDialog.Show("Invalid target data source",
                    "Please enter id of new data source or select existing one");

                return Result.Failed;
            }

            if (State.Session.IsLocalCrs == false)
            {
                if (State.Session.Epsg == null)
                {
                    TaskDialog.Show("Coordinate system EPSG code is not set.",
                        "Please enter valid integer EPSG code.");

                    return Result.Failed;
                }
            }

            if (State.Session.SelectedEntityScope != EntityScope.CompanyScope && State.Session.SelectedTeam == null)
            {
                TaskDialog.Show("Team must be set for selected visibility.",
                    "Please select team.");

                return Result.Failed;
            }

            var sourceSlug = State.Session.DataSourceSlug;
            if (State.Session.SelectedMode == Mode.CreateDataSource)
            {
                if (State.Session.DataSources.Any(d => d.Slug.Equals(sourceSlug, StringComparison.OrdinalIgnoreCase)))
                {
                    TaskDialog.Show("Data source " + sourceSlug + " already exist.",
                        "Please enter a different data source name.");

                    return Result.Failed;
                }
            }

            // These three steps share _exportTempPath and must stay in this order. Each step reads
            // the path the previous step set. The temp file is deleted whether or not they succeed.
            ExportToIfc(doc, elementId);

            try
            {
                CompressFile();

                SendToGalreRia(doc, sourceSlug);
            }
            finally
            {
                File.Delete(_exportTempPath);
            }

            // Runs only when the upload did not throw. A newly created source joins the local
            // list, so a second create with the same name is refused by the check above. A source
            // already listed is not added twice.
            if (State.Session.DataSources.All(d => !d.Slug.Equals(sourceSlug, StringComparison.OrdinalIgnoreCase)))
            {
                State.Session.DataSources.Add(new DataSourceViewModel
                {
                    Slug = sourceSlug,
                    Crs = State.Session.Epsg,
                    Datum = State.Session.SelectedVerticalDatum,
                    IsLocalCrs = State.Session.IsLocalCrs
                });
            }

            return Result.Succeeded;
        }

        private static void ExportToIfc(Document doc, ElementId activeViewId)
        {
            var ifcOptions = new IFCExportOptions
            {
                FileVersion = (IFCVersion)23, FilterViewId = activeViewId
            };

            var tempPath = Path.GetTempPath();
            // The timestamp prefix gives repeated exports distinct names. An unsaved document with
            // an empty PathName yields just "<timestamp>_.ifc".
            var fileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" +
                           Path.GetFileNameWithoutExtension(doc.PathName) + ".ifc";

            _exportTempPath = Path.Combine(tempPath, fileName);

            doc.Export(tempPath, fileName, ifcOptions);
        }

        private static void CompressFile()
        {
            // With _exportTempPath = Temp\S_House.ifc, the folder Temp\S_House is created and the
            // file is moved into it. Temp\S_House.zip is then built from that folder, so the
            // archive holds S_House.ifc at its root. The folder is removed and the path is
            // switched to the zip.
            var modelFolderPath =
                Path.Combine(Path.GetDirectoryName(_exportTempPath), Path.GetFileNameWithoutExtension(_exportTempPath));

            Directory.CreateDirectory(modelFolderPath);

            var modelFilePath = Path.Combine(modelFolderPath, Path.GetFileName(_exportTempPath));

            File.Move(_exportTempPath, modelFilePath);

            var compressedPath = Path.ChangeExtension(_exportTempPath, "zip");

            ZipFile.CreateFromDirectory(modelFolderPath, compressedPath);

            Directory.Delete(modelFolderPath, true);

            _exportTempPath = compressedPath;
        }

        private static void SendToGalreRia(Document doc, string sourceSlug)
        {
            GalreRiaApiClient.ExportModel(State.Session.AccessToken, _exportTempPath, sourceSlug, Path.GetFileName(doc.PathName));
        }

        public static string BuildDataSourceSlug(string dataSourceName)
        {
            // Underscores become spaces, the ends are trimmed, spaces become hyphens, the text is
            // lowercased, and anything outside a-z, 0-9 and '-' is dropped. For example, "My_Site
            // Plan" gives "my-site-plan" and "A&B  Ltd" gives "ab--ltd". Null or empty input
            // returns "".
            if (string.IsNullOrEmpty(dataSourceName)) return string.Empty;

            return Regex.Replace(dataSourceName.Replace("_", " ").Trim().Replace(" ", "-").ToLower(), @"[^a-z0-9-]",
                string.Empty);
        }
    }
}
