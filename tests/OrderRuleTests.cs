using System;
using System.Data;
using ADODB;
using Xunit;

namespace com.lordevan.Rows.Tests
{
  // The rules the order jobs rest on: choosing and refusing order types in PlaceOrderBase, surcharges, tax and
  // distance charges in pricing, due times and service days of order types, the barcode. Orders go from 62701
  // to 62704 (3 miles) for customer 1001 of alice.dispatch, ready next Tuesday 09:00, unless said otherwise.
  public class OrderRuleTests
  {
    private readonly DataAccess ds = new DataAccess();

    private static OrderResponseRows Place(out Order order, long requestType, int deadlineHours, long pieces = 1, long weight = 1,
      string userId = TestData.UserId)
    {
      DateTime ready = TestData.NextTuesday(9);
      order = TestData.NewOrder(null, null, TestData.Address("Main Office", "62701"), TestData.Address("Oak Ave Client", "62704"),
        ready, ready.AddHours(deadlineHours), 0, pieces, weight);
      return order.PlaceOrderBase(userId, TestData.Password, false, "1001", requestType, false);
    }

    private static void AssertRefused(Order order, OrderResponseRows result, string message)
    {
      Assert.Null(result.OrderResponse);
      Assert.Equal(message, result.Errors?.Message);
      Assert.Equal(0, order.OrderId);
    }

    // Due after ready: Rush 2 h, Standard 4 h, Economy 8 h. Prices: Rush 49.50 + fuel 4.95 + handling 3.50;
    // Standard 27.50 + 2.75 + 3.50 + IL tax 6.25 % of (27.50 + 3.50); Economy 16.50 + 1.65 + 3.50.
    // Issue 7 slip 4: the returned order names the type it carries.
    [Theory]
    [InlineData(3, 1, "Rush 2 Hour", 57.95)]
    [InlineData(5, 2, "Standard 4 Hour", 35.6875)]
    [InlineData(9, 3, "Economy Same Day", 21.65)]
    public void TypeZeroChoosesTheCheapestTypeThatMeetsTheDeadline(int deadlineHours, long type, string name, double price)
    {
      OrderResponseRows result = Place(out Order order, 0, deadlineHours);

      Assert.True(result.Errors == null, result.Errors?.Message);
      Assert.Equal(type, result.OrderResponse.OrderTypeId);
      Assert.Equal(name, result.OrderResponse.OrderTypeName);
      DataRow stored = OrderTests.StoredOrder(order.OrderId);
      Assert.Equal(type, Convert.ToInt64(stored["OrderType"]));
      Assert.Equal(price, Convert.ToDouble(stored["Price"]), 6);
    }

    [Fact]
    public void TooHeavyForTheRequestedTypeIsRefused()
    {
      OrderResponseRows result = Place(out Order order, 1, 3, weight: 60);
      AssertRefused(order, result, "The weight entered (60) is greater than the maximum quantity allowed for this item (50)");
    }

    [Fact]
    public void TooManyPiecesForEveryTypeIsRefused()
    {
      OrderResponseRows result = Place(out Order order, 0, 9, pieces: 25);
      AssertRefused(order, result, "Unable to find an order type that will deliver with this quantity.");
    }

    [Fact]
    public void TooLateForEveryTypeIsRefusedWithTheAlternatives()
    {
      DateTime ready = TestData.NextTuesday(9);
      OrderResponseRows result = Place(out Order order, 0, 1);
      AssertRefused(order, result, "Unable to find an order type that will deliver this order by " + ready.AddHours(1) + " <br />Alternatives:"
        + "<br /> Rush 2 Hour can deliver this order by: " + ready.AddHours(2)
        + "<br /> Standard 4 Hour can deliver this order by: " + ready.AddHours(4)
        + "<br /> Economy Same Day can deliver this order by: " + ready.AddHours(8));
    }

    [Fact]
    public void TooLateForTheRequestedTypeGivesTheEarliestTime()
    {
      DateTime ready = TestData.NextTuesday(9);
      OrderResponseRows result = Place(out Order order, 1, 1);
      AssertRefused(order, result, "Unable to deliver this order by " + ready.AddHours(1) + "." + Environment.NewLine
        + "The earliest delivery time is " + ready.AddHours(2) + ".");
    }

