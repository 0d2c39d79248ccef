/*
 * Shows the supported games by binding the given collection, so later changes to it appear in the
 * list box.
 */
using System.Collections.ObjectModel;
using System.Windows;
using InGameHostLibrary;

namespace InGameHost
{
    public partial class HelpWindow : Window
    {
        public HelpWindow(ObservableCollection<SupportedGame> supportedGames)
        {
            InitializeComponent();

            SupportedGameListBox.ItemsSource = supportedGames;
        }
    }
}
