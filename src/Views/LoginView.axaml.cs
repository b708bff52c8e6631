using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using System;
using App.ViewModels;
using System.Runtime.CompilerServices;

namespace App.Views;

public partial class LoginView : UserControl
{
    /// <summary>
    /// Static, so it is shared by every LoginView instance: InitFirstTimeAsync runs only on the
    /// first Loaded of any instance, not once per view.
    /// </summary>
    private static bool firstTime = true;

    public LoginView()
    {
        InitializeComponent();

        Loaded += async (sender, e) =>
        {
            if (firstTime)
            {
                // Assumes DataContext already holds a LoginViewModel when Loaded fires; the flag
                // is cleared only after the await completes.
                var viewModel = (LoginViewModel)DataContext; 
                await viewModel.InitFirstTimeAsync();
                firstTime = false;
            }
            
        };
        

        if (OperatingSystem.IsAndroid())
        {
            // The typed text is hidden by a transparent brush, and the overlay button shows
            // PasswortAndroid instead.
            tbPasswort.PasswordChar = default;
            tbPasswort.Foreground = Brushes.Transparent;
            bPasswortAndroid.IsVisible = true;

            bPasswortAndroid.Click += (sender, e) =>
            {
                // Clicking the overlay sends focus to the invisible text box, so typing still
                // reaches it.
                tbPasswort.Focus();
            };

            tbPasswort.KeyUp += (sender, e) =>
            {
                tbPasswort.ClearSelection();
            };

            tbPasswort.KeyDown += (sender, e) =>
            {
                tbPasswort.ClearSelection();
            };
        }
        else
        {
            // Off Android, the mask character is bound to the view model's PasswortChar property
            // instead of being fixed here.
            tbPasswort.Bind(TextBox.PasswordCharProperty, new Avalonia.Data.Binding("PasswortChar"));

        }
    }
}
