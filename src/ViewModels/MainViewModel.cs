/*
 * Shared application root, reached through the static Instanz that every view model uses through
 * its base class. It creates the settings data and a connection built on it, and re-raises the
 * connection's changes as its own display properties. It hosts navigation with a primary page and
 * an optional dialog overlay, both set by Navigate, which also hides the sidebar. InitAsync loads
 * the settings and then opens the login page. A load error does not stop this and is shown as a
 * dialog afterwards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace App.ViewModels
{
  public class MainViewModel : ViewModelBase
  {
    /// <summary>
    /// Both logos come from embedded resources whose URI uses the running assembly's name.
    /// </summary>
    public IImage AppLogo { get; } = new Bitmap(AssetLoader.Open(new Uri($"avares://{Assembly.GetExecutingAssembly().GetName().Name}/Assets/Logo_App.png")));
    public IImage ZetaLogo { get; } = new Bitmap(AssetLoader.Open(new Uri($"avares://{Assembly.GetExecutingAssembly().GetName().Name}/Assets/Logo_Zeta.png")));

    public string AppVersion { get; } = $"ZEPHIR Mobile v{Assembly.GetExecutingAssembly().GetName().Version.ToString(3)}";
    public string AppCopyright { get; } = "© 2024 VALNEFEN Datensysteme AG";

    public MainViewModel()
    {
      Data = new Models.Data();
      Connection = new(Data);
      // Every change on the connection re-raises all four relayed properties, without checking
      // which one changed.
      Connection.PropertyChanged += (sender, e) =>
      {
        OnPropertyChanged(nameof(Anzeigename));
        OnPropertyChanged(nameof(Anzeigekürzel));
        OnPropertyChanged(nameof(IsRequesting));
        OnPropertyChanged(nameof(Uri));
      };
    }

    public Models.Data Data { get; }
    public Models.Connection Connection { get; }
    public TopLevel TopLevel { get; internal set; }
    public string Anzeigename => Connection.Anzeigename;
    public string Anzeigekürzel => Connection.Anzeigekürzel;
    public bool IsRequesting => Connection.IsRequesting;
    public string Uri => Connection.Uri;
    public ViewModelBase PrimaryViewModel { get; private set; }
    public ViewModelBase DialogViewModel { get; private set; }
    public bool SidebarVisible { get; private set; }

    public async Task InitAsync()
    {
      Exception error = null;

      try
      {
        await MainViewModel.Data.LoadAsync();
      }
      catch (Exception x)
      {
        error = x;
      }

      // The login page opens even when loading failed, so the user can still work with defaults.
      MainViewModel.Navigate(new LoginViewModel(), false);

      if (error != null)
      {
        MainViewModel.ShowMessage(error);
      }
    }

    public async Task LogoutAction()
    {
      await Connection.DisconnectAsync(true);

      MainViewModel.Navigate(new LoginViewModel(), false);
    }

    /// <summary>
    /// Nothing is awaited, so this completes synchronously.
    /// </summary>
    public async Task SidebarAction(bool Visible)
    {
      SidebarVisible = Visible;
      OnPropertyChanged(nameof(SidebarVisible));
    }

    public async Task Navigate(Type type)
    {
      // The type needs a public parameterless constructor and must derive from ViewModelBase, or
      // the cast throws.
      Navigate((ViewModelBase)Activator.CreateInstance(type), false);
    }

    public async Task NavigateDialog(Type type)
    {
      // Passing null closes the dialog overlay.
      Navigate(type != null ? (ViewModelBase)Activator.CreateInstance(type) : null, true);
    }

    public void Navigate(ViewModelBase ViewModel, bool Dialog = false)
    {
      if (Dialog)
      {
        DialogViewModel = ViewModel;
        OnPropertyChanged(nameof(DialogViewModel));
      }
      else
      {
        // The page left behind releases what it holds, such as the terminal's clock timer.
        (PrimaryViewModel as IDisposable)?.Dispose();
        PrimaryViewModel = ViewModel;
        OnPropertyChanged(nameof(PrimaryViewModel));
      }

      // Any navigation, page or dialog, closes the sidebar.
      SidebarVisible = false;
      OnPropertyChanged(nameof(SidebarVisible));
    }

    /// <summary>
    /// The argument is handed to MessageViewModel, which formats strings and exceptions
    /// differently.
    /// </summary>
    public void ShowMessage(object args)
    {
      var viewModel = new MessageViewModel();
      viewModel.ShowMessage(args);
      Navigate(viewModel, true);
    }

    /// <summary>
    /// The single instance is created when the class is first used, and ViewModelBase.MainViewModel
    /// returns it.
    /// </summary>
    public static MainViewModel Instanz { get; } = new();
  }
}
