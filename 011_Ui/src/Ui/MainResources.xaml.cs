using System.Windows;

namespace Ui
{
    /// <summary>
    /// Interaction logic for MainResources.xaml
    /// </summary>
    public sealed partial class MainResources : ResourceDictionary
    {
        //-------------------------------------------------------
        //
        // Event Handlers
        //
        //-------------------------------------------------------
        #region Controls
        private void LanguageClicked(object sender, RoutedEventArgs e)
        {
            ((MainWindow2)Application.Current.MainWindow).OnLanguageClick(sender, e);
        } // LanguageClicked
        #endregion // Controls

    } // MainResources
} // Ui
