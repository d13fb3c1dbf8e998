/*
 * Runs the example SHIP and TELL messages end to end: each is deserialized, handed to
 * CaltevexUtilities.ProcessCaltevexTransactions, and then the returned result text and the rows in
 * tblOrders and tblCaltevexReplyQueue are checked. Each test first takes a new tracking number
 * from NewTracking, and Unique rewrites the example around it. Orders are then found by Reference1
 * and replies by TrackingNumber. A test that sends a second message reuses the same number, so
 * that message reaches the leg the first one created.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace com.lordevan.Rows.Tests
{
  // Jobs 2-4: processing Caltevex SHIP/CREATE, UPDATE and TELL messages (example/ship.xml, example/tell.xml),
  // each message made unique so that it does not meet a leg another test created.
  public class CaltevexJobsTests
  {
    // The example message with fresh leg tracking number, leg and delivery identifiers.
    private static string Unique(string name, string tracking)
    {
      // The leg and delivery identifiers are built from the tracking number, so a tracking number
      // of CTX-ab12 gives leg LEG-CTX-ab12 and delivery DLV-CTX-ab12. Replace does nothing when
      // the text is absent, so a message without one of these placeholders keeps its example
      // value.
      return TestData.Example(name).Replace("CTX-1001-1", tracking).Replace("LEG-1001-1", "LEG-" + tracking).Replace("DLV-1001", "DLV-" + tracking);
    }

    private static string NewTracking()
    {
      // The "N" format gives 32 hex digits with no hyphens. The first 16 are kept, so each number
      // is "CTX-" plus 16 hex characters.
      return "CTX-" + Guid.NewGuid().ToString("N").Substring(0, 16);
    }

    private static string Process(string xml)
    {
      // Deserialize throws on a malformed message. For a message that reads, the returned string
      // holds the "Transaction Successful" or "Transaction Failed" text that the tests search.
      return new CaltevexUtilities().ProcessCaltevexTransactions(new CaltevexTransaction().Deserialize(xml));
    }

    private static DataRow[] Replies(string tracking)
    {
      // The tracking number is placed inside quotes in the filter expression. NewTracking's values
      // hold only letters, digits and hyphens, so no quoting is needed.
      return TestData.Rows("tblCaltevexReplyQueue", "TrackingNumber='" + tracking + "'");
    }

    private static DataRow StoredOrder(string tracking)
    {
      // Assert.Single makes every lookup also check that exactly one order carries the tracking
      // number in Reference1.
      return Assert.Single(TestData.Rows("tblOrders", "Reference1='" + tracking + "'"));
    }

    [Fact]
    public void ShipCreatesAnOrderForTheLegAndQueuesAnAcceptedReply()
    {
      string tracking = NewTracking();

      string result = Process(Unique("ship.xml", tracking));

      DataRow row = StoredOrder(tracking);
      string orderId = row["OrderID"].ToString();
      Assert.Contains("Transaction Successful: CaltevexTrackingNumber=" + tracking + ", SYRADEX OrderID=" + orderId, result);
      Assert.Equal(1002, Convert.ToInt32(row["CustID"]));
      Assert.Equal(2, Convert.ToInt32(row["OrderType"]));
      Assert.Equal("LEG-" + tracking, row["CaltevexDeliveryLegIdentifier"]);
      Order order = new DataAccess().GetOrderByOrderId(orderId);
      Assert.Equal("ACME-ORD-77", order.Reference2);
      Assert.Equal("Acme Books Warehouse", order.OriginAddress.Name);
      Assert.Equal("Dock door 3", order.OriginAddress.OriginComments);
      Assert.Equal("Jane Doe", order.DestinationAddress.Name);
      Assert.Equal("Call on arrival", order.SpecialInstructions);
      Assert.Equal(1, order.Pieces);
      // The order weight and the parcel weight are both 11. The update test changes the example's
      // pound-valued <Value> element to 42 and expects the order weight to follow.
      Assert.Equal(11, order.Weight);
      // The package: 5 kg -> 11 lb, 25.4 x 30.48 x 45.72 cm -> 10 x 12 x 18 in, "Box" -> parcel type 2.
      DataRow parcel = Assert.Single(new DataAccess().GetOrderParcels(orderId).Rows.Cast<DataRow>());
      Assert.Equal("0123456789012", parcel["Reference"]);
      Assert.Equal("Books", parcel["Comment"]);
      Assert.Equal(11, Convert.ToInt32(parcel["Weight"]));
      // The comparison is positional, so the expected values line up with height, width and length
      // in that order.
      Assert.Equal(new[] { 10, 12, 18 }, new[] { "ParcelHeight", "ParcelWidth", "ParcelLength" }.Select(c => Convert.ToInt32(parcel[c])));
      Assert.Equal(2, Convert.ToInt32(parcel["ParcelType"]));
      // There is exactly one reply, so processing one message queues one reply.
      DataRow reply = Assert.Single(Replies(tracking));
      Assert.Equal("ACCEPTED", reply["Code"]);
      Assert.Equal(orderId, reply["orderId"].ToString());
      Assert.Equal("REQ-0001", reply["RequestNumber"]);
    }

    [Fact]
    public void UpdateOfAKnownLegChangesTheStoredOrder()
    {
      string tracking = NewTracking();
      Process(Unique("ship.xml", tracking));
      string orderId = StoredOrder(tracking)["OrderID"].ToString();
      // The same tracking number is used, so the UPDATE names the leg the SHIP created. Each
      // Replace alters one field that is checked below.
      string update = Unique("ship.xml", tracking)
        .Replace("<Operation>SHIP</Operation>", "<Operation>UPDATE</Operation>")
        .Replace("<PackageCount>1</PackageCount>", "<PackageCount>3</PackageCount>")
        .Replace("<Value UOM=\"Pound\">11</Value>", "<Value UOM=\"Pound\">42</Value>")
        .Replace("Call on arrival", "Ring the bell twice")
        .Replace("<PostalCode>62704</PostalCode>", "<PostalCode>62702</PostalCode>")
        .Replace("217-555-0199", "217-555-0142");

      string result = Process(update);

      Assert.Contains("Transaction Successful: CaltevexTrackingNumber=" + tracking + ", SYRADEX OrderID=" + orderId, result);
      // StoredOrder asserts a single row again, and the order ID must not change. Together these
      // show that UPDATE changed the existing order rather than adding one.
      Order order = new DataAccess().GetOrderByOrderId(StoredOrder(tracking)["OrderID"].ToString());
      Assert.Equal(orderId, order.OrderId.ToString());
      Assert.Equal(3, order.Pieces);
      Assert.Equal(42, order.Weight);
      Assert.Equal("Ring the bell twice", order.SpecialInstructions);
      Assert.Equal("62702", order.DestinationAddress.Zip);
      Assert.Equal("217-555-0142", order.DestinationAddress.PhoneNumber);
      // There is one reply per processed message, and both are expected in the order the messages
      // were sent.
      Assert.Equal(new[] { "ACCEPTED", "ACCEPTED" }, Replies(tracking).Select(r => (string)r["Code"]));
      Assert.All(Replies(tracking), r => Assert.Equal(orderId, r["orderId"].ToString()));
    }

    [Fact]
    public void TellCancelledSetsTheOrderStatusTo4AndQueuesAnAcceptedReply()
    {
      string tracking = NewTracking();
      Process(Unique("ship.xml", tracking));
      string orderId = StoredOrder(tracking)["OrderID"].ToString();

      // Unique swaps the tell example's tracking number, CTX-1001-1, for the new one, so the
      // cancellation names the order just shipped.
      string result = Process(Unique("tell.xml", tracking));

      Assert.Contains("Transaction Successful: CaltevexTrackingNumber=" + tracking + ", SYRADEX OrderID=" + orderId, result);
      Assert.Equal(4, Convert.ToInt32(StoredOrder(tracking)["Status"]));
      // The SHIP reply is also queued under this tracking number, so the TELL's reply is picked
      // out by its request number.
      DataRow reply = Assert.Single(Replies(tracking), r => (string)r["RequestNumber"] == "REQ-0002");
      Assert.Equal("ACCEPTED", reply["Code"]);
      Assert.Equal(orderId, reply["orderId"].ToString());
    }

    // A leg whose carrier account is missing, or names no customer, is rejected and creates no order.
    [Theory]
    [InlineData("<Type>CarrierAccountNumber</Type>", "<Type>MerchantSiteAccountNumber</Type>", "Unable to find CarrierAccountNumber.")]
    [InlineData("<Identifier>C-9001</Identifier>", "<Identifier>C-0000</Identifier>", "Unable to find customer")]
    public void ShipWithoutAKnownCarrierAccountIsRejected(string element, string replacement, string error)
    {
      // In the first case the carrier's identifier type is changed, so the leg has no
      // CarrierAccountNumber identifier at all. In the second case the type stays and only the
      // identifier changes.
      string tracking = NewTracking();

      string result = Process(Unique("ship.xml", tracking).Replace(element, replacement));

      Assert.Contains("Transaction Failed: CaltevexTrackingNumber=" + tracking, result);
      Assert.Contains("Error=" + error, result);
      Assert.Empty(TestData.Rows("tblOrders", "Reference1='" + tracking + "'"));
      DataRow reply = Assert.Single(Replies(tracking));
      Assert.Equal("REJECTED", reply["Code"]);
      // A rejected reply carries an order ID of zero, because no order was created.
      Assert.Equal(0m, Convert.ToDecimal(reply["orderId"]));
    }

    // An UPDATE or a cancelling TELL for a tracking number no order carries is rejected.
    [Theory]
    [InlineData("ship.xml", "REQ-0001")]
    [InlineData("tell.xml", "REQ-0002")]
    public void MessageForAnUnknownTrackingNumberIsRejected(string message, string requestNumber)
    {
      string tracking = NewTracking();

      string result = Process(Unique(message, tracking).Replace("<Operation>SHIP</Operation>", "<Operation>UPDATE</Operation>"));

      Assert.Contains("Transaction Failed: CaltevexTrackingNumber=" + tracking, result);
      Assert.Contains("CaltevexTrackingNumber " + tracking + " does not exist.", result);
      Assert.Empty(TestData.Rows("tblOrders", "Reference1='" + tracking + "'"));
      DataRow reply = Assert.Single(Replies(tracking));
      Assert.Equal("REJECTED", reply["Code"]);
      // The request number shows which example message the rejection answers.
      Assert.Equal(requestNumber, reply["RequestNumber"]);
    }
  }
}
