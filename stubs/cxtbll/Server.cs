// Stand-in for the cxtbll middle tier and its stored procedures (NOT the real server): every procedure
// the project names, as a dispatch table name -> handler over the shared store (Store.cs), and the
// computing calls (rates, tax, time windows, distance, address resolution, zones, keys, saves, mail).
// Every answer is computed from the arguments and the store's rows; an unknown procedure is an error.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ADODB;

namespace cxtbll
{
  internal static class Server
  {
    private static Dictionary<string, string> Map(params string[] pairs)
    {
      var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      for (int i = 0; i < pairs.Length; i += 2) d[pairs[i]] = pairs[i + 1];
      return d;
    }

    private delegate Recordset Proc(List<Arg> a);

    // Plain handlers
    private static Proc Get(string table, Dictionary<string, string> map = null) => a => Store.Rs(Store.T(table), Store.Match(Store.T(table), a, map));
    private static Proc All(string table) => a => Store.Rs(Store.T(table), Store.Live(Store.T(table)));
    private static Proc Insert(string table, Dictionary<string, string> map = null) => a =>
    {
      DataTable t = Store.T(table);
      DataRow r = t.NewRow();
      Store.Assign(r, a, map);
      foreach (DataColumn c in t.Columns)
        if (r[c] is DBNull && c.DataType == typeof(DateTime) && (c.ColumnName.EndsWith("When") || c.ColumnName.EndsWith("Date"))) r[c] = DateTime.Now;
      Store.AutoKey(r);
      t.Rows.Add(r);
      t.AcceptChanges();
      return Store.Rs(t, new[] { r });
    };
    private static Proc Update(string table, string[] keys, Dictionary<string, string> map = null) => a =>
    {
      DataTable t = Store.T(table);
      var keyArgs = a.Where(x => x.Name != null && keys.Contains(x.Name, StringComparer.OrdinalIgnoreCase)).ToList();
      if (keyArgs.Count != keys.Length || keyArgs.Any(k => k.Value == null)) throw new ArgumentException("Missing key arguments (" + string.Join(", ", keys) + ") for " + table);
      var rows = Store.Match(t, keyArgs, map).ToList();
      foreach (DataRow r in rows) Store.Assign(r, a, map, keys);
      t.AcceptChanges();
      return Store.Rs(t, rows);
    };

    private static string Val(List<Arg> a, string name) => a.FirstOrDefault(x => name.Equals(x.Name, StringComparison.OrdinalIgnoreCase))?.Value;

