/*
 * Base for every view model: change notification plus access to the shared main view model.
 */
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;

namespace App.ViewModels
{
  public class ViewModelBase : ObservableObject
  {
    public MainViewModel MainViewModel => MainViewModel.Instanz;
  }
}
