/*
 * Keeps typed input in the page's numeric boxes to digits only.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace League_and_Elo_Tracker.Pages
{
    /// <summary>
    /// Interaction logic for MatchesPage.xaml
    /// </summary>
    public partial class MatchesPage : UserControl
    {
        public MatchesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each typed chunk is checked on its own, not the box's whole text. Anything that isn't a
        /// valid int, including a lone minus sign, is blocked by setting Handled.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !int.TryParse(e.Text, out _);
        }
    }
}
