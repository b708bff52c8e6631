using Avalonia;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace App.ViewModels
{
  public class ZetaViewModel : ViewModelBase, IDisposable
  {
    private Timer timer;
    /// <summary>
    /// Fixed event ids the server expects for arrival and shift end.
    /// </summary>
    private Guid guidKommen = Guid.Parse("DA562F89-FE0B-4386-9115-9F4210BB9DBD");
    private Guid guidGehen = Guid.Parse("12D2706B-C9E9-4237-B35F-D548B657B15B");
    private DateTime currentTime = DateTime.Now;

    public ZetaViewModel()
    {
      // The timer fires at once and then every 1000 ms to refresh the clock. It runs on a
      // thread-pool thread, and the field keeps it referenced until Dispose stops it when the
      // page is left.
      timer = new Timer(state => { CurrentTime = DateTime.Now; }, null, 0, 1000);
    }

    public void Dispose() => timer.Dispose();

    public DateTime CurrentTime
    {
      get => currentTime;
      set => SetProperty(ref currentTime, value);
    }

    public async Task KommenAction()
    {
      try
      {
        await MainViewModel.Connection.SendRequestAsync("zef", new Dictionary<string, string>
        {
          ["EventGuid"] = guidKommen.ToString()
        });

        MainViewModel.ShowMessage("Kommen-Event erfolgreich registriert");
      }
      catch (Exception x)
      {
        MainViewModel.ShowMessage(x);
      }
    }

    public async Task GehenAction()
    {
      try
      {
        await MainViewModel.Connection.SendRequestAsync("zef", new Dictionary<string, string>
        {
          ["EventGuid"] = guidGehen.ToString()
        });

        MainViewModel.ShowMessage("Schichtende erfolgreich registriert");
      }
      catch (Exception x)
      {
        MainViewModel.ShowMessage(x);
      }
    }
  }
}
