/*
 * Defines six routed UI commands as shared static instances, each with display text, a name equal
 * to its field name, and AppCommands as owner type. Command bindings match by object reference, so
 * bindings and senders must use these same fields.
 */
using System.Windows.Input;

namespace eDownloadManager
{
    /// <summary>
    /// The commands of the main window
    /// </summary>
    public static class AppCommands
    {
        public static readonly RoutedUICommand Exit = new RoutedUICommand("Exit", "Exit", typeof(AppCommands));
        public static readonly RoutedUICommand Help = new RoutedUICommand("Help", "Help", typeof(AppCommands));
        /// <summary>
        /// The first argument is the text shown to users; the second is the command's name.
        /// </summary>
        public static readonly RoutedUICommand SelectDownloadFolder = new RoutedUICommand("Select download folder", "SelectDownloadFolder", typeof(AppCommands));
        public static readonly RoutedUICommand SelectInstallFolder = new RoutedUICommand("Select install folder", "SelectInstallFolder", typeof(AppCommands));
        public static readonly RoutedUICommand Start = new RoutedUICommand("Start", "Start", typeof(AppCommands));
        public static readonly RoutedUICommand UpdateComponents = new RoutedUICommand("Update components", "UpdateComponents", typeof(AppCommands));
    }
}
