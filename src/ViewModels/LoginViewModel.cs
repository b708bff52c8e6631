/*
 * Holds the login form. Host, user and the stay-logged-in flag live in the shared settings data,
 * while the password stays only in this object. A masked copy of the password is kept in step with
 * it. InitFirstTimeAsync can log in automatically: on Windows it can take the password from the
 * command line, and it runs OkAction when the stored values allow it. OkAction connects and then
 * opens the menu, showing input errors inline and any other error as a dialog.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using System.Threading.Tasks;

namespace App.ViewModels
{
  public class LoginViewModel : ViewModelBase
  {
    private string passwort;
    private string errorMessage;

    public char PasswortChar { get; private set; } = '*';

    public LoginViewModel()
    {
    }

    public string Host
    {
      get => MainViewModel.Instanz.Data.Host;
      set
      {
        MainViewModel.Instanz.Data.Host = value;
        OnPropertyChanged();
      }
    }

    public string Benutzer
    {
      get => MainViewModel.Instanz.Data.Benutzer;
      set
      {
        MainViewModel.Instanz.Data.Benutzer = value;
        OnPropertyChanged();
      }
    }

    public string PasswortAndroid
    {
      // Hidden, a password "abc" shows as "***", and a null password gives an empty string; shown,
      // the plain value is returned.
      get => ShowPasswort ? passwort : new string(PasswortChar, passwort?.Length ?? 0);
    }

    public string Passwort
    {
      get => passwort;
      set
      {
        SetProperty(ref passwort, value);
        OnPropertyChanged(nameof(PasswortAndroid));
      }
    }

    public bool ShowPasswort
    {
      // Visibility has no field of its own and is derived from the mask character, where '\0'
      // means shown.
      get => PasswortChar != '*';
      set
      {
        PasswortChar = value ? '\0' : '*';
        OnPropertyChanged(nameof(PasswortChar));
        // Both the mask character and the masked text depend on this flag, so both are announced.
        OnPropertyChanged(nameof(PasswortAndroid));
      }
    }

    public bool AngemeldetBleiben
    {
      get => MainViewModel.Data.AngemeldetBleiben;
      set
      {
        MainViewModel.Data.AngemeldetBleiben = value;
        OnPropertyChanged();
      }
    }

    public string ErrorMessage
    {
      get => errorMessage;
      set => SetProperty(ref errorMessage, value);
    }

    public async Task InitFirstTimeAsync()
    {
      if (OperatingSystem.IsWindows())
      {
        var kommandozeile = Models.Data.LoadFromCommandLine("passwort");
        if (kommandozeile != null)
        {
          Passwort = kommandozeile;
        }
      }

      // Login is tried only when host and user are filled in and there is either a saved session
      // key or a password.
      if (
        !string.IsNullOrWhiteSpace(MainViewModel.Data.Host) &&
        !string.IsNullOrWhiteSpace(MainViewModel.Data.Benutzer) &&
        (!string.IsNullOrEmpty(MainViewModel.Data.SessionKey) || !string.IsNullOrEmpty(Passwort)))
      {
        await OkAction();
      }

      // The password is cleared after the attempt, whether it succeeded or not.
      Passwort = string.Empty;
    }

    public async Task OkAction()
    {
      ErrorMessage = null;

      try
      {
        await MainViewModel.Instanz.Connection.ConnectAsync(Passwort);
        // The menu replaces the login page only once the connect call has returned without an
        // exception.
        MainViewModel.Navigate(new MenuViewModel(), false);
      }
      catch (Exception x)
      {
        // Input errors appear as text on the form and open no dialog; every other exception goes
        // to the message dialog.
        if (x is Models.Connection.EingabeException e)
        {
          ErrorMessage = e.Message;
          return;
        }

        MainViewModel.ShowMessage(x);
      }
    }
  }
}
