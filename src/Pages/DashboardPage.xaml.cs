/*
 * Sends clicks on the dashboard buttons and on the latest-ranking panel to pages of the hosting
 * MainWindow.
 */
using System.Windows;
using System.Windows.Controls;

namespace League_and_Elo_Tracker.Pages
{
    /// <summary>
    /// Interaction logic for DashboardPage.xaml
    /// </summary>
    public partial class DashboardPage : UserControl
    {
        public DashboardPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If this control is not inside a MainWindow, the null-conditional call makes the click do
        /// nothing.
        /// </summary>
        private void AddPlayer_Click(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow)?.NavigateToPlayers();
        }

        private void RecordMatch_Click(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow)?.NavigateToMatches();
        }

        private void LatestRanking_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow)?.NavigateToPlayers();
            // Marking the mouse event handled stops it from bubbling further to parent elements.
            e.Handled = true;
        }
    }
}
