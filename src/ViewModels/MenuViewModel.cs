/*
 * Menu page state with a Result text that notifies on change; its test action does nothing.
 */
using Avalonia;
using System.Threading.Tasks;

namespace App.ViewModels
{
  public class MenuViewModel : ViewModelBase
  {
    private string result = string.Empty;

    public MenuViewModel()
    {
    }

    public string Result
    {
      get => result;
      set => SetProperty(ref result, value);
    }

    public async Task TestAction()
    {
    }
  }
}
