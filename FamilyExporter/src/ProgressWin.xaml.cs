/*
 * A WPF window that keeps the Revit command data and an XML path, and hands the command data to a
 * new CommandUtility once it has loaded.
 */
using System.Windows;
using Autodesk.Revit.UI;

namespace FamilyExporter
{
    /// <summary>
    /// Interaction logic for ProgressWin.xaml
    /// </summary>
    /// 
    public partial class ProgressWin : Window
    {
        ExternalCommandData _CommandData;
        string _XmlFilePath;
        public ProgressWin(ExternalCommandData commandData, string xmlFilePath)
        {
            InitializeComponent();
            _CommandData = commandData;
            _XmlFilePath = xmlFilePath;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The created instance is not stored anywhere.
            new CommandUtility(_CommandData);
        }
    }
}
