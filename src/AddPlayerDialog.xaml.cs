/*
 * Collects one player name in a modal dialog. PlayerName is set only through Save, so the caller
 * should read it only after a true dialog result.
 */
using System.Windows;
using System.Windows.Input;

namespace League_and_Elo_Tracker
{
    public partial class AddPlayerDialog : Window
    {
        public string PlayerName { get; private set; } = string.Empty;

        public AddPlayerDialog()
        {
            InitializeComponent();
            Loaded += (_, _) => NameTextBox.Focus();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The name is trimmed but not checked here, so a blank entry returns an empty name
            // with a true result.
            PlayerName = NameTextBox.Text.Trim();
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void NameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter saves and Escape cancels, both from inside the text box.
            if (e.Key == Key.Enter) Save_Click(sender, e);
            if (e.Key == Key.Escape) Cancel_Click(sender, e);
        }
    }
}
