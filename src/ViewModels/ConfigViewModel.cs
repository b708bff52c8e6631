/*
 * Exposes the port, language index and HTTPS flag for binding. Each value is read from and written
 * straight to the settings object of the shared main view model, and every write raises a change
 * notification.
 */
using Avalonia;

namespace App.ViewModels
{
  public class ConfigViewModel : ViewModelBase
  {
    public ConfigViewModel()
    {
    }

    /// <summary>
    /// No range check happens here, so any int is stored as given.
    /// </summary>
    public int Port
    {
      get => MainViewModel.Data.Port;
      set
      {
        MainViewModel.Data.Port = value;
        OnPropertyChanged();
      }
    }

    public int Sprachindex
    {
      get => MainViewModel.Data.Sprachindex;
      set
      {
        MainViewModel.Data.Sprachindex = value;
        OnPropertyChanged();
      }
    }

    public bool UseHttps
    {
      get => MainViewModel.Data.UseHttps;
      set
      {
        MainViewModel.Data.UseHttps = value;
        OnPropertyChanged();
      }
    }
  }
}