    private static readonly Dictionary<string, Proc> Procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase)
    {
      // server clock and time zone
      { "spGetServerTime", a => Store.Answer("ServerTime", DateTime.Now) },
      { "spGetTZBias", All("tblTimeZoneBias") },
      { "spGetLocalizedDateTime", LocalizedDateTime },
      { "spGetTimeZoneOffset", a =>
        {
          DataRow z = Zip(Val(a, "PostalCode"));
          return z == null ? Store.Rs(Store.T("tblZipCodes"), new DataRow[0])
            : Store.Answer("PostalCode", z["ZipCode"], "StateProvince", z["State"], "GMTOffset", z["GMTOffset"]);
        } },
      { "spGetTimezoneOffsetByPostalCode", a =>
        {
          DataRow z = Zip(Val(a, "PostalCode"));
          object offset = z != null ? z["GMTOffset"] : Store.Live(Store.T("tblTimeZoneBias")).First()["ServerGMTOffset"];
          return Store.Answer("ServerGMTOffset", offset);
        } },
      // internet users and sessions
      { "spGetInetSessions", Get("tblInetSessions", Map("AuthToken", "AuthenticationToken")) },
      { "spCreateInetSession", CreateSession },
      { "spRowsUpdateSessions", Update("tblInetSessions", new[] { "USERID" }, Map("OLDAUTHTOKEN", "")) },
      { "spInsertInetUser", Insert("tblInetUsers") },
      { "spRowsUpdateUser", Update("tblInetUsers", new[] { "USERID" }) },
      { "spGetXTrackingBingUser", Get("tblInetUsers") },
      // customers
      { "spROWS_GetInternetUserCustomers", UserCustomers },
      { "spGetCustomerWSurchargeChart", Get("tblCustomers", Map("#0", "CustID")) },
      { "spGetCustomer", Get("tblCustomers") },
      { "spGetCaltevexCustId", Get("tblCaltevexAccounts") },
      { "spGetTaxStatus", TaxStatus },
      { "spGetDefaultRateCharts", All("tblDefaultRateCharts") },
      // address points
      { "spRowsGetInetAddressPoints", a => Store.Rs(Store.T("tblAddressPoints"), Store.Match(Store.T("tblAddressPoints"), a, Map("CachedAddressPoint", ">PointID")).Where(r => !(r["UserID"] is DBNull))) },
      { "spRowsGetCustomerAddressPoints", a => Store.Rs(Store.T("tblAddressPoints"), Store.Match(Store.T("tblAddressPoints"), a, Map("CachedAddressPoint", ">PointID")).Where(r => !(r["CustID"] is DBNull))) },
      { "spInsertInetAddressPoint", Insert("tblAddressPoints", Map("PointID", "")) },
      { "spUpdateInetAddressPoint", Update("tblAddressPoints", new[] { "PointID" }) },
      // order types, service types, holidays, translations, parcel types
      { "spLookupOrderTypesInet", ChartOrderTypes },
      { "spGetRowsInetOrderTypes", ChartOrderTypes },
      { "spLookupServiceTypes", All("tblServiceTypes") },
      { "spGetHolidays", All("tblHolidays") },
      { "spGetOrderTypeTranslations", Get("tblOrderTypeTranslations") },
      { "spListParcelTypes", All("tblParcelTypes") },
      // pricing
      { "spGetSurchargeItemInclusions", Get("tblSurchargeItemInclusions", Map("OrderType", "")) },
      { "spGetSurcharges", a =>
        {
          DataTable t = Store.T("tblSurcharges");
          string type = Val(a, "OrderType");
          return Store.Rs(t, Store.Match(t, a, Map("OrderType", "")).Where(r => Convert.ToInt32(r["OrderTypeID"]) == 0 || Store.SameValue(r["OrderTypeID"], type, typeof(int))));
        } },
      { "spGetTaxableItems", All("tblTaxableItems") },
      // orders and their children
      { "spGetOrder", Get("tblOrders", Map("Type", "")) },
      { "spGetCaltevexDeliveryLeg", a =>
        {
          DataTable t = Store.T("tblOrders");
          DataRow acct = Store.Match(Store.T("tblCaltevexAccounts"), new List<Arg> { new Arg { Name = "CourierID", Value = Val(a, "caltevexCourierID") ?? "" }, new Arg { Name = "MerchantID", Value = Val(a, "caltevexMerchantID") ?? "" } }).FirstOrDefault();
          var rows = acct == null ? new DataRow[0] : Store.Where(t, "Reference1", Val(a, "caltevexTrackingNumber")).Where(r => Equals(r["CustID"], acct["CustID"]));
          return Store.Rs(t, rows);
        } },
      { "spGetCaltevexOrderByTrackingNumber", Get("tblOrders", Map("CaltevexTrackingNumber", "Reference1")) },
      { "spWeb7GetPKID", PackageSearch },
      { "spGetOrderParcels", Get("tblOrderParcels", Map("#0", "OrderID")) },
      { "spGenerateOrderParcelID", a => Store.Answer("ParcelID", Store.NextKey("ParcelID")) },
      { "spWebGetParcelsAssigned", a =>
        {
          var rs = (RecordsetClass)Get("tblOrderParcels", Map("ORSID", "OrderID"))(a);
          rs.Table.Columns.Add("ParcelID", typeof(long));
          foreach (DataRow r in rs.Table.Rows) r["ParcelID"] = r["PKID"];
          rs.Table.AcceptChanges();
          return new RecordsetClass(rs.Table);
        } },
      { "spGetOrderDrivers", Get("tblOrderDrivers", Map("#0", "OrderID")) },
      { "spGetOrderItems", Get("tblOrderItems", Map("#0", "OrderID")) },
      { "spGetOrderUserFields", Get("tblOrderUserData") },
      { "spGetOrderStatus", Get("tblOrderStatus") },
      { "spUpdateOrderStatus", Update("tblOrderStatus", new[] { "OrderID" }) },
      // remote orders, queues, audit
      { "spInsertRemoteOrder", Insert("tblRemoteOrders") },
      { "spQueueCaltevexTellReply", Insert("tblCaltevexReplyQueue") },
      { "spInsertROWSQueue", Insert("tblROWSQueue") },
      { "spInsertXImportAudit", Insert("tblXImportAudit") },
      { "spGetXImportAudit", Get("tblXImportAudit") },
    };

