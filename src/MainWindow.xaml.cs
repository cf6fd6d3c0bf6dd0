/*
 * Builds one DataService, shares it with the backup service, the import/export service and the
 * main view model, and binds that view model as the window's data context. Navigation swaps page
 * instances into the content area and sets the header text to match. After the window loads, the
 * view model is refreshed before the home page is first shown.
 */
using System.Windows;
using League_and_Elo_Tracker.Pages;
using League_and_Elo_Tracker.Services;
using League_and_Elo_Tracker.ViewModels;

namespace League_and_Elo_Tracker
{
    public partial class MainWindow : Window
    {
        private readonly DataService _dataService;
        private readonly BackupService _backupService;
        private readonly ImportExportService _importExportService;
        private readonly MainWindowViewModel _vm;

        public MainWindow()
        {
            InitializeComponent();

            // This single instance is handed to every other service and to the view model, so all
            // of them act on the same data.
            _dataService = new DataService();
            _backupService = new BackupService(_dataService);
            _importExportService = new ImportExportService(_dataService);
            _vm = new MainWindowViewModel(_dataService, _backupService, _importExportService);

            DataContext = _vm;

            // The date is stamped once at construction and is not updated while the window stays
            // open.
            StatusDateText.Text = System.DateTime.Now.ToString("yyyy-MM-dd");

            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Awaiting the refresh means the dashboard appears only after the view model has reloaded
        /// its data.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await _vm.RefreshAllAsync();
            NavigateToHome();
        }

        public void NavigateToHome()
        {
            ContentHeaderText.Text = "Welcome";
            // A new page is created on every navigation rather than reused.
            MainContent.Content = new DashboardPage();
        }

        public void NavigateToPlayers()
        {
            ContentHeaderText.Text = "Players";
            MainContent.Content = new PlayersPage();
        }

        public void NavigateToMatches()
        {
            ContentHeaderText.Text = "Matches";
            MainContent.Content = new MatchesPage();
        }

        private void NavHome_Click(object sender, RoutedEventArgs e) => NavigateToHome();

        private void NavPlayers_Click(object sender, RoutedEventArgs e) => NavigateToPlayers();

        private void NavMatches_Click(object sender, RoutedEventArgs e) => NavigateToMatches();

        private void PlayersMenu_Click(object sender, RoutedEventArgs e) => NavigateToPlayers();

        private void MatchesMenu_Click(object sender, RoutedEventArgs e) => NavigateToMatches();

        private void Exit_Click(object sender, RoutedEventArgs e) => Close();

        private void UserGuide_Click(object sender, RoutedEventArgs e)
        {
            // Setting Owner keeps the modal window above the main window, and ShowDialog blocks
            // here until it closes.
            UserGuideWindow guide = new UserGuideWindow { Owner = this };
            guide.ShowDialog();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutDialog about = new AboutDialog { Owner = this };
            about.ShowDialog();
        }
    }
}
