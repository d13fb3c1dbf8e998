// Stand-in for the cxtbll middle tier (COM classes on a server over a SQL Server database).
// NOT the real cxtbll: a small, plain, working replacement written from its callers in src/.
// This file is the public surface: the classes, interfaces and enums the project calls, with only
// the members it calls. Every member hands the work to Server (Server.cs), which works on the one
// shared in-memory store (Store.cs, loaded from cxtbll.xml).
using System;
using System.Runtime.InteropServices;
using ADODB;

namespace cxtbll
{
  public enum cxtDetailLevel { cxtDetailLevel_Summary = 0, cxtDetailLevel_Full = 1, EssentialZones = 2 }
  public enum cxtKeyType { cxtKeyType_OrderID = 0, cxtKeyType_PKID = 1 }
  public enum cxtEmailFormat { cxtEmailFormat_Text = 0, cxtEmailFormat_HTML = 1 }
  public enum cxtDistMethod { cxtDistMethod_Straight = 0, cxtDistMethod_Road = 1 }
  public enum cxtRoundingMethod { cxtRoundingMethod_None = 0, cxtRoundingMethod_Up = 1, cxtRoundingMethod_Down = 2, cxtRoundingMethod_Nearest = 3 }

  [ComImport, Guid("3c0f5b1e-6a55-4d43-9b51-0d8c2f0a1101"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface _cxtFetch
  {
    Recordset FetchZones(string zip, string plus4, cxtDetailLevel detailLevel, LockTypeEnum lockType, string address, double latitude, double longitude);
  }

  [ComImport, Guid("3c0f5b1e-6a55-4d43-9b51-0d8c2f0a1102"), CoClass(typeof(cxtFetchClass))]
  public interface cxtFetch : _cxtFetch { }

  [ComImport, Guid("3c0f5b1e-6a55-4d43-9b51-0d8c2f0a1103"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface _cxtOrder
  {
    object AdvancedSurchargeLookup(ref string originZone, ref string destZone, ref int multiPK, ref bool reverseZoneLookup, ref decimal itemRate, ref bool isPercent);
  }

  [ComImport, Guid("3c0f5b1e-6a55-4d43-9b51-0d8c2f0a1104"), CoClass(typeof(cxtOrderClass))]
  public interface cxtOrder : _cxtOrder { }

  public class cxtFetchClass : cxtFetch
  {
    public Recordset DEPRECATED_FetchGenericRecordsetSP(string storedProcedure, string parameters, LockTypeEnum lockType, object options)
      => Server.Exec(storedProcedure, parameters);

    public Recordset DEPRECATED_FetchGenericRecordset(string tableName, string fieldList, string constraints, LockTypeEnum lockType, int maxRecords, object options)
      => Server.Select(tableName, fieldList, constraints, maxRecords);

    public Recordset FetchInetUsers(string userId, string custId, cxtDetailLevel detailLevel, LockTypeEnum lockType, object options)
      => Server.FetchInetUsers(userId, custId);

    public Recordset FetchZones(string zip, string plus4, cxtDetailLevel detailLevel, LockTypeEnum lockType, string address, double latitude, double longitude)
      => Server.FetchZones(zip);
  }

  public class cxtOrderClass : cxtOrder
  {
    public object CalculateBaseRate(decimal rateAdjustment, int rateChart, string origin, string originPlus, string destination, string destinationPlus,
      int orderType, DateTime readyTimeFrom, DateTime readyTimeTo, DateTime dueTimeFrom, DateTime dueTimeTo, byte zoneSet, int distance,
      bool omitSurcharges, int weight, string originAddress, string destinationAddress, string originState, string destinationState,
      string originCity, string destinationCity, int custID, object options, double originLat, double originLon, double destLat, double destLon,
      int pieces, object reserved, ref DateTime ccDate)
      => Server.CalculateBaseRate(rateAdjustment, rateChart, orderType, distance, origin, destination, originLat, originLon, destLat, destLon);

    public object CalculateItemRate(decimal currentRateAdjustment, int rateChart, int itemId, int quantity, int orderType, object options, string location, int locationId, string reserved)
      => Server.CalculateItemRate(currentRateAdjustment, rateChart, itemId, quantity);

    public Recordset CalculateSalesTax(string state, string toState, ref DateTime calculationDate, object options)
      => Server.CalculateSalesTax(state, toState, calculationDate);

    public object AdvancedSurchargeLookup(ref string originZone, ref string destZone, ref int multiPK, ref bool reverseZoneLookup, ref decimal itemRate, ref bool isPercent)
      => Server.AdvancedSurchargeLookup(originZone, destZone, multiPK, reverseZoneLookup, itemRate, isPercent);

    public object RateOrder(ref decimal orderId, ref string userName, ref int oldOrderType, ref bool clearOnly, bool a, bool b, bool c, bool d,
      DateTime e, bool f, bool g, bool h, bool i)
      => Server.RateOrder(orderId, userName, oldOrderType, clearOnly);
  }

  public class cxtTransClass
  {
    public bool SaveGenericTrans(Recordset rs1, Recordset rs2, Recordset rs3, Recordset rs4, Recordset rs5, Recordset rs6, Recordset rs7,
      Recordset rs8, Recordset rs9, Recordset rs10, Recordset rs11, Recordset rs12, Recordset rs13, Recordset rs14, Recordset rs15,
      string s1, string s2, string s3, string s4, string s5, string s6, string s7, string s8)
      => Server.Save(rs1, rs2, rs3, rs4, rs5, rs6, rs7, rs8, rs9, rs10, rs11, rs12, rs13, rs14, rs15);

    public bool SaveOrder(Recordset order, Recordset drivers, Recordset details, bool isNewOrder, object r5, object r6, Recordset orderUserData,
      object r8, Recordset orderParcels, object r10, object r11, object r12, object r13)
      => Server.Save(order, drivers, details, orderUserData, orderParcels);

    public object PostProcessNewOrder(decimal orderId) => Server.PostProcessNewOrder(orderId);
  }

  public class cxtNonTransClass
  {
    public int GenerateKey(string userName, cxtKeyType keyType, object options) => Server.GenerateKey(keyType);
    public object SaveRecordset(Recordset rs, object options) => Server.Save(rs);
  }

  public class cxtProfileClass
  {
    public Recordset GetProfile(object options) => Server.Select("tblProfile", "*", "", 0);
  }

  public class cxtAddressClass
  {
    public object ResolveAddressWithObject(string company, string address, string suite, string city, string state, string postalCode,
      string postalCodeExtension, object options, string reserved, bool flag)
      => Server.ResolveAddress(company, address, suite, city, state, postalCode, postalCodeExtension);
  }

  public class cxtDistanceClass
  {
    public object GetDistFromZips(string originZip, string originPlus4, string destinationZip, string destinationPlus4, cxtDistMethod distMethod,
      byte roundingBreak, cxtRoundingMethod roundingBelow, cxtRoundingMethod roundingAbove, object coordinates, double custId, long orderTypeId, DateTime when)
      => Server.GetDistFromZips(originZip, destinationZip, roundingBreak, roundingBelow, roundingAbove, coordinates);
  }

  public class cxtDispatchClass
  {
    // type: a VARIANT (the caller passes its own ConfirmationType enum)
    public object MailStatus(decimal orderId, string emailAddress, cxtEmailFormat format, object type, int fleetId, string reserved)
      => Server.MailStatus(orderId, emailAddress, format, type);
  }

  public class cxtOrderTypesClass
  {
    public object FetchTimeWindows(int orderType, int distance, int timeOffset, DateTime readyTimeFrom, DateTime dueTimeFrom, ref string strError,
      bool a, bool b, int custId, DateTime now)
      => Server.FetchTimeWindows(orderType, distance, timeOffset, readyTimeFrom, dueTimeFrom, ref strError);
  }

  public class cxtPermissionsClass
  {
    public string GetAllowedFleetsByUserID(string userId) => Server.GetAllowedFleets(userId);
  }
}
