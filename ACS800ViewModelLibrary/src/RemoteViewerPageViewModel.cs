/*
 * Adds no members to BaseViewModel, and its constructor does nothing.
 */
namespace ACS800ViewModelLibrary
{
    public class RemoteViewerPageViewModel:BaseViewModel
    {
        public RemoteViewerPageViewModel()
        { 
        }
    }
}
