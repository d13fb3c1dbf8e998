using System;

namespace com.lordevan.Rows
{
  /// <summary>
  /// A holiday from the profile and whether the business is open on it.
  /// </summary>
  public class Holiday
  {
    public DateTime Date { get; set; }

    public OpenForBusiness Open { get; set; }
  }

  /// <summary>
  /// A day of the week an order type serves, with its service hours.
  /// </summary>
  public class ServiceDay
  {
    public DayOfWeek Day { get; set; }

    public DateTime TimeStart { get; set; }

    public DateTime TimeEnd { get; set; }
  }
}
