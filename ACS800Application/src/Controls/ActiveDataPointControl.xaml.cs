using System.Windows;
using System.Windows.Controls;

namespace ACS800Application.Controls
{
    /// <summary>
    /// Interaction logic for ActiveDataPointControl.xaml
    /// </summary>
    public partial class ActiveDataPointControl : UserControl
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ActiveDataPointControl()
        {
            // Binds the data point layout from the markup.
            InitializeComponent();
        }
    }
}
