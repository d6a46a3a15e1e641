/*
 * Checks the session's export settings, saves the active document or the current selection to a
 * temporary .nwd, zips it and uploads it, and also signs in and out against the API. The temp
 * file's path lives in _exportTempPath, so ExportToNwd, CompressFile and SendToGalreRia must run
 * in that order: each reads the path the step before it left. TryAuthorize fills State.Session
 * from the API and saves the token in the user settings. Logout clears both of them again.
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Controls;
using Autodesk.Navisworks.Api.Data;
using Autodesk.Navisworks.Api.DocumentParts;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using galreRia.Navisworks.GalreRiaApi.Models;

namespace galreRia.Navisworks
{
    public static class Core
    {
        /// <summary>
        /// Holds the .nwd path after ExportToNwd and the .zip path after CompressFile. Export
        /// deletes whatever file this names when the upload ends.
        /// </summary>
        private static string _exportTempPath;

        /// <summary>
        /// With no argument, the token saved by an earlier sign-in is used. An empty or missing
        /// token returns quietly and shows nothing.
        /// </summary>
        public static void TryAuthorize(string token = null)
        {
            token ??= Properties.Settings.Default["Token"] as string;
            if (string.IsNullOrEmpty(token))
                return;

            // Both API calls run before anything is assigned, so if either one throws, the session
            // and the saved token keep their old values and only a message box appears.
            try
            {
                var user = GalreRiaApi.GalreRiaApiClient.GetUser(token);
                var dataSources = GalreRiaApi.GalreRiaApiClient.GetSources(token);
                State.Session.AccessToken = token;
                State.Session.User = user;
                State.Session.UpdateDataSources(dataSources.Slugs);
                Properties.Settings.Default["Token"] = token;
                Properties.Settings.Default.Save();
                // Set last, so anything bound to IsAuthorized already sees the user and the data
                // sources.
                State.Session.IsAuthorized = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public static void Logout()
        {
            State.Session.ClearSession();
            // Emptying the saved token makes the next TryAuthorize call without an argument return
            // at once, with no automatic sign-in.
            Properties.Settings.Default["Token"] = string.Empty;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The checks run in order (mode, EPSG unless the CRS is local, team unless the scope is
        /// company, duplicate name in create mode, empty selection). Each failure shows a message
        /// and returns Failed before any file is written.
        /// </summary>
        public static Result Export(bool onlySelected = false)
        {
            if (State.Session.SelectedMode == null)
            {
                MessageBox.Show("Please enter id of new data source or select existing one");
                return Result.Failed;
            }

            if (!State.Session.IsLocalCrs)
            {
                if (State.Session.Epsg == null)
                {
                    MessageBox.Show("Please enter valid integer EPSG code.");
                    return Result.Failed;
                }
            }

            // Team scope needs a team, because ExportModel sends a teamSlug for every scope except
            // CompanyScope.
            if (State.Session.SelectedEntityScope != EntityScope.CompanyScope && State.Session.SelectedTeam == null)
            {
                MessageBox.Show("Please select team.");
                return Result.Failed;
            }

            var sourceSlug = State.Session.DataSourceSlug;
            // The comparison ignores case, so creating "Pipes" when "pipes" exists is rejected. In
            // existing-source mode the upload goes into the chosen slug.
            if (State.Session.SelectedMode == Mode.CreateDataSource && State.Session.DataSources.Any(d => d.Slug.Equals(sourceSlug, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show($"Data source {sourceSlug} already exist. Please enter a different data source name.");
                return Result.Failed;
            }

            var doc = Autodesk.Navisworks.Api.Application.ActiveDocument;
            if (onlySelected && doc.CurrentSelection.SelectedItems.IsEmpty)
            {
                MessageBox.Show("Number of selected objects: 0. Select objects before press the export button.");
                return Result.Failed;
            }
            // Taken before saving and sent as the model name, so "Plant.nwf" uploads as
            // "Plant.nwf" even though the file sent is a zip.
            var modelFileName = Path.GetFileName(doc.FileName);
            var exportResult = ExportToNwd(doc, onlySelected);

            if (exportResult != Result.Succeeded)
                return exportResult;

            // Compression and upload failures are swallowed here and reported only as Failed; the
            // server's message reaches the UI through Session.ErrorMessage. The temp file is
            // deleted either way.
            try
            {
                CompressFile();
                SendToGalreRia(modelFileName, sourceSlug);
            }
            catch
            {
                return Result.Failed;
            }
            finally
            {
                // Deletes the file that _exportTempPath names at this point, which is the zip once
                // CompressFile has finished.
                File.Delete(_exportTempPath);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// This writes a timestamped .nwd to the temp folder and stores its path in
        /// _exportTempPath, which CompressFile and SendToGalreRia read afterwards. For example,
        /// "Plant.nwf" becomes "20240101120000_Plant.nwd".
        /// </summary>
        private static Result ExportToNwd(Document doc, bool onlySelected = false)
        {
            DocumentDatabase db = doc.Database;
            string tempPath = Path.GetTempPath();
            string fileName = $"{DateTime.Now:yyyyMMddHHmmss}_{Path.GetFileNameWithoutExtension(doc.FileName)}.nwd";
            _exportTempPath = Path.Combine(tempPath, fileName);

            // Every path rolls the transaction back, so no database change made during the save is
            // kept.
            using (NavisworksTransaction trans = db.BeginTransaction(DatabaseChangedAction.Reset))
            {
                try
                {
                    // The selected items are copied into a separate document and that document is
                    // saved, so the active document itself is not saved to the temp path.
                    if (onlySelected)
                    {
                        using DocumentControl newDocument = new();
                        newDocument.Document.Models.CreateCollection().CopyFrom(doc.CurrentSelection.SelectedItems);
                        newDocument.Document.SaveFile(_exportTempPath);
                        newDocument.Document.CloseFileHandles();
                        newDocument.Dispose();
                        trans.Rollback();
                        return Result.Succeeded;
                    }

                    doc.SaveFile(_exportTempPath);
                    doc.CloseFileHandles();
                    trans.Rollback();
                    return Result.Succeeded;
                }
                catch
                {
                    // Any exception during the save turns into Failed, and Export then returns
                    // before the compress and upload step.
                    trans.Rollback();
                    return Result.Failed;
                }
            }
        }

        /// <summary>
        /// Moves the .nwd into a folder named after it, zips that folder to a .zip beside it, and
        /// deletes the folder. For example, temp\X_Plant.nwd goes to temp\X_Plant\X_Plant.nwd and
        /// then to temp\X_Plant.zip, with the .nwd at the archive root, because CreateFromDirectory
        /// leaves out the base folder by default.
        /// </summary>
        private static void CompressFile()
        {
            var targetDir = Path.Combine(Path.GetDirectoryName(_exportTempPath), Path.GetFileNameWithoutExtension(_exportTempPath));

            Directory.CreateDirectory(targetDir);

            var subFilePath = Path.Combine(targetDir, Path.GetFileName(_exportTempPath));
            File.Move(_exportTempPath, subFilePath);

            var archiveFilePath = Path.ChangeExtension(_exportTempPath, "zip");
            ZipFile.CreateFromDirectory(targetDir, archiveFilePath);

            Directory.Delete(targetDir, true);

            // After this, the path points at the archive that SendToGalreRia uploads and Export
            // deletes.
            _exportTempPath = archiveFilePath;
        }

        private static void SendToGalreRia(string fileName, string sourceSlug)
        {
            GalreRiaApi.GalreRiaApiClient.ExportModel(State.Session.AccessToken, _exportTempPath, sourceSlug, fileName);
        }

        /// <summary>
        /// Underscores become spaces, the ends are trimmed, spaces become hyphens, and the text is
        /// lowercased. Then anything outside a-z, 0-9 and "-" is dropped. For example, "My_Plant
        /// Model #2" becomes "my-plant-model-2", and "a  b" becomes "a--b". Null or empty input
        /// gives an empty string.
        /// </summary>
        public static string BuildDataSourceSlug(string dataSourceName)
        {
            return string.IsNullOrEmpty(dataSourceName)
                ? string.Empty
                : Regex.Replace(dataSourceName.Replace("_", " ").Trim().Replace(" ", "-").ToLower(), "[^a-z0-9-]", string.Empty);
        }
    }
}