    // ---------------------------------------------------------------- fetch primitives

    public static Recordset Exec(string sp, string parameters)
    {
      string name = (sp ?? "").Trim();
      if (Store.IsSelect(name)) return Store.SelectSql(name);
      if (name.StartsWith("EXEC ", StringComparison.OrdinalIgnoreCase)) name = name.Substring(5).Trim();
      if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
      if (!Procs.TryGetValue(name, out Proc proc))
        throw new InvalidOperationException("Could not find stored procedure '" + sp + "'.");
      List<Arg> args = Store.ParseArgs(parameters);
      lock (Store.Lock) return proc(args);
    }

    public static Recordset Select(string table, string fields, string where, int max) => Store.Select(table, fields, where, max);

    public static Recordset FetchInetUsers(string userId, string custId)
    {
      var a = new List<Arg> { new Arg { Name = "UserID", Value = userId } };
      if (!string.IsNullOrEmpty(custId)) a.Add(new Arg { Name = "CustID", Value = custId });
      lock (Store.Lock) return Get("tblInetUsers")(a);
    }

    // ---------------------------------------------------------------- procedure handlers with a join or a rule

    private static DataRow Zip(string zip)
    {
      string z = new string((zip ?? "").Where(char.IsDigit).Take(5).ToArray());
      return z.Length == 5 ? Store.One(Store.T("tblZipCodes"), "ZipCode", z) : null;
    }

    private static Recordset LocalizedDateTime(List<Arg> a)
    {
      DateTime when = Store.ParseDate(Val(a, "dateTime"));
      DataRow z = Zip(Val(a, "postalCode"));
      int server = Convert.ToInt32(Store.Live(Store.T("tblTimeZoneBias")).First()["ServerGMTOffset"]);
      return Store.Answer("Date", z == null ? when : when.AddHours(Convert.ToInt32(z["GMTOffset"]) - server));
    }

    /// <summary>One session per user: the user's old session is replaced. CustID -1 means the user's own customer.</summary>
    private static Recordset CreateSession(List<Arg> a)
    {
      DataTable t = Store.T("tblInetSessions");
      string user = Val(a, "UserID");
      foreach (DataRow old in Store.Where(t, "UserID", user).ToList()) old.Delete();
      DataRow r = t.NewRow();
      Store.Assign(r, a);
      DataRow u = Store.One(Store.T("tblInetUsers"), "UserID", user);
      if ((r["CustID"] is DBNull || Convert.ToInt32(r["CustID"]) <= 0) && u != null) r["CustID"] = u["CustID"];
      DataRow c = r["CustID"] is DBNull ? null : Store.One(Store.T("tblCustomers"), "CustID", r["CustID"]);
      if (c != null) r["CustName"] = c["CustName"];
      r["CreatedWhen"] = DateTime.Now;
      t.Rows.Add(r);
      t.AcceptChanges();
      return Store.Rs(t, new[] { r });
    }

    /// <summary>The other customers linked to the user (the caller adds the user's own customer itself).</summary>
    private static Recordset UserCustomers(List<Arg> a)
    {
      string user = Val(a, "UserID");
      DataTable cust = Store.T("tblCustomers");
      DataRow u = Store.One(Store.T("tblInetUsers"), "UserID", user);
      var ids = Store.Where(Store.T("tblInetUserCustomers"), "UserID", user).Select(r => r["CustID"]).Where(id => u == null || !Equals(id, u["CustID"]));
      return Store.Rs(cust, ids.Select(id => Store.One(cust, "CustID", id)).Where(r => r != null));
    }

