/*
 * Lists interruption events and registers the one the user picks. The constructor starts the load
 * without awaiting it. The "events" field of the response is parsed as JSON string arrays, which
 * become Guid, name and sort key tuples in ascending key order. Choosing an item sends a "zef"
 * request with that event's Guid. On success it shows a confirmation and switches to
 * ZetaViewModel, and on failure it shows the error. Either way the selection is reset.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;

namespace App.ViewModels
{
  public class ZetaUnterbrechungViewModel : ViewModelBase
  {
    private IList items;
    private Tuple<Guid, string, short> selectedItem;

    public ZetaUnterbrechungViewModel()
    {
      InitAsync();
    }

    public IList Items
    {
      get => items;
      set => SetProperty(ref items, value);
    }

    public Tuple<Guid, string, short> SelectedItem
    {
      get => selectedItem;
      set
      {
        SetProperty(ref selectedItem, value);

        // Resetting the selection to null runs this setter again, and this check keeps that call
        // from sending a second request.
        if (selectedItem is not null)
        {
          // The request runs as a task that nobody awaits, so the setter returns before it
          // finishes.
          new Func<Task>(async () =>
          {
            try
            {
              await MainViewModel.Connection.SendRequestAsync("zef", new Dictionary<string, string>
              {
                ["EventGuid"] = selectedItem.Item1.ToString()
              });

              MainViewModel.ShowMessage(selectedItem.Item2 + " erfolgreich registriert");
              MainViewModel.Navigate(new ZetaViewModel(), false);
            }
            catch (Exception x)
            {
              MainViewModel.ShowMessage(x);
            }

            SelectedItem = null;
          })();
        }
      }
    }

    public async Task InitAsync()
    {
      try
      {
        var response = await MainViewModel.Connection.SendRequestAsync("zef_unterbrechungen", new Dictionary<string, string>());

        // Each array needs at least three elements. For example, ["<guid>", "Name", "2"] becomes
        // (guid, "Name", 2). A missing key or bad value ends in the catch, and Items keeps its old
        // value.
        Items = (from i in 
                 from i in JsonSerializer.Deserialize<List<string[]>>(response["events"])
                 select new Tuple<Guid, string, short>(Guid.Parse(i[0]), i[1], short.Parse(i[2]))
                 orderby i.Item3
                 select i).ToList();
      }
      catch (Exception x)
      {
        MainViewModel.ShowMessage(x);
      }
    }
  }
}
