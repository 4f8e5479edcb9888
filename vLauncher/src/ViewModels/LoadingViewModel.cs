
/*
 * Exposes itself as the selected view model while loading.
 */
namespace vLauncher.ViewModels 
{
    internal class LoadingViewModel : ViewModelBase
    {
    	public ViewModelBase SelectedViewModel => this;
    }
}
