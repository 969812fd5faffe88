using System.Windows;
using System.Windows.Controls;

namespace ACS800Application.Controls
{
    /// <summary>
    /// Interaction logic for CommunicationChannelViewModel.xaml
    /// </summary>
    public partial class CommunicationChannelViewModel : UserControl
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CommunicationChannelViewModel()
        {
            // Binds the communication channel layout from the markup.
            InitializeComponent();
        }
    }
}