    /// <summary>Taxable when the order type is taxable and the customer is not exempt; one row.</summary>
    private static Recordset TaxStatus(List<Arg> a)
    {
      DataRow c = Store.One(Store.T("tblCustomers"), "CustID", Val(a, "CustID"));
      DataRow o = Store.One(Store.T("tblOrderTypes"), "OrderTypeID", Val(a, "OrderTypeID"));
      if (c == null || o == null) return Store.Rs(Store.T("tblCustomers"), new DataRow[0], new[] { "CustID" });
      return Store.Answer("CustID", c["CustID"], "OrderTypeID", o["OrderTypeID"], "Taxable", (bool)o["Taxable"] && !(bool)c["TaxExempt"]);
    }

    /// <summary>The order types on a rate chart (tblBaseRates), optionally one of them.</summary>
    private static Recordset ChartOrderTypes(List<Arg> a)
    {
      DataTable types = Store.T("tblOrderTypes");
      var onChart = Store.Where(Store.T("tblBaseRates"), "ChartID", Val(a, "ChartID")).Select(r => r["OrderTypeID"]).ToList();
      var rows = Store.Match(types, a.Where(x => "OrderTypeID".Equals(x.Name, StringComparison.OrdinalIgnoreCase)).ToList())
        .Where(r => onChart.Contains(r["OrderTypeID"]));
      return Store.Rs(types, rows);
    }

    /// <summary>Package search: orders whose id, or whose parcels' id or reference, is the searched number.</summary>
    private static Recordset PackageSearch(List<Arg> a)
    {
      string s = Val(a, "Search") ?? "";
      DataTable orders = Store.T("tblOrders"), parcels = Store.T("tblOrderParcels");
      var ids = Store.Where(orders, "OrderID", s).Select(r => r["OrderID"])
        .Concat(Store.Live(parcels).Where(p => Store.SameValue(p["PKID"], s, typeof(long)) || Store.SameValue(p["Reference"], s, typeof(string))).Select(p => p["OrderID"]))
        .Distinct().ToList();
      string b = Val(a, "BeginDate"), e = Val(a, "EndDate");
      var t = new DataTable("") { Locale = CultureInfo.InvariantCulture };
      t.Columns.Add("PKID", typeof(decimal));
      t.Columns.Add("OrderDate", typeof(DateTime));
      t.Columns.Add("Status", typeof(int));
      foreach (DataRow o in ids.Select(id => Store.One(orders, "OrderID", id)).Where(o => o != null))
      {
        if (!(o["OrderDate"] is DBNull) && ((b != null && (DateTime)o["OrderDate"] < Store.ParseDate(b)) || (e != null && (DateTime)o["OrderDate"] > Store.ParseDate(e)))) continue;
        t.Rows.Add(o["OrderID"], o["OrderDate"], o["Status"]);
      }
      t.AcceptChanges();
      return new RecordsetClass(t);
    }

    // ---------------------------------------------------------------- computing calls

    public static object CalculateBaseRate(decimal rateAdjustment, int chart, int type, int distance, string originZip, string destZip,
      double oLat, double oLon, double dLat, double dLon)
    {
      lock (Store.Lock)
      {
        DataRow r = Store.Match(Store.T("tblBaseRates"), new List<Arg> { new Arg { Name = "ChartID", Value = chart.ToString() }, new Arg { Name = "OrderTypeID", Value = type.ToString() } }).FirstOrDefault();
        if (r == null) return "Order type " + type + " is not on rate chart " + chart + ".";
        decimal miles = distance;
        if (distance < 0)
        {
          object d = GetDistFromZips(originZip, destZip, 0, cxtRoundingMethod.cxtRoundingMethod_Nearest, cxtRoundingMethod.cxtRoundingMethod_Nearest, new object[] { oLat, oLon, dLat, dLon });
          miles = d is object[] arr ? Convert.ToDecimal(arr[0]) : 0;
        }
        decimal rate = (decimal)r["BaseRate"] + Math.Max(0, miles - Convert.ToDecimal(r["IncludedMiles"])) * (decimal)r["PerMile"];
        return new object[] { Math.Round(rate * (1 + rateAdjustment), 2), miles };
      }
    }

