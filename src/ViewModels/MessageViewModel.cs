/*
 * Backs the message dialog, which has a text, a background brush and two buttons, each with a
 * caption and an optional action. Callers fill it through ShowMessage, either with explicit values
 * or from a string or an exception, and the view calls LeftAction or RightAction on a button
 * press. The left button closes the dialog when no action is set. The right button then does
 * nothing. For exceptions, the right button first expands the details and then may switch to
 * copying them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;

namespace App.ViewModels
{
  public class MessageViewModel : ViewModelBase
  {
    private Action leftAction;
    private Action rightAction;

    private string message = string.Empty;
    private string leftText = string.Empty;
    private string rightText = string.Empty;
    /// <summary>
    /// This dark green is only the starting value; every ShowMessage call replaces it.
    /// </summary>
    private Brush messageBackground = new SolidColorBrush(Colors.DarkGreen, 1.0);

    public MessageViewModel()
    {
    }

    public string Message
    {
      get => message;
      set => SetProperty(ref message, value);
    }

    public Brush Background
    {
      get => messageBackground;
      set => SetProperty(ref messageBackground, value);
    }

    public string LeftText
    {
      get => leftText;
      set => SetProperty(ref leftText, value);
    }

    public string RightText
    {
      get => rightText;
      set => SetProperty(ref rightText, value);
    }

    public void ShowMessage(
      string Message, 
      Color? Background, 
      string LeftText, 
      string RightText = "", 
      Action LeftAction = null, 
      Action RightAction = null)
    {
      this.Message = Message;
      // A null colour falls back to light grey (240, 240, 240).
      this.Background = new SolidColorBrush(Background ?? Color.FromArgb(255, 240, 240, 240), 1.0);
      this.LeftText = LeftText;
      this.RightText = RightText;
      leftAction = LeftAction;
      rightAction = RightAction;
    }

    /// <summary>
    /// Arguments that are neither strings nor exceptions match no branch and leave the dialog with
    /// its defaults.
    /// </summary>
    public void ShowMessage(object Args)
    {
      // Plain text gets a green background and a single OK button that closes the dialog.
      if (Args is string message)
      {
        ShowMessage(
          message,
          Color.FromArgb(255, 207, 245, 174),
          "OK",
          string.Empty,
          null,
          null
          );
        return;
      }

      // Exceptions show only their message at first, and the "Mehr" button swaps in the full
      // details.
      if (Args is Exception exception)
      {
        ShowMessage(
          exception.Message,
          Color.FromArgb(255, 245, 170, 170),
          "OK",
          "Mehr",
          null,
          () =>
          {
            var text = string.Empty;

            // The loop walks the InnerException chain. For an exception with one inner exception,
            // it writes two blocks of message and stack trace, each followed by a dashed separator
            // line.
            for (Exception x = exception; x != null; x = x.InnerException)
            {
              text += ((x.Message ?? string.Empty) + Environment.NewLine + (x.StackTrace ?? string.Empty)).Trim();
              text += Environment.NewLine + "-----------------" + Environment.NewLine;
            }

            Message = text.Trim();

            // Copying is offered only when the top level has a clipboard; otherwise the right
            // button text is blanked. The copy handler replaces the expand action, so each press
            // copies once.
            if (MainViewModel.TopLevel.Clipboard is not null)
            {
              RightText = "Kopieren";
              rightAction = async () =>
              {
                await MainViewModel.TopLevel.Clipboard.SetTextAsync(text);
              };
              return;
            }

            RightText = string.Empty;
          });
      }
    }

    /// <summary>
    /// Nothing is awaited, so the action runs synchronously within the call.
    /// </summary>
    public async void LeftAction()
    {
      if (leftAction != null)
      {
        leftAction();
      }
      else
      {
        MainViewModel.Navigate(null, true);
      }
    }

    public async void RightAction()
    {
      if (rightAction != null)
      {
        rightAction();
      }
    }
  }
}
