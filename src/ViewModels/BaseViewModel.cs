/*
 * Common base for the view models, giving them property-change notification through
 * ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Evnovik.Tool.ViewModels
{
    public class BaseViewModel : ObservableObject
    {

        public BaseViewModel()
        {

        }
    }
}