    public static object CalculateItemRate(decimal adjustment, int chart, int item, int quantity)
    {
      lock (Store.Lock)
      {
        DataRow r = Store.Match(Store.T("tblItemRates"), new List<Arg> { new Arg { Name = "ChartID", Value = chart.ToString() }, new Arg { Name = "ItemID", Value = item.ToString() } }).FirstOrDefault();
        if (r == null) return "Item " + item + " has no rate on item rate chart " + chart + ".";
        decimal charged = Math.Max(0, quantity - Convert.ToInt32(r["FreeQuantity"]));
        return new object[] { Math.Round(charged * (decimal)r["Rate"] * (1 + adjustment), 2), quantity };
      }
    }

    public static Recordset CalculateSalesTax(string state, string toState, DateTime date)
    {
      lock (Store.Lock)
      {
        DataTable t = Store.T("tblSalesTaxRates");
        var states = new[] { state, toState }.Where(s => !string.IsNullOrEmpty(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var rows = Store.Live(t).Where(r => states.Any(s => Store.SameValue(r["State"], s, typeof(string)))
          && (r["BeginDate"] is DBNull || (DateTime)r["BeginDate"] <= date) && (r["EndDate"] is DBNull || (DateTime)r["EndDate"] >= date));
        return Store.Rs(t, rows);
      }
    }

    public static Recordset FetchZones(string zip)
    {
      lock (Store.Lock)
      {
        DataRow z = Zip(zip);
        DataTable t = Store.T("tblZipCodes");
        return Store.Rs(t, z == null ? new DataRow[0] : new[] { z });
      }
    }

    /// <summary>The zone rate of an advanced surcharge between two zones (also the other way round when reverse
    /// lookup is on); without a zone rate, the surcharge's own rate.</summary>
    public static object AdvancedSurchargeLookup(string originZone, string destZone, int pkid, bool reverse, decimal rate, bool isPercent)
    {
      lock (Store.Lock)
      {
        var rows = Store.Where(Store.T("tblSurchargeZoneRates"), "SurchargePKID", pkid).ToList();
        Func<string, string, DataRow> find = (f, t) => rows.FirstOrDefault(r => Store.SameValue(r["FromZone"], f, typeof(string)) && Store.SameValue(r["ToZone"], t, typeof(string)));
        DataRow hit = find(originZone, destZone) ?? (reverse ? find(destZone, originZone) : null);
        return hit == null ? new object[] { rate, isPercent } : new object[] { (decimal)hit["Rate"], (bool)hit["IsPercent"] };
      }
    }

    /// <summary>Ready-to = the first serviceable ready time + PickupWithin; due-to = the later of that and due-from
    /// + DeliverWithin, + AddDeliveryTime seconds for every AddDeliveryPer miles beyond AddDeliveryMiles.</summary>
    public static object FetchTimeWindows(int type, int distance, int offset, DateTime readyFrom, DateTime dueFrom, ref string error)
    {
      lock (Store.Lock)
      {
        DataRow o = Store.One(Store.T("tblOrderTypes"), "OrderTypeID", type);
        if (o == null) { error = "Order type " + type + " does not exist"; return null; }
        DateTime ready = readyFrom.AddMinutes(offset);
        DateTime? start = null;
        for (int i = 0; i < 8 && start == null; i++)
        {
          DateTime day = ready.Date.AddDays(i);
          int n = (int)day.DayOfWeek + 1;
          if (!(o["InetServiceDay" + n] is bool open) || !open) continue;
          if (!(bool)o["InetServiceHolidays"] && Store.Live(Store.T("tblHolidays")).Any(h => ((DateTime)h["HolidayDate"]).Date == day && Convert.ToInt32(h["OpenForBusiness"]) == 0)) continue;
          TimeSpan from = o["InetFrom" + n] is DateTime f ? f.TimeOfDay : TimeSpan.Zero;
          TimeSpan to = o["InetTo" + n] is DateTime t && t.TimeOfDay.Ticks != 0 ? t.TimeOfDay : new TimeSpan(23, 59, 59);
          DateTime candidate = i == 0 && ready.TimeOfDay > from ? ready : day + from;
          if (candidate.TimeOfDay <= to) start = candidate;
        }
        if (start == null) { error = "Order type " + o["Description"] + " has no service time within the next week"; return null; }
        DateTime readyTo = start.Value + ((DateTime)o["PickupWithin"]).TimeOfDay;
        DateTime dueTo = (dueFrom > start.Value ? dueFrom : start.Value) + ((DateTime)o["DeliverWithin"]).TimeOfDay;
        int per = Convert.ToInt32(o["AddDeliveryPer"]), over = distance - Convert.ToInt32(o["AddDeliveryMiles"]);
        if (per > 0 && over > 0) dueTo = dueTo.AddSeconds(Math.Ceiling(over / (double)per) * Convert.ToInt32(o["AddDeliveryTime"]));
        error = "";
        return new object[] { readyTo, dueTo };
      }
    }

    /// <summary>Great-circle miles between the given coordinates, or else the zip codes' coordinates; rounded
    /// by the profile's method below or above the break (tenths of a mile).</summary>
    public static object GetDistFromZips(string originZip, string destZip, byte roundingBreak, cxtRoundingMethod below, cxtRoundingMethod above, object coordinates)
    {
      lock (Store.Lock)
      {
        double[] c = coordinates is Array arr && arr.Length >= 4 ? arr.Cast<object>().Take(4).Select(x => Convert.ToDouble(x)).ToArray() : new double[4];
        if (c[0] == 0 && c[1] == 0)
        {
          DataRow z = Zip(originZip);
          if (z == null) return "Unknown postal code '" + originZip + "'";
          c[0] = (double)z["Lat"]; c[1] = (double)z["Lon"];
        }
        if (c[2] == 0 && c[3] == 0)
        {
          DataRow z = Zip(destZip);
          if (z == null) return "Unknown postal code '" + destZip + "'";
          c[2] = (double)z["Lat"]; c[3] = (double)z["Lon"];
        }
        double rad = Math.PI / 180, dLat = (c[2] - c[0]) * rad, dLon = (c[3] - c[1]) * rad;
        double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(c[0] * rad) * Math.Cos(c[2] * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        double miles = 2 * 3958.8 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        double tenths = (miles - Math.Floor(miles)) * 10;
        cxtRoundingMethod m = tenths < roundingBreak ? below : above;
        long result = m == cxtRoundingMethod.cxtRoundingMethod_Up ? (long)Math.Ceiling(miles)
          : m == cxtRoundingMethod.cxtRoundingMethod_Down ? (long)Math.Floor(miles) : (long)Math.Round(miles, MidpointRounding.AwayFromZero);
        return new object[] { result, Math.Round(miles, 2) };
      }
    }

    /// <summary>The 12-element answer from the zip table; a string when the zip is unknown.</summary>
    public static object ResolveAddress(string name, string address, string suite, string city, string state, string zip, string plus4)
    {
      lock (Store.Lock)
      {
        DataRow z = Zip(zip);
        if (z == null) return "Unable to resolve the address: unknown postal code '" + zip + "'";
        string p4 = new string((plus4 ?? "").Where(char.IsDigit).Take(4).ToArray());
        return new object[] { name ?? "", address ?? "", suite ?? "", z["City"], z["State"], z["ZipCode"], p4, "", "", "", z["Lat"], z["Lon"] };
      }
    }

    public static int GenerateKey(cxtKeyType keyType) => (int)Store.NextKey(keyType == cxtKeyType.cxtKeyType_OrderID ? "OrderID" : "PKID");

    public static bool Save(params Recordset[] recordsets)
    {
      var list = recordsets.Where(r => r != null).ToList();
      var log = list.Where(r => (r as RecordsetClass)?.Table?.TableName?.Equals("tblSYRADEXErrorLog", StringComparison.OrdinalIgnoreCase) == true).ToList();
      if (log.Count > 0 && log.Count == list.Count)
      {
        try { return Store.Save(list); } catch { return false; }   // the error log never fails (host-contract A.6)
      }
      return Store.Save(list);
    }

    /// <summary>After a new order is saved: its status row (fleet of the order type, confirmed now).</summary>
    public static object PostProcessNewOrder(decimal orderId)
    {
      lock (Store.Lock)
      {
        DataRow o = Store.One(Store.T("tblOrders"), "OrderID", orderId) ?? throw new InvalidOperationException("Order " + orderId + " does not exist.");
        DataTable st = Store.T("tblOrderStatus");
        if (Store.One(st, "OrderID", orderId) == null)
        {
          DataRow type = Store.One(Store.T("tblOrderTypes"), "OrderTypeID", o["OrderType"]);
          DataRow r = st.NewRow();
          r["OrderID"] = orderId;
          r["AssignedFleet"] = type == null ? 0 : type["FleetID"];
          r["Barcode"] = orderId.ToString(CultureInfo.InvariantCulture);
          r["Confirmed"] = DateTime.Now;
          r["UpdatedBy"] = o["UpdatedBy"];
          r["UpdatedWhen"] = DateTime.Now;
          st.Rows.Add(r);
          st.AcceptChanges();
        }
        return true;
      }
    }

    /// <summary>Re-prices the stored order: its price becomes the sum of its items.</summary>
    public static object RateOrder(decimal orderId, string userName, int oldOrderType, bool clearOnly)
    {
      lock (Store.Lock)
      {
        DataTable orders = Store.T("tblOrders");
        DataRow o = Store.One(orders, "OrderID", orderId) ?? throw new InvalidOperationException("Order " + orderId + " does not exist.");
        o["Price"] = Store.Where(Store.T("tblOrderItems"), "OrderID", orderId).Sum(i => i["Price"] is DBNull ? 0m : (decimal)i["Price"]);
        o["UpdatedBy"] = userName;
        o["UpdatedWhen"] = DateTime.Now;
        orders.AcceptChanges();
        return true;
      }
    }

    /// <summary>Records the status e-mail it would send (tblMailLog).</summary>
    public static object MailStatus(decimal orderId, string email, cxtEmailFormat format, object type)
    {
      lock (Store.Lock)
      {
        DataRow o = Store.One(Store.T("tblOrders"), "OrderID", orderId) ?? throw new InvalidOperationException("Order " + orderId + " does not exist.");
        string to = !string.IsNullOrEmpty(email) ? email : o["EmailPOD"] as string;
        if (string.IsNullOrEmpty(to)) throw new InvalidOperationException("No e-mail address for order " + orderId + ".");
        DataTable t = Store.T("tblMailLog");
        DataRow r = t.NewRow();
        r["OrderID"] = orderId;
        r["EmailAddress"] = to;
        r["Format"] = format == cxtEmailFormat.cxtEmailFormat_HTML ? "HTML" : "Text";
        r["ConfirmationType"] = Convert.ToString(type);
        r["Subject"] = "Order " + orderId + ": " + Convert.ToString(type);
        string body = "Order " + orderId + " from " + o["OriginName"] + " to " + o["DestName"] + ", status " + o["Status"] + ".";
        r["Body"] = format == cxtEmailFormat.cxtEmailFormat_HTML ? "<html><body><p>" + System.Security.SecurityElement.Escape(body) + "</p></body></html>" : body;
        r["SentWhen"] = DateTime.Now;
        Store.AutoKey(r);
        t.Rows.Add(r);
        t.AcceptChanges();
        return true;
      }
    }

    public static string GetAllowedFleets(string userId)
    {
      lock (Store.Lock)
      {
        DataRow u = Store.One(Store.T("tblInetUsers"), "UserID", userId) ?? throw new InvalidOperationException("Unknown user '" + userId + "'.");
        return u["AllowedFleets"] as string ?? "";
      }
    }
  }
}