    [Fact]
    public void TypeNotOnTheCustomersRateChartIsRefused()
    {
      OrderResponseRows result = Place(out Order order, 4, 9);
      AssertRefused(order, result, "Unable to deliver this order using OrderType 4 with custid 1001 by " + TestData.NextTuesday(18));
    }

    [Fact]
    public void UnknownUserIsRefused()
    {
      OrderResponseRows result = Place(out Order order, 1, 3, userId: "nobody.here");
      Assert.Null(result.OrderResponse);
      Assert.StartsWith("Unable to authenticate user: ", result.Errors.Message);
      Assert.Equal(0, order.OrderId);
    }

    private static void SetProfile(string field, object value)
    {
      var ds = new DataAccess();
      Recordset profile = ds.GetProfile();
      profile.Fields[field].Value = value;
      ds.SaveTransaction(profile);
    }

    // Economy (not taxable), 3 miles, 1 lb, 1 piece; items before surcharges: base 16.50. Surcharge chart 9 (added
    // here, used by no customer of the store) repeats item 11 handling at 5.00 after chart 1's 3.50: profile mode
    // 0 keeps the first, 1 the larger, 2 adds them. Fuel 10 % of base: 1.65.
    [Theory]
    [InlineData(0, 16.50 + 1.65 + 3.50)]
    [InlineData(1, 16.50 + 1.65 + 5.00)]
    [InlineData(2, 16.50 + 1.65 + 8.50)]
    public void SurchargeConflictModeMergesARepeatedItem(int mode, double price)
    {
      Recordset surcharges = ds.DEPRECATED_FetchGenericRecordset("tblSurcharges", "*", "PKID=91", LockTypeEnum.adLockOptimistic, 0, null);
      if (surcharges.RecordCount == 0)
      {
        surcharges.AddNew(Type.Missing, Type.Missing);
        object[] values = { "PKID", 91, "ChartID", 9, "OrderTypeID", 0, "ItemID", 11, "Description", "Handling (chart 9)", "Rate", 5.00m,
          "IsPercent", false, "AdvancedRatingEnabled", false, "ZonesReverseLookup", false, "zoneSet", 1,
          "BeginDate", new DateTime(2000, 1, 1), "EndDate", new DateTime(2099, 12, 31) };
        for (int i = 0; i < values.Length; i += 2)
        {
          surcharges.Fields[(string)values[i]].Value = values[i + 1];
        }
        ds.SaveTransaction(surcharges);
      }
      UserProfile user = TestData.SignIn();
      DataRow row = ds.GetCustomers("1001").Rows[0];
      row["SurchargeRateChartList"] = "1,9";
      var customer = new Customer("1001");
      customer.FillCustomerRequiredFields(row);
      DateTime ready = TestData.NextTuesday(9);
      var order = new Order(customer, user, TestData.Address("Main Office", "62701"), TestData.Address("Oak Ave Client", "62704"),
        ready, ready.AddHours(9), ready, ready, 3, 1, 1, null);

      SetProfile("SurchargeConflict", mode);
      try
      {
        Assert.Equal(price, order.GetDeliveryRate(), 6);
      }
      finally
      {
        SetProfile("SurchargeConflict", 1);
      }
    }

    // Customer 1002 (no rate adjustment, surcharge charts 1 and 2), Economy, 1 lb, 1 piece: base 15.00, fuel 1.50,
    // handling 3.50 and chart 2's zone surcharge: the zone rate between the zip codes' rateZone1, looked up the
    // other way round too, else the surcharge's own 2.00. Zones: 62701 A, 62702 A, 62704 B.
    [Theory]
    [InlineData("62701", "62704", 4.00)]
    [InlineData("62704", "62701", 4.00)]
    [InlineData("62701", "62702", 1.00)]
    [InlineData("62704", "62704", 2.00)]
    public void ZoneSurchargeTakesTheRateBetweenTheZones(string originZip, string destZip, double zoneCharge)
    {
      UserProfile user = TestData.SignIn();
      DateTime ready = TestData.NextTuesday(9);
      Order order = TestData.NewOrder(user, "1002", TestData.Address("From", originZip), TestData.Address("To", destZip), ready, ready.AddHours(9), 3, 1, 1);
      Assert.Equal(15.00 + 1.50 + 3.50 + zoneCharge, order.GetDeliveryRate(), 6);
    }

