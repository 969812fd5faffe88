using System.Windows;
using System.Windows.Controls;

namespace ACS800Application.Controls
{
    /// <summary>
    /// Interaction logic for ActiveDataPointsList.xaml
    /// </summary>
    public partial class ActiveDataPointsList : UserControl
    {
        /// <summary>
        /// Default construcotr
        /// </summary>
        public ActiveDataPointsList()
        {
            // Binds the data point list layout from the markup.
            InitializeComponent();
        }
    }
}
