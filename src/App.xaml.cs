namespace League_and_Elo_Tracker
{
    /// <summary>
    /// League and Elo Tracker.
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