    // Economy to Saint Louis, 86 miles: base (15.00 + 76 x 1.00) + 10 % = 100.10, handling 3.50. The profile's
    // DistanceRateMethod 0 charges (86-5) x 0.50; 1 charges the kilometres, 86 x 1.609344 = 138, (138-5) x 0.50.
    // Fuel is 10 % of base + distance charge.
    [Theory]
    [InlineData(0, 40.50, 14.06)]
    [InlineData(1, 66.50, 16.66)]
    public void DistanceChargeIsInMilesOrKilometresByTheProfile(int method, double distanceCharge, double fuel)
    {
      UserProfile user = TestData.SignIn();
      DateTime ready = TestData.NextTuesday(9);
      Order order = TestData.NewOrder(user, "1001", TestData.Address("Main Office", "62701"), TestData.Address("Riverfront", "63101", "MO"),
        ready, ready.AddHours(9), 3, 1, 1);

      SetProfile("DistanceRateMethod", method);
      try
      {
        Assert.Equal(100.10 + distanceCharge + fuel + 3.50, order.GetDeliveryRate(), 6);
      }
      finally
      {
        SetProfile("DistanceRateMethod", 0);
      }
    }

    // Standard (taxable), 62701 -> 62704: 27.50 + fuel 2.75 + handling 3.50 + IL tax 6.25 % of 31.00; a second IL
    // tax row (added for this test as item 92, 1 %) adds its own 0.31.
    [Fact]
    public void EachTaxRowAddsItsOwnTax()
    {
      Recordset taxes = ds.DEPRECATED_FetchGenericRecordset("tblSalesTaxRates", "*", "PKID=92", LockTypeEnum.adLockOptimistic, 0, null);
      taxes.AddNew(Type.Missing, Type.Missing);
      object[] values = { "PKID", 92, "State", "IL", "ItemID", 92, "TaxRate", 1.00m, "BeginDate", new DateTime(2000, 1, 1), "EndDate", new DateTime(2099, 12, 31) };
      for (int i = 0; i < values.Length; i += 2)
      {
        taxes.Fields[(string)values[i]].Value = values[i + 1];
      }
      ds.SaveTransaction(taxes);
      try
      {
        UserProfile user = TestData.SignIn();
        DateTime ready = TestData.NextTuesday(9);
        Order order = TestData.NewOrder(user, "1001", TestData.Address("Main Office", "62701"), TestData.Address("Oak Ave Client", "62704"),
          ready, ready.AddHours(9), 2, 1, 1);
        Assert.Equal(27.50 + 2.75 + 3.50 + 1.9375 + 0.31, order.GetDeliveryRate(), 6);
      }
      finally
      {
        taxes = ds.DEPRECATED_FetchGenericRecordset("tblSalesTaxRates", "*", "PKID=92", LockTypeEnum.adLockOptimistic, 0, null);
        taxes.Delete(AffectEnum.adAffectCurrent);
        ds.SaveTransaction(taxes);
      }
    }

    // All stored types are OnDemand, DeliverDay 0: due = from + DeliverWithin, within the day's service hours
    // (Standard: Mon-Fri 07-19, none on Sunday).
    [Fact]
    public void OnDemandDueTimeStaysWithinTheServiceDay()
    {
      DateTime tuesday = TestData.NextTuesday(0);
      Assert.Equal(tuesday.AddHours(11), new OrderType(1).GetDueTimeTo(tuesday.AddHours(9), 3));
      Assert.Equal(tuesday.AddHours(13), new OrderType(2).GetDueTimeTo(tuesday.AddHours(9), 3));
      Assert.Throws<OrderTypeException>(() => new OrderType(2).GetDueTimeTo(tuesday.AddHours(16), 3));
      Assert.Throws<OrderTypeException>(() => new OrderType(2).GetDueTimeTo(tuesday.AddDays(-2).AddHours(9), 3));
    }

