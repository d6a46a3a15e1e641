/*
 * Signs in with a stored or given token, checks the session's export settings, writes the active
 * drawing or its preselected objects to a temporary DWG, then zips and uploads it. The export
 * steps share one static temp path and must run in order. ExportToDwg sets it to the DWG,
 * CompressFile swaps it for the zip path, SendToGalreRia uploads that path, and Export deletes
 * whatever it points to.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Windows;
using galreRia.Civil3D.GalreRiaApi;
using galreRia.Civil3D.GalreRiaApi.Models;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Type = galreRia.Civil3D.GalreRiaApi.Models.Type;

namespace galreRia.Civil3D
{
    public static class Core
    {
        /// <summary>
        /// Holds the current temporary export file: the DWG after ExportToDwg, the zip after
        /// CompressFile.
        /// </summary>
        private static string _exportTempPath;

        public static void TryAuthorize(string token = null)
        {
            // With no argument the saved token is used; an empty one, including the empty string
            // Logout stores, ends here with no change and no dialog.
            token = token ?? Properties.Settings.Default["Token"] as string;

            if (string.IsNullOrEmpty(token))
            {
                return;
            }

            try
            {
                // Both calls must succeed before any session value is set, so a failure leaves the
                // previous session and saved token untouched and only shows the dialog.
                var user = GalreRiaApiClient.GetUser(token);
                var sources = GalreRiaApiClient.GetSources(token);

                State.Session.AccessToken = token;
                State.Session.User = user;
                State.Session.UpdateDataSources(sources.Slugs);

                // save token
                Properties.Settings.Default["Token"] = token;
                Properties.Settings.Default.Save();

                State.Session.IsAuthorized = true;
            }
            catch (Exception e)
            {
                var dialog = new TaskDialog()
                {
                    WindowTitle = "Unable to authorize",
                    ContentText = e.Message
                };

                dialog.Show();
            }
        }

        public static void Logout()
        {
            State.Session.ClearSession();

            // An empty token makes the next TryAuthorize return early, so the user stays signed
            // out after a restart.
            Properties.Settings.Default["Token"] = "";
            Properties.Settings.Default.Save();
        }

        public static Result Export(bool onlySelected = false)
        {
            // Checks run in order, and the first failure shows one alert and returns Failed before
            // anything is written to disk.
            if (State.Session.SelectedMode is null)
            {
                Application.ShowAlertDialog("Please enter id of new data source or select existing one");
                return Result.Failed;
            }

            if (!State.Session.IsLocalCrs && !State.Session.Epsg.HasValue)
            {
                Application.ShowAlertDialog("Please enter valid integer EPSG code.");
                return Result.Failed;
            }

            // A team is required for every scope except company scope, matching the teamSlug field
            // the upload adds.
            if (State.Session.SelectedEntityScope != EntityScope.CompanyScope && State.Session.SelectedTeam == null)
            {
                Application.ShowAlertDialog("Please select team.");
                return Result.Failed;
            }

            var sourceSlug = State.Session.DataSourceSlug;

            var mode = State.Session.SelectedMode;
            if (mode.HasValue)
            {
                switch (mode.Value)
                {
                    case Mode.CreateDataSource:
                        // The duplicate check ignores case, so a new slug roads is refused when
                        // Roads already exists.
                        if (State.Session.DataSources.Any(d => d.Slug.Equals(sourceSlug, StringComparison.OrdinalIgnoreCase)))
                        {
                            Application.ShowAlertDialog(
                                $"Data source {sourceSlug} already exist. Please enter a different data source name.");

                            return Result.Failed;
                        }

                        break;

                    case Mode.UpdateDataSource:
                        // Vector data may only update a native GIS source and solids only a native
                        // BIM source; other types pass without a source-type check.
                        if (State.Session.SelectedType == Type.Vector &&
                            State.Session.SelectedSource.DataSourceType != DataSourceType.NativeGis
                            ||
                            State.Session.SelectedType == Type.Solids &&
                            State.Session.SelectedSource.DataSourceType != DataSourceType.NativeBim)
                        {
                            Application.ShowAlertDialog("The selected data is not suitable for export under the selected configuration.");
                            return Result.Failed;
                        }

                        break;
                }
            }

            var doc = Application.DocumentManager.MdiActiveDocument;

            // Only-selected export relies on the pickfirst selection made before the command; with
            // nothing preselected it stops here.
            if (onlySelected && doc.Editor.SelectImplied().Status != PromptStatus.OK)
            {
                Application.ShowAlertDialog("Number of selected objects: 0. Select objects before press the export button.");
                return Result.Failed;
            }

            // 1. Export
            var exportToDwgResult = ExportToDwg(doc, onlySelected);
            if (exportToDwgResult != Result.Succeeded)
            {
                return exportToDwgResult;
            }

            // Compression or upload failures only return Failed here; any server message is left
            // in the session error message. The temp file is deleted either way.
            try
            {
                // 2. Compress
                CompressFile();

                // 3. Send
                SendToGalreRia(doc, sourceSlug);
            }
            catch
            {
                return Result.Failed;
            }
            finally
            {
                // Runs after success or failure; by now the path names the zip if compression
                // finished.
                File.Delete(_exportTempPath);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Writes either the whole database or only the preselected objects to a time-stamped DWG
        /// in the temp folder, keeping the drawing's original file format, and reports Failed on
        /// any exception.
        /// </summary>
        private static Result ExportToDwg(Document doc, bool onlySelected = false)
        {
            var curDb = doc.Database;
            var ed = doc.Editor;

            // SelectImplied is called again here, so the selection must still be in place after
            // the check in Export.
            // An empty drawing selects nothing and gives no value, so no ids.
            var objectArray = (onlySelected ? ed.SelectImplied() : ed.SelectAll()).Value?.GetObjectIds() ?? Array.Empty<ObjectId>();

            var objs = new ObjectIdCollection();
            foreach (var id in objectArray)
            {
                objs.Add(id);
            }

            var tmpPath = Path.GetTempPath();
            // The name joins a second-resolution local timestamp with the drawing name, so a
            // drawing Site.dwg gives <timestamp>_Site.dwg.
            var fileName = $"{DateTime.Now:yyyyMMddHHmmss}_{Path.GetFileNameWithoutExtension(doc.Name)}.dwg";
            _exportTempPath = Path.Combine(tmpPath, fileName);

            // Lock the document we're working in
            using (doc.LockDocument())
            {
                using (var tr = curDb.TransactionManager.StartTransaction())
                {
                    try
                    {
                        if (onlySelected)
                        {
                            using (var db = new Database(true, false))
                            {
                                using (var t = curDb.TransactionManager.StartTransaction())
                                {
                                    // Copies only the collected objects into the empty new
                                    // database, using the origin as base point and keeping the
                                    // target's records when names clash.
                                    curDb.Wblock(db, objs, Point3d.Origin, DuplicateRecordCloning.Ignore);

                                    t.Commit();
                                }

                                // The view is captured before the databases are switched and
                                // restored afterwards, followed by a regen, so the user's screen
                                // returns to where it was.
                                var view = doc.Editor.GetCurrentView();
                                // SaveAs runs with the new database as working database; the
                                // original is restored right after, even when saving fails, so
                                // later commands act on the open drawing.
                                HostApplicationServices.WorkingDatabase = db;
                                try
                                {
                                    Application.SetSystemVariable("GRIDMODE", 1);
                                    db.SaveAs(_exportTempPath, curDb.OriginalFileVersion);
                                }
                                finally
                                {
                                    HostApplicationServices.WorkingDatabase = curDb;
                                }

                                ed.SetCurrentView(view);
                                ed.Regen();
                            }

                            tr.Dispose();
                            return Result.Succeeded;
                        }
                        else
                        {
                            curDb.SaveAs(_exportTempPath, curDb.OriginalFileVersion);

                            tr.Dispose();
                            return Result.Succeeded;
                        }

                        
                    }
                    catch
                    {
                        // On failure the pickfirst selection is also cleared, so a retry of
                        // only-selected export needs a new selection.
                        tr.Abort();
                        ed.SetImpliedSelection(Array.Empty<ObjectId>());

                        return Result.Failed;
                    }
                }
            }
        }

        private static void CompressFile()
        {
            // Moves the DWG into a folder named after it and zips that folder, so
            // <timestamp>_Site.dwg ends up inside <timestamp>_Site.zip in the same temp folder.
            var folderPath = Path.Combine(Path.GetDirectoryName(_exportTempPath), Path.GetFileNameWithoutExtension(_exportTempPath));
            Directory.CreateDirectory(folderPath);
            var dwgPath = Path.Combine(folderPath, Path.GetFileName(_exportTempPath));
            File.Move(_exportTempPath, dwgPath);

            var zipPath = Path.ChangeExtension(_exportTempPath, "zip");
            ZipFile.CreateFromDirectory(folderPath, zipPath);
            // Only the zip remains; the folder and the moved DWG are removed.
            Directory.Delete(folderPath, true);

            _exportTempPath = zipPath;
        }

        private static void SendToGalreRia(Document doc, string sourceSlug)
        {
            // The uploaded model name is the drawing's file name with its extension, taken from
            // the document and not from the temp file.
            GalreRiaApiClient.ExportModel(State.Session.AccessToken, _exportTempPath, sourceSlug, Path.GetFileName(doc.Name));
        }

        public static string BuildDataSourceSlug(string dataSourceName)
        {
            if (string.IsNullOrEmpty(dataSourceName))
            {
                return string.Empty;
            }

            // After trimming, underscores and spaces become hyphens, then anything outside
            // lowercase letters, digits and hyphens is dropped, so My_Data Source! becomes
            // my-data-source.
            var slug = dataSourceName.Replace("_", " ").Trim().Replace(" ", "-").ToLower();
            slug = Regex.Replace(slug, "[^a-z0-9-]", string.Empty);

            return slug;
        }
    }
}
