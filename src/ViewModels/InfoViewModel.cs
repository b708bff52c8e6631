/*
 * Builds a sorted list of name and value pairs for an info page. It takes them from the
 * connection's "info" request and adds the service host address. A failed request turns the list
 * into a single status row.
 */
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace App.ViewModels
{
    public class InfoViewModel : ViewModelBase
    {
    public List<Tuple<string, string>> Items { get; private set; } = new();

    public InfoViewModel()
    {
      // The load is started but not awaited, so Items stays empty until the request finishes and
      // the list is replaced.
      InitAsync();
    }

    public async Task InitAsync()
    {
      try
      {
        var liste = (
          from i in await MainViewModel.Connection.SendRequestAsync("info", new Dictionary<string, string>())
          select new Tuple<string, string>(i.Key, i.Value)
          ).ToList();

        // The host is added before sorting so it lands in alphabetical order with the rest; a null
        // Uri becomes an empty value.
        liste.Add(new Tuple<string, string>("Diensthost", MainViewModel.Connection.Uri ?? string.Empty));

        Items = (from i in liste orderby i.Item1 select i).ToList();
      }
      catch (Exception x)
      {
        // Any exception, whether from the request or the query, yields exactly one row holding the
        // exception message.
        Items = new(1);
        Items.Add(new Tuple<string, string>("Status", x.Message));
      }

      // Items is replaced rather than changed in place, so the binding only sees the new list
      // through this notification.
      OnPropertyChanged(nameof(Items));
    }
  }
}