    // OnDemand types added here (on no rate chart): service 08-18 on the given days (1 Sunday .. 7 Saturday), due
    // 4 h after the start and an hour more per mile. A week with no holiday: Tuesday 2027-03-09.
    private OrderType OnDemandType(long id, int deliverDay, string days)
    {
      Recordset types = ds.DEPRECATED_FetchGenericRecordset("tblOrderTypes", "*", "OrderTypeID=" + id, LockTypeEnum.adLockOptimistic, 0, null);
      if (types.RecordCount == 0)
      {
        types.AddNew(Type.Missing, Type.Missing);
        object[] values = { "OrderTypeID", id, "Description", "On demand " + deliverDay, "BusinessLineID", (int)Methods.OnDemand,
          "AddDeliveryTime", 3600, "AddDeliveryPer", 1, "AddDeliveryMiles", 0, "DeliverWithin", new DateTime(1900, 1, 1, 4, 0, 0),
          "PickupWithin", new DateTime(1900, 1, 1, 10, 0, 0), "DeliverDay", deliverDay, "FleetID", 2, "ServiceTypeFilter", "2",
          "WebServiceIgnoreTimeWindows", false, "MaxPieces", 20, "MaxWeight", 500, "DistanceLimit", 0, "Taxable", false,
          "InetServiceHolidays", false };
        for (int i = 0; i < values.Length; i += 2)
        {
          types.Fields[(string)values[i]].Value = values[i + 1];
        }
        for (int day = 1; day <= 7; day++)
        {
          types.Fields["InetServiceDay" + day].Value = days.Contains(day.ToString());
          types.Fields["InetFrom" + day].Value = new DateTime(1900, 1, 1, 8, 0, 0);
          types.Fields["InetTo" + day].Value = new DateTime(1900, 1, 1, 18, 0, 0);
        }
        ds.SaveTransaction(types);
      }
      return new OrderType(id);
    }

    // 93 next day, 94 weekdays (none on Tuesday), 95 next weekday (rolls over to at most the second weekday).
    [Theory]
    [InlineData(93, 2, "23456", 3, 9, 6, 13)]
    [InlineData(94, 3, "2456", 1, 14, 2, 12)]
    [InlineData(94, 3, "2456", -1, 14, 1, 12)]
    [InlineData(95, 4, "23456", 2, 16, 6, 10)]
    [InlineData(95, 4, "23456", 3, 9, 6, 13)]
    public void OnDemandDueTimeSkipsDaysWithoutService(long id, int deliverDay, string days, int fromDay, int fromHour, int dueDay, int dueHour)
    {
      DateTime tuesday = new DateTime(2027, 3, 9);
      Assert.Equal(tuesday.AddDays(dueDay).AddHours(dueHour), OnDemandType(id, deliverDay, days).GetDueTimeTo(tuesday.AddDays(fromDay).AddHours(fromHour), 0));
    }

    // 92 today and tomorrow: 30 miles add 30 h, more than the next day can take.
    [Fact]
    public void OnDemandOrderLongerThanItsDaysIsRefused()
    {
      DateTime tuesday = new DateTime(2027, 3, 9);
      OrderTypeException e = Assert.Throws<OrderTypeException>(() => OnDemandType(92, 1, "23456").GetDueTimeTo(tuesday.AddHours(9), 30));
      Assert.Contains("Selected order type does not support orders that span more than 0 day(s)", e.Message);
    }

