using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace com.lordevan.Rows.Tests
{
  // Jobs 5-10 and 15: placing, pricing, timing, loading, updating an order and its status. Customer 1001
  // (rate adjustment 10 %, item chart 1, surcharge chart 1) of alice.dispatch; prices from the rows of
  // stubs/cxtbll/cxtbll.xml: base rate chart 1, item rates 2/3/4, fuel 10 % of items 1+4, handling 3.50,
  // IL tax 6.25 % of items 1 and 11 on the taxable type 2.
  public class OrderTests
  {
    private readonly DataAccess ds = new DataAccess();

    // Places a Rush 2 Hour order (type 1) from 62701 to 62704 (3 miles) for customer 1001, ready next Tuesday 09:00.
    internal static Order PlaceRush(string destComments, params Parcel[] parcels)
    {
      DateTime ready = TestData.NextTuesday(9);
      var list = new ParcelCollection();
      list.Add(parcels);
      AddressEntry destination = TestData.Address("Oak Ave Client", "62704");
      destination.DestinationComments = destComments;
      Order order = TestData.NewOrder(null, null, TestData.Address("Main Office", "62701"), destination, ready, ready.AddHours(3), 0, 2, 12, list);
      OrderResponseRows result = order.PlaceOrderBase(TestData.UserId, TestData.Password, false, "1001", 1, false);
      Assert.True(result.Errors == null, result.Errors?.Message);
      Assert.Same(order, result.OrderResponse);
      return order;
    }

    internal static DataRow StoredOrder(double orderId)
    {
      DataAccess ds = new DataAccess();
      return ds.RecordSetToDataTable(ds.GetOrder(orderId.ToString())).Rows.Cast<DataRow>().Single();
    }

    internal static Dictionary<string, decimal> StoredItems(double orderId)
    {
      return new DataAccess().FetchGenericDataTableSP("spGetOrderItems", "@OrderID=" + orderId).Rows.Cast<DataRow>()
        .ToDictionary(r => r["ItemID"].ToString(), r => Convert.ToDecimal(r["Price"]));
    }

    internal static Dictionary<string, DataRow> StoredParcels(double orderId)
    {
      return new DataAccess().GetOrderParcels(orderId.ToString()).Rows.Cast<DataRow>().ToDictionary(r => r["Reference"].ToString());
    }

    // Job 5. Base 45.00 + 10 % = 49.50, weight (12-10) x 0.25 = 0.50, pieces (2-1) x 1.00, distance 3 <= 5 free,
    // fuel 10 % of 49.50 = 4.95, handling 3.50; type 1 is not taxable. Due 2 h after ready, ready-to 30 min.
    [Fact]
    public void PlaceOrderStoresItemsParcelsPriceAndTimeWindow()
    {
      Order order = PlaceRush("Ring twice", new Parcel("PA-1", 16, 10, 12, "Toner", 8), new Parcel("PA-2", 12, 6, 9, "Paper", 4));

      DataRow stored = StoredOrder(order.OrderId);
      DateTime ready = TestData.NextTuesday(9);
      Assert.Equal("1001", stored["CustID"].ToString());
      Assert.Equal(1, Convert.ToInt32(stored["OrderType"]));
      Assert.Equal(ready.AddMinutes(30), Convert.ToDateTime(stored["ReadyTimeTo"]));
      Assert.Equal(ready.AddHours(2), Convert.ToDateTime(stored["DueTimeTo"]));
      Assert.Equal(59.45m, Convert.ToDecimal(stored["Price"]));
      Assert.Equal(new Dictionary<string, decimal> { { "1", 49.50m }, { "2", 0.50m }, { "3", 1.00m }, { "4", 0m }, { "10", 4.95m }, { "11", 3.50m } },
        StoredItems(order.OrderId));
      Dictionary<string, DataRow> parcels = StoredParcels(order.OrderId);
      Assert.Equal(new[] { "PA-1", "PA-2" }, parcels.Keys.OrderBy(k => k));
      Assert.Equal(8, Convert.ToInt32(parcels["PA-1"]["Weight"]));
      Assert.Equal(order.Parcels.Cast<Parcel>().Select(p => p.ParcelId), parcels.Values.Select(p => Convert.ToInt64(p["PKID"])));
    }

    // A remote order whose link to the remote id cannot be stored (here its service address is longer than the
    // 200 characters the link keeps) is not saved, and the caller is told so.
    [Fact]
    public void RemoteOrderWhoseLinkIsNotStoredIsNotPlaced()
    {
      DateTime ready = TestData.NextTuesday(9);
      Order order = TestData.NewOrder(null, null, TestData.Address("Main Office", "62701"), TestData.Address("Oak Ave Client", "62704"),
        ready, ready.AddHours(3), 0, 1, 1);
      order.RemoteOrderId = 88002;
      order.RemoteWebServiceUri = "http://partner.example/rows.asmx?ref=" + new string('x', 200);
      OrderResponseRows result = order.PlaceOrderBase(TestData.UserId, TestData.Password, false, "1001", 1, false);

      Assert.Null(result.OrderResponse);
      Assert.Equal("Unable to insert remote order.", result.Errors?.Message);
      Assert.Empty(TestData.Rows("tblOrders", "OrderID=" + order.OrderId));
    }

    private static void RenameKey(string from, string to)
    {
      var ds = new DataAccess();
      ADODB.Recordset key = ds.DEPRECATED_FetchGenericRecordset("tblKeys", "*", "KeyName='" + from + "'", ADODB.LockTypeEnum.adLockOptimistic, 0, null);
      key.Fields["KeyName"].Value = to;
      ds.SaveTransaction(key);
    }

    // A parcel whose id cannot be generated (the store's ParcelID generator is renamed for the test) stops the
    // order instead of saving it without the parcel.
    [Fact]
    public void OrderWhoseParcelIdCannotBeGeneratedIsNotPlaced()
    {
      DateTime ready = TestData.NextTuesday(9);
      var parcels = new ParcelCollection();
      parcels.Add(new Parcel("NP-1", 16, 10, 12, "Toner", 8));
      Order order = TestData.NewOrder(null, null, TestData.Address("Main Office", "62701"), TestData.Address("Oak Ave Client", "62704"),
        ready, ready.AddHours(3), 0, 1, 8, parcels);
      RenameKey("ParcelID", "ParcelID-off");
      OrderResponseRows result;
      try
      {
        result = order.PlaceOrderBase(TestData.UserId, TestData.Password, false, "1001", 1, false);
      }
      finally
      {
        RenameKey("ParcelID-off", "ParcelID");
      }

      Assert.Null(result.OrderResponse);
      Assert.NotNull(result.Errors);
      Assert.Empty(TestData.Rows("tblOrders", "OrderID=" + order.OrderId));
    }

    // Job 6. Type 2, 62701 -> 63101 Saint Louis MO: 86 miles, 22 lb, 3 pieces.
    [Fact]
    public void PriceAddsBaseWeightPieceDistanceSurchargesAndTax()
    {
      UserProfile user = TestData.SignIn();
      DateTime ready = TestData.NextTuesday(9);
      Order order = TestData.NewOrder(user, "1001", TestData.Address("Main Office", "62701"), TestData.Address("Riverfront", "63101", "MO"),
        ready, ready.AddHours(8), 2, 3, 22);

      Assert.Equal(86, order.Distance);
      // (25.00 + (86-10) x 1.50) + 10 %
      Assert.Equal(152.90, order.BaseRate, 6);
      // + weight (22-10) x 0.25 + pieces (3-1) x 1.00 + distance (86-5) x 0.50 + fuel 10 % of (152.90 + 40.50)
      // + handling 3.50 + IL tax 6.25 % of (152.90 + 3.50)
      Assert.Equal(152.90 + 3.00 + 2.00 + 40.50 + 19.34 + 3.50 + 9.775, order.Price, 6);
    }

    // Job 7. Destination zip in Indianapolis (GMT-5; the server is GMT-6) at Springfield coordinates, 3 miles:
    // due = ready + DeliverWithin, one hour later in local time; type 4 is not on the customer's chart.
    [Fact]
    public void DeliveryTimeOfAnAllowedTypeIsLocalizedToTheDestination()
    {
      UserProfile user = TestData.SignIn();
      DateTime ready = TestData.NextTuesday(9);
      AddressEntry destination = TestData.Address("Branch", "46204", "IN");
      destination.Latitude = 39.772;
      destination.Longitude = -89.686;
      Order order = TestData.NewOrder(user, "1001", TestData.Address("Main Office", "62701"), destination, ready, ready.AddHours(8), 2, 1, 1);

      Assert.Equal(ready.AddHours(2 + 1), order.GetDeliveryTime(1));
      Assert.Equal(ready.AddHours(4 + 1), order.GetDeliveryTime(2));
      Assert.Throws<CxtException>(() => order.GetDeliveryTime(4));
    }

    // Job 8. 178.73 miles to Chicago: tenths 7, at or above the profile's break 5, round up; 1.49 miles to 62702:
    // tenths 4 round down; an unknown zip gives "0".
    [Fact]
    public void DistanceBetweenTwoAddressesIsRoundedAtTheProfilesBreak()
    {
      UserProfile user = TestData.SignIn();
      DateTime ready = TestData.NextTuesday(9);
      Order order = TestData.NewOrder(user, "1001", TestData.Address("Main Office", "62701"), TestData.Address("Loop", "60601"), ready, ready.AddHours(8), 2, 1, 1);

      Assert.Equal(179, order.Distance);
      Assert.Equal("1", order.GetDistance(TestData.Address("A", "62701"), TestData.Address("B", "62702")));
      Assert.Equal("0", order.GetDistance(TestData.Address("A", "62701"), TestData.Address("B", "99999")));
    }

    // Job 9. Type 4 (Freight) is not on rate chart 1, so service type 3 has no order type.
    [Fact]
    public void ServiceTypesAndAllowedOrderTypesOfTheCustomer()
    {
      UserProfile user = TestData.SignIn();
      Func<long, string[]> allowed = serviceType => new Order(user.Customers["1001"], user).GetAllAllowedOrderTypes(serviceType)
        .Cast<OrderType>().Select(t => t.Id + " " + t.Description + " " + t.MaxPieces + "/" + t.MaxWeight).ToArray();

      Assert.Equal(new[] { "1 Documents", "2 Parcels", "3 Freight" },
        new Order(user.Customers["1001"], user).GetAllServiceTypes().Cast<ServiceType2>().Select(s => s.Id + " " + s.Description));
      Assert.Equal(new[] { "1 Rush 2 Hour 5/50", "2 Standard 4 Hour 10/100", "3 Economy Same Day 20/500" }, allowed(-1));
      Assert.Equal(new[] { "1 Rush 2 Hour 5/50", "2 Standard 4 Hour 10/100" }, allowed(1));
      Assert.Empty(allowed(3));
    }

    // Job 10 and issue 7 slip 2: the loaded order keeps its destination comment, and the update keeps it stored
    // while a parcel is changed, one removed and one added.
    [Fact]
    public void LoadAndUpdateAnOrderChangesItsParcelsAndKeepsTheDestComment()
    {
      Order placed = PlaceRush("Leave at back door", new Parcel("UP-1", 16, 10, 12, "Toner", 8), new Parcel("UP-2", 12, 6, 9, "Paper", 4));

      Order loaded = ds.GetOrderByOrderId(placed.OrderId.ToString());
      Assert.Equal(placed.OrderId, loaded.OrderId);
      Assert.Equal(1, loaded.OrderTypeId);
      Assert.Equal(12, loaded.Weight);
      Assert.Equal("Leave at back door", loaded.DestinationAddress.DestinationComments);

      loaded.Parcels = new ParcelCollection();
      loaded.Parcels.Add(new Parcel("UP-1", 16, 10, 12, "Toner, two boxes", 9));
      loaded.Parcels.Add(new Parcel("UP-3", 10, 10, 10, "Labels", 2));
      loaded.Weight = 11;
      loaded.UpdateOrder();

      DataRow stored = StoredOrder(placed.OrderId);
      Assert.Equal("Leave at back door", stored["DestComments"].ToString());
      Assert.Equal(11, Convert.ToInt32(stored["Weight"]));
      Dictionary<string, DataRow> parcels = StoredParcels(placed.OrderId);
      Assert.Equal(new[] { "UP-1", "UP-3" }, parcels.Keys.OrderBy(k => k));
      Assert.Equal("Toner, two boxes", parcels["UP-1"]["Comment"].ToString());
      Assert.Equal(9, Convert.ToInt32(parcels["UP-1"]["Weight"]));
      Assert.Equal(2, Convert.ToInt32(parcels["UP-3"]["Weight"]));
    }

    // Job 15. A new order's status row: fleet of its order type, barcode = order id; a commit stores the changes,
    // and a status read and committed again keeps them.
    [Fact]
    public void OrderStatusIsReadAndCommitted()
    {
      Order order = PlaceRush("");
      var status = new OrderStatus(order.OrderId);
      Assert.Equal(1, status.AssignedFleet);
      Assert.Equal(order.OrderId.ToString(), status.Barcode);

      DateTime pickedUp = TestData.NextTuesday(9).AddMinutes(20);
      status.PickedUp = pickedUp;
      status.VerifiedForBilling = pickedUp.AddHours(2);
      status.ProofOfDeliveryName = "J. O'Neil";
      Assert.True(status.Commit());

      var reread = new OrderStatus(order.OrderId);
      Assert.Equal(pickedUp, reread.PickedUp);
      Assert.Equal("J. O'Neil", reread.ProofOfDeliveryName);
      Assert.Equal(1, reread.AssignedFleet);

      reread.Delivered = pickedUp.AddHours(1);
      Assert.True(reread.Commit());
      Assert.Equal(pickedUp.AddHours(2), new OrderStatus(order.OrderId).VerifiedForBilling);
    }
  }
}
