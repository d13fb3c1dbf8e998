using System;
using System.Data;
using System.IO;
using System.Linq;

namespace com.lordevan.Rows.Tests
{
  // Shared setup: a signed-in user, a new order between two known addresses (zips with coordinates in
  // stubs/cxtbll/cxtbll.xml) and the example's Caltevex messages.
  internal static class TestData
  {
    public const string UserId = "alice.dispatch";
    public const string Password = "pass-alpha";

    // Signs in as a caller does: a server token for the user, then the profile with the password.
    public static UserProfile SignIn(string userId = UserId, string password = Password)
    {
      new UserProfile().RequestServerToken(userId);
      return new UserProfile(userId, password);
    }

    // The first Tuesday at least two days ahead, at the given hour: a weekday that is no holiday.
    public static DateTime NextTuesday(int hour)
    {
      DateTime day = DateTime.Today.AddDays(2);
      while (day.DayOfWeek != DayOfWeek.Tuesday)
      {
        day = day.AddDays(1);
      }
      return day.AddHours(hour);
    }

    // The rows of a store table that meet the constraint, read through DataAccess.
    public static DataRow[] Rows(string table, string where)
    {
      var da = new DataAccess();
      return da.RecordSetToDataTable(da.DEPRECATED_FetchGenericRecordset(table, "*", where)).Rows.Cast<DataRow>().ToArray();
    }

    public static AddressEntry Address(string name, string zip, string state = "IL")
    {
      return new AddressEntry { Name = name, Address = "1 Test St", City = "Springfield", State = state, Zip = zip };
    }

    // A new order of the user's customer (null user: PlaceOrderBase signs in itself), ready and due from
    // readyFrom, due by dueTo.
    public static Order NewOrder(UserProfile user, string custId, AddressEntry origin, AddressEntry destination,
      DateTime readyFrom, DateTime dueTo, long orderType, long pieces, long weight, ParcelCollection parcels = null)
    {
      Customer customer = user == null ? null : user.Customers[custId];
      return new Order(customer, user, origin, destination, readyFrom, dueTo, readyFrom, readyFrom, orderType, pieces, weight, parcels);
    }

    // The text of a message shipped with the example (example/NAME), found above the test assembly.
    public static string Example(string name)
    {
      for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
      {
        string path = Path.Combine(dir.FullName, "example", name);
        if (File.Exists(path))
        {
          return File.ReadAllText(path);
        }
      }
      throw new FileNotFoundException("example/" + name);
    }
  }
}
