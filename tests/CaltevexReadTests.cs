/*
 * Checks that CaltevexTransaction.Deserialize turns the example messages, and copies edited by
 * string replacement or by Edit, into the expected Delivery and Activity objects. Bad input must
 * surface as an ArgumentException that names the fault. The file also checks the weight and length
 * conversions and ParseYesNoAsBool on CaltevexUtilities, and an XmlSerializer round trip of a
 * measurement. These checks need no database. Only ReadsDottedNumbersUnderAnyCulture changes
 * shared state, and it puts the thread culture back when it finishes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace com.lordevan.Rows.Tests
{
  // Job 1: reading a Caltevex message, on the shipped example messages (example/ship.xml, example/tell.xml).
  public class CaltevexReadTests
  {
    /// <summary>
    /// Works on the first element anywhere in the document with that tag name. A null text removes
    /// the element; any other text replaces its content. InnerXml parses that text as markup. The
    /// result is re-serialized from the DOM, so its layout can differ from the input.
    /// </summary>
    private static string Edit(string xml, string element, string text)
    {
      var doc = new XmlDocument();
      doc.LoadXml(xml);
      XmlNode node = doc.GetElementsByTagName(element)[0];
      if (text == null)
      {
        node.ParentNode.RemoveChild(node);
      }
      else
      {
        node.InnerXml = text;
      }
      return doc.OuterXml;
    }

    /// <summary>
    /// Reads the raw DateTimeFrom and DateTimeTo of the first matching Window and returns their
    /// difference. The tests compare this with the deserialized window's length, so the check does
    /// not hang on how either side treats time zones.
    /// </summary>
    private static TimeSpan TextSpan(string xml, string window)
    {
      var doc = new XmlDocument();
      doc.LoadXml(xml);
      XmlNode node = doc.SelectSingleNode("//" + window + "/Window");
      return DateTime.Parse(node["DateTimeTo"].InnerText) - DateTime.Parse(node["DateTimeFrom"].InnerText);
    }

    [Fact]
    public void ReadsTheShipMessage()
    {
      string xml = TestData.Example("ship.xml");
      CaltevexTransaction message = new CaltevexTransaction().Deserialize(xml);

      Assert.Equal("REQ-0001", message.MessageHeader.RequestNumber);
      Assert.Equal("caltevex_user", message.MessageHeader.LoginName);
      CaltevexTransactionTransaction transaction = Assert.Single(message.Transaction);
      Assert.Equal(operationType.SHIP, transaction.Operation);
      // IsType checks for exactly Delivery, because Items can hold other object kinds.
      // ReadsTheTellMessage finds an Activity there instead.
      Delivery delivery = Assert.IsType<Delivery>(Assert.Single(transaction.EnsObjects.Items));
      Assert.Equal("STANDARD", delivery.DeliveryType);
      // The sender is identified by a merchant account, while the leg carrier below uses a carrier
      // account. The Jobs tests rely on that carrier identifier to find the customer.
      Assert.Equal(partyIdentifierType.MerchantSiteAccountNumber, delivery.SenderParty[0].PartyIdentifier[0].Type);
      Assert.Equal("M-5501", delivery.SenderParty[0].PartyIdentifier[0].Identifier);

      DeliveryLeg leg = Assert.Single(delivery.DeliveryLeg);
      Assert.Equal("CTX-1001-1", leg.CaltevexTrackingNumber);
      Assert.Equal(partyIdentifierType.CarrierAccountNumber, leg.LegCarrier.PartyIdentifier[0].Type);
      Assert.Equal("C-9001", leg.LegCarrier.PartyIdentifier[0].Identifier);
      Assert.Equal("Acme Books Warehouse", leg.LegOrigin.Party.NameAddress.Organization);
      Assert.Equal("Dock door 3", leg.LegOrigin.Remarks);
      Assert.Equal("62704", leg.LegDestination.Party.NameAddress.PostalCode);
      Assert.Equal(countryCode.US, leg.LegDestination.Party.NameAddress.Country.ISOCountryCode);
      Assert.Equal("217-555-0199", leg.LegDestination.Party.CommonContact[0].Telephone);
      // Compares durations, not instants.
      Assert.Equal(TextSpan(xml, "PickUpTime"), leg.PickUpTime.Window.DateTimeTo - leg.PickUpTime.Window.DateTimeFrom);
      Assert.Equal(TextSpan(xml, "DeliveryTime"), leg.DeliveryTime.Window.DateTimeTo - leg.DeliveryTime.Window.DateTimeFrom);

      // The package as processing sizes it: centimetres to inches, kilograms to pounds.
      Package package = Assert.Single(leg.Package);
      Assert.Equal(packageIdType.Barcode, package.PackageIdentifier[0].Type);
      var util = new CaltevexUtilities();
      // The example height of 25.4 cm gives 10 in.
      Assert.Equal(10m, util.ConvertMeasurementToInches(package.PackageCharacteristics.height.Value));
      // The example weight of 5 kg gives 5 × 2.20462262 = 11.0231131 lb. The factor matches the
      // MetricTon case below, where 1 t gives 2204.62262 lb.
      Assert.Equal(11.0231131m, util.ConvertMeasurementToPounds(package.PackageCharacteristics.grossWeight.Value));
    }

    [Fact]
    public void ReadsTheTellMessage()
    {
      CaltevexTransaction message = new CaltevexTransaction().Deserialize(TestData.Example("tell.xml"));

      CaltevexTransactionTransaction transaction = Assert.Single(message.Transaction);
      Assert.Equal(operationType.TELL, transaction.Operation);
      Activity activity = Assert.IsType<Activity>(Assert.Single(transaction.EnsObjects.Items));
      Assert.Equal("Delivery cancelled by sender", activity.ActivityHeader.Description);
      Assert.Equal(deliveryCode.CANCELLED, activity.DeliveryActivity.DeliveryCode);
      Assert.Equal("CTX-1001-1", activity.DeliveryActivity.CaltevexTrackingNumber);
    }

    // Issue 7, slip 3: a <ContextAddress> used to fail the whole message.
    [Fact]
    public void TellWithContextAddressKeepsCodeAndAddress()
    {
      // The optional ContextAddress is inserted ahead of <Code>, so the test checks that reading
      // it leaves DeliveryCode intact.
      string xml = TestData.Example("tell.xml").Replace("<Code>",
        "<ContextAddress><Address>9 Elm St</Address><City>Dayton</City><PostalCode>45402</PostalCode></ContextAddress><Code>");
      // The casts throw if the first item is not an Activity.
      ActivityDeliveryActivity delivery = ((Activity)new CaltevexTransaction().Deserialize(xml).Transaction[0].EnsObjects.Items[0]).DeliveryActivity;

      Assert.Equal(deliveryCode.CANCELLED, delivery.DeliveryCode);
      Assert.Equal("Dayton", delivery.ContextAddress.City);
    }

    [Fact]
    public void TellKeepsParticipantNumberAndShipArtifact()
    {
      // Inserts the optional participant number and ship artifact ahead of <Code>.
      string xml = TestData.Example("tell.xml").Replace("<Code>",
        "<ParticipantTrackingNumber>P-42</ParticipantTrackingNumber><ShipArtifact><Type>Manifest</Type></ShipArtifact><Code>");
      ActivityDeliveryActivity delivery = ((Activity)new CaltevexTransaction().Deserialize(xml).Transaction[0].EnsObjects.Items[0]).DeliveryActivity;

      Assert.Equal("P-42", delivery.ParticipantTrackingNumber);
      Assert.Equal(artifactType.Manifest, Assert.Single(delivery.ShipArtifact).Type);
    }

    // A leg's bill of lading number, and a pick-up estimate on the same clock as its window.
    [Fact]
    public void ShipKeepsArtifactNumberAndEstimate()
    {
      // Both elements go ahead of the original <PickUpTime> content, and the Estimate becomes its
      // first child.
      string xml = TestData.Example("ship.xml").Replace("<PickUpTime>",
        "<ShipArtifact><Type>BillOfLading</Type><DocumentIdentifier>BOL-77</DocumentIdentifier></ShipArtifact>" +
        "<PickUpTime><Estimate>2024-05-01T09:30:00</Estimate>");
      DeliveryLeg leg = ((Delivery)new CaltevexTransaction().Deserialize(xml).Transaction[0].EnsObjects.Items[0]).DeliveryLeg[0];

      Assert.Equal("BOL-77", Assert.Single(leg.ShipArtifact).DocumentIdentifier);
      // Passes only if the estimate, read the same way as the window's bounds, falls inside the
      // example's pick-up window.
      Assert.InRange(leg.PickUpTime.Estimate, leg.PickUpTime.Window.DateTimeFrom, leg.PickUpTime.Window.DateTimeTo);
    }

    // XML numbers are read the same under a culture whose decimal separator is a comma.
    [Fact]
    public void ReadsDottedNumbersUnderAnyCulture()
    {
      // Adds the decimals, written with a dot, in front of PackageCount and after the destination
      // PostalCode.
      string xml = TestData.Example("ship.xml").Replace("<PackageCount>", "<QuotedPrice>12.50</QuotedPrice><PackageCount>")
        .Replace("<PostalCode>62704</PostalCode>", "<PostalCode>62704</PostalCode><GPSCoordinates><Latitude>39.78</Latitude><Longitude>-89.65</Longitude></GPSCoordinates>");
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      // Under de-DE a culture-sensitive parse would treat the dot differently, so this setting
      // exposes any parse that uses the current culture.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        Delivery delivery = (Delivery)new CaltevexTransaction().Deserialize(xml).Transaction[0].EnsObjects.Items[0];
        Assert.Equal(12.50m, delivery.QuotedPrice);
        Assert.Equal(39.78m, delivery.DeliveryLeg[0].LegDestination.Party.NameAddress.GPSCoordinates.Latitude);
        Assert.Equal(-89.65m, delivery.DeliveryLeg[0].LegDestination.Party.NameAddress.GPSCoordinates.Longitude);
        // 453.59237 g is exactly 1 lb, so this also checks that the measurement's text value is
        // parsed with a dot under this culture.
        Assert.Equal(1m, new CaltevexUtilities().ConvertMeasurementToPounds(new measurementValue { UOM = unitOfMeasure.Gram, Value = "453.59237" }));
      }
      finally
      {
        // Restores the thread's culture even when an assertion fails, so later tests on the thread
        // read numbers as before.
        Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    // A required element missing, or an enum text that names no member, fails the whole message.
    [Theory]
    [InlineData("DeliveryType", null, "DeliveryType")]
    [InlineData("LegCarrier", null, "LegCarrier")]
    [InlineData("Operation", "SHIPPED", "SHIPPED")]
    public void BadShipMessageIsRefused(string element, string text, string inMessage)
    {
      // A null text deletes the element. "SHIPPED" names no operationType member.
      string xml = Edit(TestData.Example("ship.xml"), element, text);
      // Assert.Throws accepts exactly ArgumentException, not a type derived from it.
      var error = Assert.Throws<ArgumentException>(() => new CaltevexTransaction().Deserialize(xml));
      Assert.Contains(inMessage, error.Message);
    }

    /// <summary>
    /// Ton works at 2000 lb, so 1.5 gives 3000. Gram divides by 453.59237. MetricTon gives
    /// 2204.62262 lb.
    /// </summary>
    [Theory]
    [InlineData(unitOfMeasure.Pound, "11", "11")]
    [InlineData(unitOfMeasure.Gram, "453.59237", "1")]
    [InlineData(unitOfMeasure.Ton, "1.5", "3000")]
    [InlineData(unitOfMeasure.MetricTon, "1", "2204.62262")]
    public void ConvertsWeightToPounds(unitOfMeasure unit, string value, string pounds)
    {
      var measure = new measurementValue { UOM = unit, Value = value };
      Assert.Equal(decimal.Parse(pounds), new CaltevexUtilities().ConvertMeasurementToPounds(measure));
    }

    /// <summary>
    /// A foot is 12 in, so 2 gives 24. One metre gives 39.3700787 in. Ten decimetres are one metre,
    /// so that case must give the same result.
    /// </summary>
    [Theory]
    [InlineData(unitOfMeasure.Inch, "7", "7")]
    [InlineData(unitOfMeasure.Foot, "2", "24")]
    [InlineData(unitOfMeasure.Meter, "1", "39.3700787")]
    [InlineData(unitOfMeasure.Decimeter, "10", "39.3700787")]
    public void ConvertsLengthToInches(unitOfMeasure unit, string value, string inches)
    {
      var measure = new measurementValue { UOM = unit, Value = value };
      Assert.Equal(decimal.Parse(inches), new CaltevexUtilities().ConvertMeasurementToInches(measure));
    }

    [Fact]
    public void ReadsBackAMeasurementItWrote()
    {
      // The unit is written as an attribute and the amount as text. Reading them back must give
      // both unchanged, including the string "5".
      var serializer = new XmlSerializer(typeof(measurement));
      var text = new StringWriter();
      serializer.Serialize(text, new measurement { Value = new measurementValue { UOM = unitOfMeasure.Kilogram, Value = "5" } });
      var measure = (measurement)serializer.Deserialize(new StringReader(text.ToString()));

      Assert.Equal(unitOfMeasure.Kilogram, measure.Value.UOM);
      Assert.Equal("5", measure.Value.Value);
    }

    [Theory]
    [InlineData("YES", true)]
    [InlineData("no", false)]
    public void ParsesYesNo(string text, bool expected)
    {
      // The two cases differ in letter case.
      Assert.Equal(expected, new CaltevexUtilities().ParseYesNoAsBool(text));
    }
  }
}
