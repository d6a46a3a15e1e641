using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using galreRia.Navisworks.GalreRiaApi.Models;
using galreRia.Navisworks.GalreRiaApi.ViewModels;
using TextBox = System.Windows.Controls.TextBox;

namespace galreRia.Navisworks.UI
{
    public partial class GalreRiaPage : UserControl
    {
        public SessionViewModel Session { get; set; }

        public GalreRiaPage()
        {
            Session = State.Session;
            InitializeComponent();
            // Bindings use Session.* paths on the page. Session raises no change notice, so it
            // must be assigned before this line.
            DataContext = this;
        }

        // Event handlers, no MVVM involved
        #region Handlers

        private void EPSG_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled = true rejects the typed text, so only digits get through.
            e.Handled = Regex.IsMatch(e.Text, "[^0-9]+");
        }

        private void Token_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Session.IsLoginButtonEnabled = Token.Text.Length > 0;
        }

        private void GalreRiaPage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any click on the page hides the previous result banner.
            ClearExportResult();
        }

        private void NewDataSourceName_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // letters a-z and digit and - only
            var newSourceName = ((TextBox)e.OriginalSource).Text.Trim();
            // Only NewSourceName is filtered; the box keeps its raw text. For example, " Road 1! "
            // becomes "Road1".
            Session.NewSourceName = Regex.Replace(newSourceName, "[^A-Za-z0-9-]", string.Empty);
            UpdateIsDataSourceEnteredProperty();
        }

        private void EPSG_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty epsg is allowed if localcrs selected
            Session.IsEpsgEntered = EPSG.Text.Length > 0 || Session.IsLocalCrs;
        }

        private void New_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Session.SelectedMode = Mode.CreateDataSource;
            UpdateIsDataSourceEnteredProperty();
            ClearExportResult();
        }

        private void UpdateIsDataSourceEnteredProperty()
        {
            switch (Session.SelectedMode)
            {
                case Mode.CreateDataSource:
                    // Checks the filtered NewSourceName, not the box text.
                    Session.IsDataSourceEntered = !string.IsNullOrEmpty(Session.NewSourceName);
                    // Fills the part of the success banner between the slug and the link.
                    SuccessResultDynamicPart.Text = "was created. Use this";
                    break;
                case Mode.UpdateDataSource:
                    Session.IsDataSourceEntered = Session.SelectedSource != null;
                    SuccessResultDynamicPart.Text = "was updated. Use this";
                    break;
                // Neither New nor Existing is checked.
                case null:
                    Session.IsDataSourceEntered = false;
                    break;
                default:
                    // Any other Mode value throws.
                    throw new ArgumentOutOfRangeException();
            }
        }


        private void Exist_OnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Session.SelectedMode = Mode.UpdateDataSource;
            UpdateIsDataSourceEnteredProperty();
            ClearExportResult();
        }

        private void ClearExportResult()
        {
            if (Session.ExportResult is not null)
            {
                Session.ExportResult = null;
            }
        }

        private void NewDataSourceName_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Uses the same character set that NewDataSourceName_OnTextChanged keeps.
            e.Handled = Regex.IsMatch(e.Text, "[^A-Za-z0-9-]");
        }

        #endregion
    }
}
