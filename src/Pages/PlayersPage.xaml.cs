using System.Windows;
using System.Windows.Controls;
using League_and_Elo_Tracker.ViewModels;

namespace League_and_Elo_Tracker.Pages
{
    /// <summary>
    /// Interaction logic for PlayersPage.xaml
    /// </summary>
    public partial class PlayersPage : UserControl
    {
        public PlayersPage()
        {
            InitializeComponent();
        }

        private void AddPlayer_Click(object sender, RoutedEventArgs e)
        {
            // Without the main view model there is nowhere to add the player, so the dialog is not
            // shown.
            if (DataContext is not MainWindowViewModel viewModel) return;

            var dialog = new AddPlayerDialog
            {
                Owner = Window.GetWindow(this)
            };

            // A cancelled add also goes through the view model, which clears the name and reports it.
            if (dialog.ShowDialog() != true)
            {
                viewModel.CancelAddPlayerCommand.Execute(null);
                return;
            }

            // The name goes through the view model's command so adding a player follows a single
            // path.
            viewModel.NewPlayerName = dialog.PlayerName;
            viewModel.AddPlayerCommand.Execute(null);
        }
    }
}