    // A Distribution type (added here as type 91, on no rate chart): ordered by the 10:00 cut-off it is due at
    // 17:00 the same day, later it is due at 17:00 on the next service day (Mon-Fri): days after next Tuesday.
    [Theory]
    [InlineData(0, 9, 0)]
    [InlineData(0, 11, 1)]
    [InlineData(3, 11, 6)]
    [InlineData(4, 9, 6)]
    public void DistributionDueTimeIsTheNextServiceDayAfterTheCutOff(int fromDay, int fromHour, int dueDay)
    {
      Recordset types = ds.DEPRECATED_FetchGenericRecordset("tblOrderTypes", "*", "OrderTypeID=91", LockTypeEnum.adLockOptimistic, 0, null);
      if (types.RecordCount == 0)
      {
        types.AddNew(Type.Missing, Type.Missing);
        object[] values = { "OrderTypeID", 91, "Description", "Distribution next day", "BusinessLineID", (int)Methods.Distribution,
          "AddDeliveryTime", 0, "AddDeliveryPer", 0, "AddDeliveryMiles", 0, "DeliverWithin", new DateTime(1900, 1, 1, 17, 0, 0),
          "PickupWithin", new DateTime(1900, 1, 1, 10, 0, 0), "DeliverDay", 0, "FleetID", 2, "ServiceTypeFilter", "2",
          "WebServiceIgnoreTimeWindows", false, "MaxPieces", 20, "MaxWeight", 500, "DistanceLimit", 0, "Taxable", false,
          "InetServiceHolidays", false };
        for (int i = 0; i < values.Length; i += 2)
        {
          types.Fields[(string)values[i]].Value = values[i + 1];
        }
        for (int day = 1; day <= 7; day++)
        {
          types.Fields["InetServiceDay" + day].Value = day >= 2 && day <= 6;
          types.Fields["InetFrom" + day].Value = new DateTime(1900, 1, 1, 8, 0, 0);
          types.Fields["InetTo" + day].Value = new DateTime(1900, 1, 1, 18, 0, 0);
        }
        ds.SaveTransaction(types);
      }
      DateTime tuesday = TestData.NextTuesday(0);
      Assert.Equal(tuesday.AddDays(dueDay).AddHours(17), new OrderType(91).GetDueTimeTo(tuesday.AddDays(fromDay).AddHours(fromHour), 0));
    }

    // Holidays of the store: 2026-12-25 closed (NeverOpen); 2026-11-27 FollowOrderType: Rush serves holidays,
    // Standard does not. Standard has no Sunday service.
    [Theory]
    [InlineData(1, "2026-12-25", false)]
    [InlineData(1, "2026-11-27", true)]
    [InlineData(2, "2026-11-27", false)]
    [InlineData(2, "2026-12-20", false)]
    [InlineData(2, "2026-12-22", true)]
    public void ServiceableDayFollowsServiceDaysAndHolidays(long type, string day, bool serviceable)
    {
      Assert.Equal(serviceable, new OrderType(type).IsServiceableDay(DateTime.Parse(day)));
    }

    // A holiday row that cannot be read (no OpenForBusiness) fails the check rather than passing Christmas as open.
    [Fact]
    public void UnreadableHolidayRowFailsTheServiceableDayCheck()
    {
      Recordset holiday = ds.DEPRECATED_FetchGenericRecordset("tblHolidays", "*", "HolidayDate='2025-01-01'", LockTypeEnum.adLockOptimistic, 0, null);
      holiday.Fields["OpenForBusiness"].Value = DBNull.Value;
      ds.SaveTransaction(holiday);
      try
      {
        Assert.Throws<FormatException>(() => new OrderType(2).IsServiceableDay(DateTime.Parse("2026-12-25")));
      }
      finally
      {
        holiday = ds.DEPRECATED_FetchGenericRecordset("tblHolidays", "*", "HolidayDate='2025-01-01'", LockTypeEnum.adLockOptimistic, 0, null);
        holiday.Fields["OpenForBusiness"].Value = 0;
        ds.SaveTransaction(holiday);
      }
    }

    // "X-", the profile's CxtId (1) as four digits, "-D", the order id; empty before the order has an id.
    [Fact]
    public void BarcodeCarriesTheCxtIdAndTheOrderId()
    {
      Assert.Equal("X-0001-D5000123", new Order { OrderId = 5000123 }.Barcode);
      Assert.Equal("", new Order().Barcode);
    }
  }
}
