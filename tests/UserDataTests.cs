/*
 * Drives the sign-in, session, address, lookup, error-log, holiday and dispatch-configuration code
 * against the seeded store, then reads back what that code wrote through TestData.Rows. Every test
 * shares the one store, so a test that changes a user's password, session or selected customer
 * sets it back before it ends. Rows the tests add persist across runs, so their names and ids come
 * from Unique or Random, which keeps Assert.Single finding only this run's row. A sign-in needs a
 * server token requested first; TestData.SignIn does both steps in that order.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace com.lordevan.Rows.Tests
{
  // Jobs 11-14, 16, 17 and 21: signing in, server tokens, Internet users, addresses, the lookups in DataAccess,
  // the error log, holidays and the dispatch configuration, on the rows of stubs/cxtbll/cxtbll.xml.
  public class UserDataTests
  {
    private const string Alice = "alice.dispatch";
    private const string AlicePassword = "pass-alpha";
    /// <summary>
    /// The second seeded user, signed in with "secret".
    /// ChangePasswordStoresTheNewPasswordAndUpdatesTheSession changes this password and restores it
    /// in its finally block, so the other tests that sign in with "secret" keep working.
    /// </summary>
    private const string Gateway = "caltevex_user";

    private static string Unique(string prefix)
    {
      // Format "N" gives 32 hex digits with no hyphens, and the first 10 are kept, so
      // Unique("user.") yields a 15-character id such as "user." plus 10 hex digits.
      return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
    }

    // As a caller encrypts a password for Utilities.Decrypt: Base64(IV + AES-256-CBC), key SHA-256(DecryptKey).
    private static string Encrypt(string password)
    {
      using (SHA256 sha256 = SHA256.Create())
      using (Aes aes = Aes.Create())
      {
        // SHA-256 always yields 32 bytes, which is what selects AES-256. Aes.Create defaults to
        // CBC with PKCS7 padding. If the DecryptKey setting is missing, GetBytes(null) throws
        // ArgumentNullException.
        aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["DecryptKey"]));
        // A fresh random 16-byte IV is drawn on each call, so encrypting the same password twice
        // gives two different strings.
        aes.GenerateIV();
        using (ICryptoTransform encryptor = aes.CreateEncryptor())
        {
          byte[] plain = Encoding.UTF8.GetBytes(password);
          // The IV goes in front of the ciphertext, so a decryptor can split off the first 16
          // bytes. For "clerk-pw-1", 10 bytes pad to one 16-byte block, so 16 + 16 = 32 bytes,
          // which is 44 Base64 characters.
          return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
        }
      }
    }

    [Fact]
    public void SignInLoadsTheUserAndTheUsersCustomers()
    {
      UserProfile user = TestData.SignIn(Alice, AlicePassword);

      Assert.Equal(Alice, user.UserName);
      Assert.Equal("Alice Dispatch", user.FriendlyName);
      Assert.Equal("alice@springfield-office.example", user.EmailAddress);
      Assert.Equal(0d, user.RateAdjustment);
      Assert.Equal("1001", user.SelectedCustomer);
      // Distinct and OrderBy make the check independent of the order of the customer list and of
      // any repeated entries.
      Assert.Equal(new[] { "1001", "1002" }, user.Customers.Cast<Customer>().Select(c => c.CustomerId).Distinct().OrderBy(c => c));
      Assert.Equal("Springfield Office Supply", user.Customers["1001"].CustomerName);
      // The customer's RateAdjustment is a decimal, while the user's at 122 is a double.
      Assert.Equal(0.10m, user.Customers["1001"].RateAdjustment);
      Assert.Equal("Acme Books", user.Customers["1002"].CustomerName);
      Assert.True(user.Customers["1002"].AdjustItems);
      Assert.Equal(new long[] { 1, 2 }, user.Customers["1002"].SurchargeRateChart);
    }

    [Fact]
    public void SelectedCustomerIsKeptInTheSessionAndMustBeOneOfTheUsers()
    {
      UserProfile user = TestData.SignIn(Alice, AlicePassword);

      // The setter writes the choice into the user's tblInetSessions row, together with the
      // customer's name, which 142 reads back.
      user.SelectedCustomer = "1002";

      // A fresh profile reads the selection from the session row, not from the first object's
      // memory.
      UserProfile again = new UserProfile(Alice, AlicePassword);
      Assert.Equal("1002", again.SelectedCustomer);
      // Signing in again updates the user's single session row instead of adding a second one.
      DataRow session = Assert.Single(TestData.Rows("tblInetSessions", "UserID='" + Alice + "'"));
      Assert.Equal("Acme Books", session["CustName"]);
      // 1003 is not one of the user's customers (1001, 1002), so the setter throws rather than
      // storing it.
      Assert.Throws<UnvalidatedInputException>(() => again.SelectedCustomer = "1003");
      // Resetting to 1001 leaves the state that SignInLoadsTheUserAndTheUsersCustomers expects,
      // whatever order the tests run in.
      again.SelectedCustomer = "1001";
      Assert.Equal("1001", new UserProfile(Alice, AlicePassword).SelectedCustomer);
    }

    // The session keeps the stored hash (RequestServerToken) or a scrypt hash of the stored password
    // (RequestServerTokenXTracking), the server token handed back and a new authentication token; Authenticate
    // matches the password against the hash, or takes the session's token, but never the stored hash itself.
    [Theory]
    [InlineData(Alice, AlicePassword, false)]
    [InlineData(Gateway, "secret", false)]
    [InlineData(Alice, AlicePassword, true)]
    public void AuthenticateMatchesThePasswordWithTheSessionToken(string userId, string password, bool xTracking)
    {
      var requester = new Authentication();
      // Requesting the token rewrites the user's session row; the asserts below read that row.
      string serverToken = xTracking ? requester.RequestServerTokenXTracking(userId) : requester.RequestServerToken(userId);

      DataRow stored = Assert.Single(TestData.Rows("tblInetUsers", "UserID='" + userId + "'"));
      DataRow session = Assert.Single(TestData.Rows("tblInetSessions", "UserID='" + userId + "'"));
      string sessionHash = (string)session["HashedPassword"];
      // With xTracking the session holds a scrypt hash of the password. Otherwise the session
      // holds a copy of the stored hash.
      Assert.True(xTracking ? Crypto.CompareToScryptHash(password, sessionHash) : sessionHash == (string)stored["HashedPassword"]);
      Assert.NotEqual(stored["Password"], session["AuthenticationToken"]);
      Assert.NotEqual(sessionHash, session["AuthenticationToken"]);
      Assert.Equal(serverToken, session["ServerToken"]);
      // Both values are converted to Int32, so the check compares values and not the boxed column
      // types.
      Assert.Equal(Convert.ToInt32(stored["CustID"]), Convert.ToInt32(session["CustID"]));
      var auth = new Authentication();
      Assert.True(auth.Authenticate(userId, password));
      Assert.Equal(sessionHash, auth.HashedPassword);
      Assert.Equal(session["AuthenticationToken"], auth.AuthenticationToken);
      Assert.Equal(serverToken, auth.ServerToken);
      Assert.Equal(userId, auth.UserName);
      // The authentication token issued by a successful Authenticate is accepted as the password
      // by a new Authentication.
      Assert.True(new Authentication().Authenticate(userId, auth.AuthenticationToken));
      Assert.Throws<InvalidSessionException>(() => new Authentication().Authenticate(userId, password + "x"));
      // A wrong password and the stored hash both fail by throwing InvalidSessionException;
      // neither returns false.
      Assert.Throws<InvalidSessionException>(() => new Authentication().Authenticate(userId, (string)stored["HashedPassword"]));
    }

    // A hosted login signs in with the server token it is handed.
    [Fact]
    public void HostedLoginSignsInWithItsServerToken()
    {
      // With the second argument true, the session hash is a scrypt hash of the returned server
      // token itself, as 186 checks.
      string serverToken = new Authentication().RequestServerTokenXTracking(Alice, true);

      DataRow session = Assert.Single(TestData.Rows("tblInetSessions", "UserID='" + Alice + "'"));
      Assert.True(Crypto.CompareToScryptHash(serverToken, (string)session["HashedPassword"]));
      Assert.True(new Authentication().Authenticate(Alice, serverToken));
      // Signing in again through the normal path puts Alice's usual session back for the tests
      // that follow.
      TestData.SignIn();
    }

    // The added user's scrypt hash is its signed-in password: ChangePassword accepts it and refuses a wrong one.
    [Fact]
    public void AddedInternetUserSignsInWithTheDecryptedPasswordAndChangesIt()
    {
      string userId = Unique("user.");
      var da = new DataAccess();

      // The password is passed encrypted, as Encrypt builds it, and the user is attached to
      // customer 1002, which 206 sees as the selected customer.
      Assert.True(da.AddInetUser(userId, "Test Clerk", userId + "@example.com", "217-555-0111", 1002, Encrypt("clerk-pw-1")));

      DataRow stored = Assert.Single(TestData.Rows("tblInetUsers", "UserID='" + userId + "'"));
      // Only the hash is kept; the plain Password column stays empty.
      Assert.Equal("", stored["Password"].ToString());
      Assert.True(Crypto.CompareToScryptHash("clerk-pw-1", (string)stored["HashedPassword"]));
      UserProfile user = TestData.SignIn(userId, "clerk-pw-1");
      Assert.Equal("Test Clerk", user.FriendlyName);
      Assert.Equal(userId + "@example.com", user.EmailAddress);
      Assert.Equal("1002", user.SelectedCustomer);

      // A wrong current password is refused with InvalidPermissionException before anything
      // changes.
      Assert.Throws<InvalidPermissionException>(() => da.ChangePassword(user, Encrypt("wrong"), Encrypt("clerk-pw-2")));
      da.ChangePassword(user, Encrypt("clerk-pw-1"), Encrypt("clerk-pw-2"));
      Assert.Equal(userId, TestData.SignIn(userId, "clerk-pw-2").UserName);
      // Once the password has changed, the old password fails at sign-in.
      Assert.Throws<InvalidSessionException>(() => TestData.SignIn(userId, "clerk-pw-1"));
    }

    // ChangePassword checks the current password against the signed-in SHA-1 hash and stores a scrypt hash of the
    // new one, without the password itself; the user's password is set back afterwards.
    [Fact]
    public void ChangePasswordStoresTheNewPasswordAndUpdatesTheSession()
    {
      var da = new DataAccess();
      UserProfile user = TestData.SignIn(Gateway, "secret");
      Assert.Throws<InvalidPermissionException>(() => da.ChangePassword(user, Encrypt("wrong"), Encrypt("secret-2")));

      // The returned token is the session's new authentication token, as 230 checks.
      string token = da.ChangePassword(user, Encrypt("secret"), Encrypt("secret-2"));
      // The try block opens only after the change succeeds. If 223 throws, there is nothing to
      // restore.
      try
      {
        DataRow stored = Assert.Single(TestData.Rows("tblInetUsers", "UserID='" + Gateway + "'"));
        // The token is the SHA-1 of the server token joined to the new stored hash.
        Assert.Equal(Crypto.Sha1Hash(user.ServerToken + stored["HashedPassword"]), token);
        Assert.Equal("", stored["Password"].ToString());
        Assert.True(Crypto.CompareToScryptHash("secret-2", (string)stored["HashedPassword"]));
        Assert.Equal(token, Assert.Single(TestData.Rows("tblInetSessions", "UserID='" + Gateway + "'"))["AuthenticationToken"]);
        Assert.Equal(Gateway, TestData.SignIn(Gateway, "secret-2").UserName);
      }
      finally
      {
        // This restores "secret" even when an assert above fails. The last sign-in leaves the
        // session matching the original password.
        da.ChangePassword(TestData.SignIn(Gateway, "secret-2"), Encrypt("secret-2"), Encrypt("secret"));
        TestData.SignIn(Gateway, "secret");
      }
    }

    // Unknown zip: None; resolved without plus-4: Zip5; with plus-4: Zip5Verified; already Plus4: kept as is.
    [Theory]
    [InlineData("62704", "", 0, AddressValidationCode.Zip5)]
    [InlineData("62704", "1234", 0, AddressValidationCode.Zip5Verified)]
    [InlineData("99999", "", 0, AddressValidationCode.None)]
    [InlineData("99999", "", 3, AddressValidationCode.Plus4)]
    public void ValidateGivesTheValidationCode(string zip, string plus4, int before, AddressValidationCode expected)
    {
      var entry = new AddressEntry { Name = "Oak", Address = "200 Oak Ave", City = "Springfield", State = "IL", Zip = zip, Plus4 = plus4, Validated = before };

      // Validate returns the code and also stores it as an int in Validated. In the Plus4 row, a
      // prior Validated of 3 survives an unknown zip.
      Assert.Equal(expected, entry.Validate());
      Assert.Equal((int)expected, entry.Validated);
    }

    [Fact]
    public void ValidateTakesCityAndCoordinatesOfTheZipAndMarksANumericSuite()
    {
      // The city is misspelled and lower case on purpose, so that 262 shows the city is replaced
      // by the zip's city.
      var entry = new AddressEntry { Name = "Oak", Address = "200 Oak Ave", Suite = "12", City = "springfeld", State = "IL", Zip = "62704" };

      entry.Validate();

      // A suite made only of digits gets the "Ste " prefix.
      Assert.Equal("Ste 12", entry.Suite);
      Assert.Equal("Springfield", entry.City);
      // The exact double comparison works because the coordinates are copied from the zip's row,
      // not computed.
      Assert.Equal(39.772, entry.Latitude);
      Assert.Equal(-89.686, entry.Longitude);
    }

    [Fact]
    public void SaveAddressAddsItToTheUsersAddressBookOnce()
    {
      UserProfile user = TestData.SignIn(Alice, AlicePassword);
      string name = Unique("Depot ");
      // A factory builds a fresh entry each time, so the second save at 277 has no AddressId and
      // must match the saved row by its content.
      Func<AddressEntry> entry = () => new AddressEntry { Name = name, Address = "1 Depot Rd", City = "Springfield", State = "IL", Zip = "62702", PhoneNumber = "217-555-0150", DestinationComments = "Dock 2" };

      AddressEntry saved = entry().SaveAddress(user, true);

      // Addresses in the user's own book carry ids that start with "U"; the customer's book uses
      // "L", as 310 shows.
      Assert.StartsWith("U", saved.AddressId);
      Assert.Equal(saved.AddressId, entry().SaveAddress(user, true).AddressId);
      // A fresh sign-in reloads the address book from the store, not from the profile held in
      // user.
      AddressEntry found = Assert.Single(TestData.SignIn(Alice, AlicePassword).AddressBook.Cast<AddressEntry>(), a => a.Name == name);
      Assert.Equal(saved.AddressId, found.AddressId);
      // Trim is needed because the read-back address may carry trailing spaces.
      Assert.Equal("1 Depot Rd", found.Address.Trim());
      Assert.Equal("62702", found.Zip);
      Assert.Equal("Dock 2", found.DestinationComments);
      // Zip5 shows that SaveAddress validated the entry: zip 62702 with no plus-4.
      Assert.Equal((int)AddressValidationCode.Zip5, found.Validated);
    }

    [Fact]
    public void SaveAddressUpdatesTheAddressOfItsId()
    {
      UserProfile user = TestData.SignIn(Alice, AlicePassword);
      string name = Unique("Dock ");
      AddressEntry saved = new AddressEntry { Name = name, Address = "5 Dock St", City = "Springfield", State = "IL", Zip = "62702" }.SaveAddress(user, true);

      // Because this entry carries the saved AddressId, the save updates that row instead of
      // adding a new one.
      var changed = new AddressEntry { AddressId = saved.AddressId, Name = name, Address = "7 Dock St", City = "Springfield", State = "IL", Zip = "62702", DestinationComments = "Gate B" };

      Assert.Equal(saved.AddressId, changed.SaveAddress(user, true).AddressId);
      // The row key is the AddressId without its prefix, so "U123" becomes PointID=123.
      DataRow row = Assert.Single(TestData.Rows("tblAddressPoints", "PointID=" + saved.AddressId.Substring(1)));
      Assert.Equal(new[] { name, "7 Dock St", "Gate B" }, new[] { row["Name"], row["Address"].ToString().Trim(), row["DestComments"] });
    }

    [Fact]
    public void AddressBooksOfTheUserAndOfTheCustomer()
    {
      UserProfile user = TestData.SignIn(Alice, AlicePassword);

      AddressEntry office = user.AddressBook.Cast<AddressEntry>().Single(a => a.AddressId == "U1");
      Assert.Equal(new[] { "Main Office", "100 Main St", "Suite 200", "62701", "Front desk", "AP0001" }, new[] { office.Name, office.Address, office.Suite, office.Zip, office.OriginComments, office.Barcode });
      Assert.Contains(user.AddressBook.Cast<AddressEntry>(), a => a.AddressId == "U2" && a.Name == "Oak Ave Client");
      // The customer's warehouse appears only in the customer's book, not in the user's.
      Assert.DoesNotContain(user.AddressBook.Cast<AddressEntry>(), a => a.Name == "Warehouse");
      AddressEntry warehouse = Assert.Single(user.Customers["1001"].AddressBook.Cast<AddressEntry>());
      Assert.Equal(new[] { "L3", "Warehouse", "1 Depot Rd", "62702", "Dock 1" }, new[] { warehouse.AddressId, warehouse.Name, warehouse.Address, warehouse.Zip, warehouse.OriginComments });
      Assert.Empty(user.Customers["1002"].AddressBook);
    }

    // The stored order 5000001, its parcels 7000001/7000002 and the scans of 7000001.
    [Fact]
    public void TrackingFindsTheStoredOrderItsParcelsAndScans()
    {
      var da = new DataAccess();

      // A parcel id finds its order: parcel 7000002 belongs to order 5000001.
      DataRow found = Assert.Single(da.GetPackageId("7000002").Rows.Cast<DataRow>());
      // Convert.ToDecimal lets any numeric column type compare equal to 5000001m.
      Assert.Equal(5000001m, Convert.ToDecimal(found["PKID"]));
      Assert.Equal(2, Convert.ToInt32(found["Status"]));
      Assert.Equal(new[] { "SOS-77-1", "SOS-77-2" }, da.GetOrderParcels("5000001").Rows.Cast<DataRow>().Select(r => (string)r["CustomerParcelID"]).OrderBy(s => s));
      Parcel[] parcels = da.GetParcelsByOrderId("5000001", "0").Cast<Parcel>().OrderBy(p => p.ParcelId).ToArray();
      Assert.Equal(new long[] { 7000001, 7000002 }, parcels.Select(p => p.ParcelId));
      Assert.Equal(new[] { 8, 4 }, parcels.Select(p => p.Weight));
      Assert.Equal("Toner cartridges", parcels[0].Comment);
      // The scan times are sorted because the rows may come back in any order.
      Assert.Equal(new[] { new DateTime(2025, 3, 3, 9, 20, 0), new DateTime(2025, 3, 3, 11, 5, 0) },
        da.GetOrderParcelScanHistory("7000001").Rows.Cast<DataRow>().Select(r => (DateTime)r["ScannedWhen"]).OrderBy(d => d));
    }

    [Fact]
    public void RemoteOrdersImportAuditAndStatusMailAreStored()
    {
      var da = new DataAccess();
      // The remote id is returned as a double.
      Assert.Equal(88001d, da.GetRemoteOrderId(5000001));
      // Random.Next(1, 999999) gives 1 to 999998, so local ids run from 6000001 to 6999998.
      long local = 6000000 + new Random().Next(1, 999999);
      Assert.True(da.InsertRemoteOrder(local.ToString(), "77123", "r@partner.example", "http://partner.example/ws"));
      Assert.Equal(77123d, da.GetRemoteOrderId(local));

      string error = Unique("3 rows failed ");
      da.SaveErrorAudit(error, 1002, new DateTime(2025, 3, 4, 10, 15, 30), 3, 1, "CALTEVEXIMPORT", "10.0.0.5");
      DataRow audit = Assert.Single(TestData.Rows("tblXImportAudit", "ErrorText='" + error + "'"));
      // The type "CALTEVEXIMPORT" is stored as its first 10 characters, "CALTEVEXIM".
      Assert.Equal(new object[] { 1002, "CALTEVEXIM", 3, 1, "10.0.0.5" }, new[] { audit["CustID"], audit["Type"], audit["TotalSuccessful"], audit["TotalFailed"], audit["IPAddress"] });

      string mail = Unique("status.") + "@example.com";
      da.EmailStatus(5000001, mail, (ConfirmationType)0);
      DataRow sent = Assert.Single(TestData.Rows("tblMailLog", "EmailAddress='" + mail + "'"));
      Assert.Equal(5000001m, Convert.ToDecimal(sent["OrderID"]));
      Assert.Equal("HTML", sent["Format"]);
      // The mail body names the order's origin and destination addresses by their names.
      Assert.Contains("from Main Office to Oak Ave Client", (string)sent["Body"]);
    }

    [Fact]
    public void ServerTimeOffsetsProfileAndDefaultLookups()
    {
      var da = new DataAccess();

      // The server clock must be within a minute of this machine's clock.
      Assert.InRange(DateTime.Parse(da.GetServerTime()), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
      Assert.Equal(-6, new ServerSettings().serverOffset);
      // In minutes: -360 less the local UTC offset's whole hours. At UTC-5 that is -360 - (-300) =
      // -60.
      Assert.Equal(-360 - TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours * 60, da.GetCorrectOffset());
      Assert.Equal("Success", da.TestConnection());
      DefaultRateCharts charts = da.FetchDefaultRateCharts();
      Assert.Equal(new[] { 1, 1, 1 }, new[] { charts.RateChart, charts.ItemRateChart, charts.SurchargeRateChart }.Select(Convert.ToInt32));
      Assert.Equal("1,2", da.GetPermittedFleets(Alice));
      // The coordinates come back as strings and are the same ones that Validate takes for zip
      // 62704.
      Assert.Equal(new[] { 39.772, -89.686 }, da.GetCoordinates("2").Select(double.Parse));
    }

    [Fact]
    public void LogErrorWritesToLog4netAndAddsAnErrorLogRow()
    {
      var appender = new MemoryAppender();
      // The repository of the assembly that defines ErrorLog<> is the one its loggers write to.
      var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(ErrorLog<>).Assembly);
      hierarchy.Root.AddAppender(appender);
      // Marking the hierarchy as configured lets events reach the appender without a config file.
      hierarchy.Configured = true;
      string message = Unique("Test failure ");
      try
      {
        try
        {
          throw new InvalidOperationException("boom " + message);
        }
        catch (Exception ex)
        {
          new ErrorLog<UserDataTests>().LogError(message, ex);
        }
      }
      finally
      {
        // The appender is removed in finally, so later tests don't keep collecting events.
        hierarchy.Root.RemoveAppender(appender);
      }

      // Events are filtered by this run's unique message, since other events may have been
      // recorded.
      LoggingEvent logged = Assert.Single(appender.GetEvents(), e => message.Equals(e.MessageObject));
      Assert.Equal(Level.Error, logged.Level);
      // The logger is named after the type argument of ErrorLog.
      Assert.Equal(typeof(UserDataTests).FullName, logged.LoggerName);
      Assert.Equal("boom " + message, logged.ExceptionObject.Message);
      DataRow row = Assert.Single(TestData.Rows("tblSYRADEXErrorLog", "ErrDesc='" + message + "'"));
      Assert.Equal(new object[] { 4, "ROWS", -1, "boom " + message }, new[] { row["Type"], row["CreatedBy"], row["ErrNum"], row["ErrSource"] });
    }

    [Fact]
    public void HolidaysAreLoadedWithWhetherTheBusinessIsOpen()
    {
      var holidays = new HolidayCollection();

      Assert.Equal(12, holidays.Count);
      // Contains matches on the date alone; the time of day is ignored.
      Assert.True(holidays.Contains(new DateTime(2026, 7, 4, 15, 30, 0)));
      Assert.False(holidays.Contains(new DateTime(2026, 7, 3)));
      Assert.Equal(OpenForBusiness.NeverOpen, holidays[new DateTime(2025, 12, 25)].Open);
      Assert.Equal(OpenForBusiness.FollowOrderType, holidays[new DateTime(2025, 11, 28)].Open);
      // Indexing a day that is not a holiday throws InvalidPermissionException instead of
      // returning null.
      Assert.Throws<InvalidPermissionException>(() => holidays[new DateTime(2025, 11, 27)]);
    }

    [Fact]
    public void DispatchConfigurationIsReadFromTheProfile()
    {
      var config = new DispatchConfiguration();

      Assert.Equal(1, config.CxtId);
      Assert.Equal(new[] { 0, 1, 2, 5 }, new[] { (int)config.DistanceMethod, (int)config.DistanceRoundingAbove, (int)config.DistanceRoundingBelow, (int)config.DistanceRoundingBreak });
      Assert.False(config.ValidateInternetAddresses);
      // The configuration loads the same 12 holidays that HolidayCollection reads at 406.
      Assert.Equal(12, config.Holidays.Count);
    }
  }
}
