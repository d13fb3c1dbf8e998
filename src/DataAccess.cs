/*
 * Wraps a remote tier of COM business components and exposes query, save, rating and
 * authentication helpers that return ADO recordsets, DataTables or plain values. Each Cxt*
 * property read releases the previous instance and builds a new one through GetBusinessObject.
 * GetBusinessObject resolves the host once through GetRemoteServer and caches it in a static field
 * shared by every instance. A typical method validates its input with SafeString, runs a stored
 * procedure or table query through CxtFetch, and converts the recordset with RecordSetToDataTable.
 * It then closes the recordset and frees the component in a finally block. Failures are logged
 * through _ErrorLog, then either rethrown or turned into an empty or default result, depending on
 * the method.
 */
using System;
using System.Data;
using ADODB;
using System.Runtime.InteropServices;
using System.Collections;
using System.EnterpriseServices;
using System.Reflection;
using System.Configuration;
using System.Security.Principal;
using System.IO;
using System.Threading;

using cxtbll;

namespace com.lordevan.Rows
{
  [CLSCompliant(false)]
  public class DataAccess : Utilities
  {
    /// <summary>
    /// Cached host name for the business tier, shared across all instances. An empty value means it
    /// has not been resolved yet. Once it is set, it is kept for the life of the process, so
    /// configuration changes are not picked up until restart.
    /// </summary>
    private static string remoteServer = "";
    /// <summary>
    /// Serializes the first resolution of remoteServer, so only one thread reads the settings and
    /// configuration file at a time.
    /// </summary>
    private static readonly object lockObj = new object();

    private ErrorLog<Utilities> _ErrorLog = new ErrorLog<Utilities>();

    /// <summary>
    /// Each of these fields holds the instance made by the latest read of the matching property, so
    /// that finally blocks and Dispose can release it. It stays null until the property is first
    /// read.
    /// </summary>
    private cxtbll.cxtAddressClass _CxtAddress = null;
    private cxtbll.cxtDispatchClass _CxtDispatch = null;
    private cxtbll.cxtDistanceClass _CxtDistance = null;
    private cxtbll.cxtFetchClass _CxtFetch = null;
    private cxtbll.cxtNonTransClass _CxtNonTransaction = null;
    private cxtbll.cxtOrderClass _CxtOrder = null;
    private cxtbll.cxtProfileClass _CxtProfile = null;
    private cxtbll.cxtTransClass _CxtTransaction = null;
    private cxtbll.cxtOrderTypesClass _CxtOrderTypes = null;
    private cxtbll.cxtPermissionsClass _CxtPermissions = null;

    /// <summary>
    /// Every read of this property, and of each Cxt* property below, creates a new component and
    /// releases the one made by the previous read. Two reads in one method therefore talk to two
    /// different instances.
    /// </summary>
    cxtbll.cxtAddressClass CxtAddress 
    {
      get 
      {
        _GetAddressObject();
        return _CxtAddress; 
      }
    }

    cxtbll.cxtDispatchClass CxtDispatch 
    {
      get 
      {
        _GetDispatchObject();
        return _CxtDispatch; 
      }
    }

    cxtbll.cxtDistanceClass CxtDistance 
    {
      get 
      {
        _GetDistanceObject();
        return _CxtDistance; 
      }
    }

    /// <summary>
    /// Protected, unlike most of its siblings, so derived classes can issue fetches through the
    /// same release-and-recreate path.
    /// </summary>
    protected cxtbll.cxtFetchClass CxtFetch 
    {
      get 
      {
        _GetFetchObject();
        return _CxtFetch; 
      }
    }

    cxtbll.cxtNonTransClass CxtNonTransaction 
    {
      get 
      {
        _GetNonTransactionObject();
        return _CxtNonTransaction; 
      }
    }

    cxtbll.cxtOrderClass CxtOrder 
    {
      get 
      {
        _GetOrderObject();
        return _CxtOrder; 
      }
    }

    protected cxtbll.cxtProfileClass CxtProfile 
    {
      get 
      {
        _GetProfileObject();
        return _CxtProfile; 
      }
    }

    cxtbll.cxtTransClass CxtTransaction 
    {
      get 
      {
        _GetTransactionObject();
        return _CxtTransaction; 
      }
    }

    cxtbll.cxtOrderTypesClass CxtOrderTypes
    {
      get
      {
        _GetOrderTypesObject();
        return _CxtOrderTypes;
      }
    } 

    protected cxtbll.cxtPermissionsClass CxtPermissions
    {
      get
      {
        _GetPermissionsObject();
        return _CxtPermissions;
      }
    }

    /// <summary>
    /// Releases whatever each cached field still references. FreeComObject ignores nulls, so
    /// components that were never requested are skipped.
    /// </summary>
    public void Dispose()
    {
      FreeComObject(_CxtAddress);
      FreeComObject(_CxtDispatch);
      FreeComObject(_CxtDistance);
      FreeComObject(_CxtFetch);
      FreeComObject(_CxtNonTransaction);
      FreeComObject(_CxtOrder);
      FreeComObject(_CxtProfile);
      FreeComObject(_CxtTransaction);
      FreeComObject(_CxtOrderTypes);
      FreeComObject(_CxtPermissions);
    }

    public DataAccess()
    {
    }

    /// <summary>
    /// Merge two strings of arguments together with a delimiter.
    /// </summary>
    /// <param name="original">The first string.</param>
    /// <param name="input">The second string.</param>
    /// <returns></returns>
    public string AppendArguments(string original, string input)
    {
      // Uses a comma and a space as the separator, which matches the way stored-procedure
      // parameter lists are joined elsewhere in this class.
      return this.AppendArguments(original, input, ", ");
    }

    /// <summary>
    /// Merge two strings of arguments together with a delimiter.
    /// </summary>
    /// <param name="original">The first string.</param>
    /// <param name="input">The second string.</param>
    /// <param name="separator">The delimiter.</param>
    /// <returns></returns>
    public string AppendArguments(string original, string input, string separator)
    {
      // Joins only the non-empty parts. For example, "a" and "b" give "a, b", "" and "b" give "b",
      // "a" and "" give "a", and two empty inputs give "". Emptiness is decided by IsStringEmpty
      // from the base class.
      if (!IsStringEmpty(original))
      {
        if (!IsStringEmpty(input))
        {
          return original + separator + input;
        }
        else
        {
          return original;
        }
      }
      else
      {
        if (!IsStringEmpty(input))
        {
          return input;
        }
        else
        {
          return "";
        }
      }
    }

    private static string EscapeSqlString(string value)
    {
      // Doubles each single quote so a value embedded between quotes stays one SQL literal, for
      // example O'Neil becomes O''Neil. A null input comes back as null.
      return (value == null) ? null : value.Replace("'", "''");
    }

    public Recordset DEPRECATED_FetchGenericRecordset(string tableName, string fieldList, string constraints)
    {
      // Defaults to a read-only lock, a maxRecords of 0 and no options.
      return DEPRECATED_FetchGenericRecordset(tableName, fieldList, constraints, LockTypeEnum.adLockReadOnly, 0, null);
    }

    public Recordset DEPRECATED_FetchGenericRecordset(string tableName, string fieldList, string constraints, LockTypeEnum lockType, int maxRecords, object options)
    {
      try
      {
        // Null arguments are replaced by empty strings before they cross into the COM call.
        return CxtFetch.DEPRECATED_FetchGenericRecordset(tableName ?? string.Empty, fieldList ?? string.Empty, constraints ?? string.Empty, lockType, maxRecords, options);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to fetch recordset: '" + tableName + "'; fields: '" + fieldList + "'; constraints: '" + constraints + "'.", ex);
        throw;
      }
      finally
      {
        // Releases the fetch component made by the CxtFetch read above. The recordset has already
        // been returned to the caller by then.
        FreeComObject(_CxtFetch);
      }
    }

    public DataSet FetchGenericDataSetSP(string storedProcedure, string parameters, int lockType, object options)
    {
      // Stays null unless the recordset comes back open, so a procedure that yields no rowset
      // makes this method return null rather than an empty DataSet.
      DataSet ds = null;

      Recordset rst = null;

      try
      {
        rst = DEPRECATED_FetchGenericRecordsetSP(storedProcedure, parameters, lockType, options);

        if (rst != null && rst.State == (int)ADODB.ObjectStateEnum.adStateOpen)
        {
          ds = new DataSet();

          System.Data.OleDb.OleDbDataAdapter adpt = new System.Data.OleDb.OleDbDataAdapter();

          ds.Clear();

          // OleDbDataAdapter.Fill can only read an ADO recordset that is a COM object. Any other
          // Recordset implementation is copied field by field into a table with the same name.
          if (Marshal.IsComObject(rst))
          {
            adpt.Fill(ds, rst, "cxtTable");
          }
          else
          {
            ds.Tables.Add(_CopyRecordsetToTable(rst, new DataTable("cxtTable")));
          }
        }
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to fetch " + storedProcedure + ".", ex);
        throw;
      }

      return ds;
    }

    public DataTable FetchGenericDataTableSP(string storedProcedure, string parameters)
    {
      // Defaults to a read-only lock, passed as an int and converted back to the enum by the int
      // overload.
      return FetchGenericDataTableSP(storedProcedure, parameters, (int)LockTypeEnum.adLockReadOnly);
    }

    public DataTable FetchGenericDataTableSP(string storedProcedure, string parameters, int lockType)
    {
      return FetchGenericDataTableSP(storedProcedure, parameters, lockType, null);
    }

    public DataTable FetchGenericDataTableSP(string storedProcedure, string parameters, int lockType, object options)
    {
      Recordset rst;

      // The fetch runs before the try, so a failing fetch propagates with nothing to close. Once a
      // recordset exists, the finally block closes it even when the conversion fails.
      rst = DEPRECATED_FetchGenericRecordsetSP(storedProcedure, parameters, lockType, options);

      try
      {
        return (RecordSetToDataTable(rst));
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
        }
      }
    }

    public Recordset DEPRECATED_FetchGenericRecordsetSP(string storedProcedure, string parameters)
    {
      return DEPRECATED_FetchGenericRecordsetSP(storedProcedure, parameters, LockTypeEnum.adLockReadOnly);
    }

    public Recordset DEPRECATED_FetchGenericRecordsetSP(string storedProcedure, string parameters, LockTypeEnum lockType)
    {
      return DEPRECATED_FetchGenericRecordsetSP(storedProcedure, parameters, lockType, null);
    }

    /// <summary>
    /// Accepts the lock type as an int so that callers using ADO's numeric constants can reach the
    /// enum-typed overload.
    /// </summary>
    public Recordset DEPRECATED_FetchGenericRecordsetSP(string storedProcedure, string parameters, int lockType, object options)
    {
      LockTypeEnum _locktypeEnum;

      try
      {
        _locktypeEnum = (LockTypeEnum)lockType;
      }
      catch
      {
        throw new Exception("Lock Type invalid");
      }

      return DEPRECATED_FetchGenericRecordsetSP(storedProcedure, parameters, _locktypeEnum, options);
    }

    /// <summary>
    /// All stored-procedure helpers in this class end up here. Null names and parameters become
    /// empty strings, failures are logged with the procedure name and parameters and then rethrown,
    /// and the fetch component is released whether or not the call succeeds.
    /// </summary>
    public Recordset DEPRECATED_FetchGenericRecordsetSP(string storedProcedure, string parameters, LockTypeEnum lockType, object options)
    {
      try
      {
        return CxtFetch.DEPRECATED_FetchGenericRecordsetSP(storedProcedure ?? string.Empty, parameters ?? string.Empty, lockType, options);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to execute stored procedure: '" + storedProcedure + "' with parameters: '" + parameters + "'.", ex);
        throw;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }
    }

    public string GetServerTime()
    {
      Recordset rst = null;
      // Stays "" when the procedure returns no row or any step fails. Errors here are logged and
      // not rethrown.
      string result = "";

      try
      {
        rst = DEPRECATED_FetchGenericRecordsetSP("spGetServerTime", "", (int)ADODB.LockTypeEnum.adLockReadOnly, null);

        // BOF and EOF are both false only when the recordset is positioned on a real row.
        if (!rst.BOF && !rst.EOF)
        {
          result = rst.Fields["ServerTime"].Value.ToString();
        }
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve server time.", ex);
      }
      finally
      {
        if(rst != null)
        {
          rst.Close();
        }

        rst = null;

        FreeComObject(_CxtFetch);
      }

      return result;
    }

    public DataTable GetCustomers(string customerId)
    {
      Recordset rst = null;
      DataTable dt = new DataTable();

      // SafeString validates the raw input and holds the encoded value, which is then used in the
      // query.
      SafeString id = new SafeString();

      try
      {
        id.EncodeNumeric(customerId, 9);
      }
      catch (UnvalidatedInputException e)
      {
        // Input that fails validation returns an empty table without contacting the database.
        return (dt);
      }


      // An id that encodes to an empty string also skips the query, and the method returns an
      // empty table.
      if (!IsStringEmpty(id.ToString()))
      {
        try
        {
          // The encoded id is the whole parameter string, so the procedure receives it as a
          // positional argument rather than a named one.
          rst = DEPRECATED_FetchGenericRecordsetSP("spGetCustomerWSurchargeChart", id.ToString(), (int)ADODB.LockTypeEnum.adLockReadOnly, null);

          dt = RecordSetToDataTable(rst);
        }
        catch (Exception ex)
        {
          _ErrorLog.LogError("Unable to retrieve customer information.", ex);
        }
        finally
        {
          if (rst != null)
          {
            rst.Close();
          }

          rst = null;

          FreeComObject(_CxtFetch);
        }
      }

      return dt;
    }

    public DataTable GetInternetUsers(string userId)
    {
      Recordset rst = null;
      DataTable dt = new DataTable();

      SafeString id = new SafeString();

      try
      {
        id.EncodeUsername(userId);
      }
      catch (UnvalidatedInputException e)
      {
        return (dt);
      }

      try
      {
        // Requests summary-level detail for the user id with a read-only lock. A null return or a
        // conversion failure leaves dt as an empty table or whatever RecordSetToDataTable
        // produced.
        rst = CxtFetch.FetchInetUsers(id.ToString(), "", cxtDetailLevel.cxtDetailLevel_Summary, LockTypeEnum.adLockReadOnly, null);

        dt = RecordSetToDataTable(rst);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve Internet users.", ex);
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
        }

        rst = null;

        FreeComObject(_CxtFetch);
      }

      return dt;
    }

    /// <summary>
    /// Returns the allowed-fleets string from the permissions component, or "" when the user id
    /// fails validation or the call fails.
    /// </summary>
    public string GetPermittedFleets(string userId)
    {
      SafeString id = new SafeString();
      string result = "";

      try
      {
        id.EncodeUsername(userId);
      }
      catch (UnvalidatedInputException)
      {
        return (result);
      }

      try
      {
        result = CxtPermissions.GetAllowedFleetsByUserID(id.ToString());
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve users fleets.", ex);
      }
      finally
      {
        FreeComObject(_CxtPermissions);
      }

      return result;
    }

    public string[] GetCoordinates(string addressPointId)
    {
      Recordset rst = null;
      SafeString id = new SafeString();

      // Element 0 receives the latitude and element 1 the longitude. Both stay null when the input
      // is invalid, no row matches or the query fails.
      string[] results = new string[2];

      try
      {
        id.EncodeNumeric(addressPointId, 8);
      }
      catch (UnvalidatedInputException)
      {
        return (results);
      }

      if (IsStringEmpty(id.ToString()))
      {
        return (results);
      }

      try
      {
        // The query is capped at one row, and the encoded id is placed between quotes in the
        // constraint.
        rst = CxtFetch.DEPRECATED_FetchGenericRecordset("tblAddressPoints", "Lat, Lon", "PointID='" + id.ToString() + "'", ADODB.LockTypeEnum.adLockReadOnly, 1, null);

        if (!rst.BOF && !rst.EOF)
        {
          results[0] = rst.Fields["Lat"].Value.ToString();
          results[1] = rst.Fields["Lon"].Value.ToString();
        }
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve customer information.", ex);
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
        }

        rst = null;

        FreeComObject(_CxtFetch);
      }

      return results;
    }

    public string GetDateConstraints(string beginDate, string endDate)
    {
      string constraint = "";

      // Each valid date adds one named parameter. With both dates valid, the result is "@BeginDate
      // = 'x', @EndDate = 'y'". With only the end date valid, it is just "@EndDate = 'y'". With
      // neither, it is "". Validity is decided by IsDate from the base class.
      if (IsDate(beginDate))
      {
        constraint = AppendArguments(constraint, "@BeginDate = '" + beginDate + "'");
      }

      if (IsDate(endDate))
      {
        constraint = AppendArguments(constraint, "@EndDate = '" + endDate + "'");
      }

      return constraint;
    }

    public void FreeComObject(object instance)
    {
      // Each release step has its own try, so a failure in one does not skip the rest. For
      // example, the ServicedComponent cast throws for a component that is not one, and that
      // exception is ignored.
      try
      {
        if (instance != null)
        {
          try
          {
            Marshal.ReleaseComObject(instance);
          }
          catch (Exception)
          { }

          try
          {
            // FinalReleaseComObject drops the runtime wrapper's reference count to zero, after the
            // single decrement made just above.
            Marshal.FinalReleaseComObject(instance);
          }
          catch (Exception)
          { }

          try
          {
            ServicedComponent.DisposeObject((ServicedComponent) instance);
          }
          catch (Exception)
          { }

          try
          {
            // Clears only the local parameter. The caller's field still references the released
            // wrapper until the next property read replaces it.
            instance = null;
          }
          catch (Exception)
          { }

          try
          {
            // Forces a full collection and then blocks until finalizers finish, so that released
            // wrappers are finalized now. This makes every FreeComObject call on a non-null
            // instance costly.
            GC.Collect();
          }
          catch (Exception)
          { }

          try
          {
            GC.WaitForPendingFinalizers();
          }
          catch (Exception)
          { }
        }
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to free instance of COM object.", ex);
      }
    }

    private T GetBusinessObject<T>(string className)
    {
      // Logs failures by default.
      return GetBusinessObject<T>(className, true);
    }

    private static string GetRemoteServer()
    {
      // Fast path without the lock once a host is cached. The lock block checks again, so two
      // threads that both miss the cache do not resolve it twice.
      if (!String.IsNullOrEmpty(remoteServer))
      {
        return remoteServer;
      }

      lock (lockObj)
      {
        if (String.IsNullOrEmpty(remoteServer))
        {
          // An explicit RemoteServer app setting takes precedence over every other source.
          string remoteServerSetting = ConfigurationManager.AppSettings["RemoteServer"];

          if (!String.IsNullOrEmpty(remoteServerSetting))
          {
            remoteServer = remoteServerSetting;
            return remoteServer;
          }

          // Splits the current Windows account name on hyphens. An account such as DOMAIN\svc-ABC
          // gives two parts, and "ABC" becomes the instance name.
          string[] windowsIdentityNameArr = WindowsIdentity.GetCurrent().Name.Split('-');

          try
          {
            string azureFilePath = @"C:\ProgramData\Connexion\Configuration\Azure.config";
            // A configuration file in the working directory overrides the fixed path above.
            string fileInCurrentDirectory = Path.Combine(Directory.GetCurrentDirectory(), "Azure.config");
            if (File.Exists(fileInCurrentDirectory))
            {
              azureFilePath = fileInCurrentDirectory;
            }

            string instanceName;
            // Only exactly one hyphen yields a named instance. Names with no hyphen or with
            // several hyphens fall back to "GEN".
            if (windowsIdentityNameArr.Length == 2)
            {
              instanceName = windowsIdentityNameArr[1];
            }
            else
            {
              instanceName = "GEN";
            }

            var utility = new LordeVan.Utilities.CloudUtils.AzureUtilities();

            utility.LoadConfig(azureFilePath);

            // Looks up the instance's entry in the loaded configuration. If its middleTier is null
            // or empty, the cache stays empty, and the next call resolves it again.
            var instanceConfig = utility.config.instanceInfo[instanceName];
            if (instanceConfig != null)
            {
              remoteServer = instanceConfig.middleTier;
              return remoteServer;
            }
          }
          catch
          {
            // do nothing, fallback to localhost
          }

          // Any failure while reading the file or the instance entry ends here, and the host
          // becomes the local machine.
          remoteServer = "127.0.0.1";
        }

        return remoteServer;
      }
    }

    private T GetBusinessObject<T>(string className, bool logError)
    {
      // Resolved before the try, so the host name is available for the error messages below.
      string server = GetRemoteServer();

      try
      {
        // A class that is not a COM class (the stand-in middle tier) is created directly
        if (!typeof(T).IsCOMObject)
        {
          return Activator.CreateInstance<T>();
        }

        // GetType with server name specified
        var t = Type.GetTypeFromProgID(className, server, false);

        // Create object from newly aquired COM instance
        object instance = Activator.CreateInstance(t);

        // Wraps the untyped COM object in the requested interop class, so callers can use its
        // typed members.
        return (T)Marshal.CreateWrapperOfType(instance, typeof(T));
      }
      catch (Exception ex)
      {
        if (logError)
        {
          // Logged as fatal because none of the callers can proceed without the component. The
          // exception is still thrown when logging is turned off.
          _ErrorLog.LogFatal("Unable to allocate " + className + " object from cxtbll (" + server + ")", ex);
        }
        throw new CxtException("Unable to allocate " + className + " object from cxtbll (" + server + ")", ex);
      }
    }

    private cxtbll.cxtAddressClass _GetAddressObject()
    {
      // Releases the previous instance before replacing it, so each property read keeps at most
      // one live instance per field. Every _Get*Object method below follows this same pattern,
      // each with its own ProgID.
      FreeComObject(_CxtAddress);

      _CxtAddress = GetBusinessObject<cxtbll.cxtAddressClass>("cxtbll.cxtAddress");

      return (_CxtAddress);
    }

    private cxtbll.cxtDispatchClass _GetDispatchObject()
    {
      FreeComObject(_CxtDispatch);

      _CxtDispatch = GetBusinessObject<cxtbll.cxtDispatchClass>("cxtbll.cxtDispatch");

      return (_CxtDispatch);
    }

    private cxtbll.cxtDistanceClass _GetDistanceObject()
    {
      FreeComObject(_CxtDistance);

      _CxtDistance = GetBusinessObject<cxtbll.cxtDistanceClass>("cxtbll.cxtDistance");

      return (_CxtDistance);
    }

    private cxtbll.cxtFetchClass _GetFetchObject()
    {
      FreeComObject(_CxtFetch);

      _CxtFetch = GetBusinessObject<cxtbll.cxtFetchClass>("cxtbll.cxtFetch");

      return (_CxtFetch);
    }

    private cxtbll.cxtNonTransClass _GetNonTransactionObject()
    {
      FreeComObject(_CxtNonTransaction);

      _CxtNonTransaction = GetBusinessObject<cxtbll.cxtNonTransClass>("cxtbll.cxtNonTrans");

      return (_CxtNonTransaction);
    }

    private cxtbll.cxtOrderClass _GetOrderObject()
    {
      FreeComObject(_CxtOrder);

      _CxtOrder = GetBusinessObject<cxtbll.cxtOrderClass>("cxtbll.cxtOrder");


      return (_CxtOrder);
    }

    private cxtbll.cxtProfileClass _GetProfileObject()
    {
      FreeComObject(_CxtProfile);

      _CxtProfile = GetBusinessObject<cxtbll.cxtProfileClass>("cxtbll.cxtProfile");

      return (_CxtProfile);
    }

    private cxtbll.cxtTransClass _GetTransactionObject()
    {
      FreeComObject(_CxtTransaction);

      _CxtTransaction = GetBusinessObject<cxtbll.cxtTransClass>("cxtbll.cxtTrans");

      return (_CxtTransaction);
    }

    private cxtbll.cxtOrderTypesClass _GetOrderTypesObject()
    { 
      FreeComObject(_CxtOrderTypes);
      
      _CxtOrderTypes = GetBusinessObject<cxtbll.cxtOrderTypesClass>("cxtbll.cxtOrderTypes");

      return _CxtOrderTypes;
    }

    private cxtbll.cxtPermissionsClass _GetPermissionsObject()
    {
      FreeComObject(_CxtPermissions);

      _CxtPermissions = GetBusinessObject<cxtbll.cxtPermissionsClass>("cxtbll.cxtPermissions");

      return _CxtPermissions;
    }



    public DataTable GetOrderParcels(string trackingNumber)
    {
      Recordset rst = null;
      DataTable dt = new DataTable();
      SafeString id = new SafeString();

      try
      {
        // The order number is encoded as a numeric value and then embedded as the quoted @OrderID
        // parameter. The fetch component is not released in this method's finally block.
        id.EncodeNumeric(trackingNumber, 8);
      }
      catch (UnvalidatedInputException)
      {
        return (dt);
      }

      if (!IsStringEmpty(id.ToString()))
      {
        try
        {
          rst = DEPRECATED_FetchGenericRecordsetSP("spGetOrderParcels", "@OrderID='" + id.ToString() + "'", (int)ADODB.LockTypeEnum.adLockReadOnly, null);

          dt = RecordSetToDataTable(rst);
        }
        catch (Exception ex)
        {
          _ErrorLog.LogError("Unable to retrieve parcels for order: " + id.ToString() + ".", ex);
        }
        finally
        {
          if (rst != null)
          {
            rst.Close();
          }

          rst = null;
        }
      }

      return dt;
    }

    //Read from tblOrderParcelAssigned
    //<param name="parcelId">Filter by ParcelID column</param>
    public DataTable GetOrderParcelScanHistory(string parcelId)
    {
      // Reads up to 100 scan rows for the parcel directly from the table. Unlike GetOrderParcels,
      // an id that encodes to an empty string is still queried.
      Recordset rst = null;
      DataTable dt = new DataTable();
      SafeString id = new SafeString();

      try
      {
        id.EncodeNumeric(parcelId, 8);
      }
      catch (UnvalidatedInputException)
      {
        return (dt);
      }
      try
      {
        rst = CxtFetch.DEPRECATED_FetchGenericRecordset("tblOrderParcelAssigned", "ParcelID, ScannedWhen", "ParcelID='" + id.ToString() + "'", ADODB.LockTypeEnum.adLockReadOnly, 100, null);

        dt = RecordSetToDataTable(rst);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve parcel scan history for ParcelID: " + id.ToString() + ".", ex);
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
        }

        rst = null;

        FreeComObject(_CxtFetch);
      }

      return dt;
    }

    public DataTable GetPackageId(string trackingNumber)
    {
      // Delegates with empty begin and end dates, so any date bounds depend on how
      // GetDateConstraints treats empty strings.
      DataTable dt = this.GetPackageIdBetweenDates(trackingNumber, "", "");

      dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
      return dt;
    }

    public DataTable GetPackageIdBetweenDates(string trackingNumber, string beginDate, string endDate)
    {
      Recordset rst = null;
      DataTable dt = new DataTable();
      SafeString validatedTrackingNumber = new SafeString();

      try
      {
        validatedTrackingNumber.EncodeNumeric(trackingNumber, 25);
      }
      catch (UnvalidatedInputException)
      {
        return (dt);
      }

      try
      {
        // Builds a parameter list such as @Search='12345' and appends any date constraints, for
        // example "@Search='12345', @BeginDate = 'x'". The SafeString is turned into text by the
        // string concatenation.
        rst = DEPRECATED_FetchGenericRecordsetSP("spWeb7GetPKID", AppendArguments("@Search='" + validatedTrackingNumber + "'", GetDateConstraints(beginDate, endDate)), (int)ADODB.LockTypeEnum.adLockReadOnly, null);

        dt = RecordSetToDataTable(rst);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to search for tracking number: " + validatedTrackingNumber + ".", ex);
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
        }

        rst = null;

        FreeComObject(_CxtFetch);
      }

      return dt;
    }

    /// <summary>
    /// Reports false for a recordset with no current row, even if the field exists in its schema.
    /// Names are compared with ordinal, case-sensitive string equality.
    /// </summary>
    [CLSCompliant(false)]
    public bool FieldExists(_Recordset data, string testField)
    {
      if ((data == null) || data.BOF || data.EOF)
      {
        return false;
      }

      for (int i = 0; i < data.Fields.Count; i++)
      {
        if (data.Fields[i].Name.ToString() == testField)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Counts recordset fields that match any requested name and needs that count to equal the
    /// collection size. A duplicate name therefore fails: {"A","A"} against field A counts 1 and
    /// compares it with 2. An empty collection on a non-empty recordset returns true.
    /// </summary>
    [CLSCompliant(false)]
    public bool FieldExists(_Recordset data, ICollection testFields)
    {
      long numMatches = 0;

      if ((data == null) || data.BOF || data.EOF)
      {
        return false;
      }

      for (int i = 0; i < data.Fields.Count; i++)
      {
        foreach (string s in testFields)
        {
          if (data.Fields[i].Name.ToString() == s)
          {
            numMatches++;
            break;
          }
        }
      }

      return (testFields.Count == numMatches);
    }

    public bool FieldExists(DataTable dt, string testField)
    {
      // A table with no columns reports false before any lookup. DataColumnCollection.Contains
      // matches names case-insensitively, unlike the recordset overloads.
      if ((dt == null) || (dt.Columns.Count == 0))
      {
        return false;
      }
      else
      {
        return dt.Columns.Contains(testField);
      }
    }

    public bool FieldExists(DataTable dt, ICollection testFields)
    {
      long numMatches = 0;

      if ((dt == null) || (dt.Columns.Count == 0))
      {
        return false;
      }

      // Counts once per requested name, so duplicates pass here: {"A","A"} against column A counts
      // 2 and compares it with 2. This differs from the recordset overload.
      foreach (string s in testFields)
      {
        if (dt.Columns.Contains(s))
        {
          numMatches++;
        }
      }

      return (testFields.Count == numMatches);
    }

    public DataTable RecordSetToDataTable(Recordset rs)
    {
      DataTable result = null;

      System.Data.OleDb.OleDbDataAdapter dta = null;

      try
      {
        // The table is created before anything can fail, so every error path returns an empty or
        // partly filled table rather than null. A null recordset makes IsComObject throw, which is
        // logged, and an empty table is returned.
        result = new DataTable();

        dta = new System.Data.OleDb.OleDbDataAdapter();

        if (Marshal.IsComObject(rs))
        {
          dta.Fill(result, rs);
        }
        else
        {
          _CopyRecordsetToTable(rs, result);
        }

        // Sets the invariant culture so that sorting and expression evaluation on the table do not
        // depend on the server's locale.
        result.Locale = System.Globalization.CultureInfo.InvariantCulture;
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to convert Recordset to DataTable.", ex);
      }
      finally
      {
        if(dta != null)
        {
          dta.Dispose();
        }
      }

      return (result);
    }

    /// <summary>
    /// Copies a recordset that is not a COM object into the table through its own ADO members, as
    /// OleDbDataAdapter.Fill does: a column per field, and the rows from the current one to EOF.
    /// </summary>
    private static DataTable _CopyRecordsetToTable(Recordset rs, DataTable table)
    {
      for (int i = 0; i < rs.Fields.Count; i++)
      {
        // Every column is typed as object, so values keep the runtime types the provider returned.
        // A repeated field name makes Columns.Add throw.
        table.Columns.Add(rs.Fields[i].Name, typeof(object));
      }

      // Copying advances the recordset to EOF, so reading it again requires a MoveFirst.
      for (; !rs.EOF; rs.MoveNext())
      {
        object[] values = new object[rs.Fields.Count];
        for (int i = 0; i < values.Length; i++)
        {
          values[i] = rs.Fields[i].Value;
        }
        table.Rows.Add(values);
      }

      // Marks the copied rows as Unchanged, as Fill does, so they do not appear as pending
      // inserts.
      table.AcceptChanges();
      return table;
    }

    public Recordset FetchAllInternetUsers()
    {
      Recordset rst = null;

      try
      {
        // Returns at most 30 users whose hashed password is not empty. The result is null if the
        // fetch fails, because the error is logged and not rethrown.
        rst = CxtFetch.DEPRECATED_FetchGenericRecordset("tblInetUsers", "*", "HashedPassword <> ''", LockTypeEnum.adLockReadOnly, 30, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve Internet users.", ex);
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

      return (rst);
    }

    public DataTable FetchAllInternetUsersDataTable()
    {
      return (RecordSetToDataTable(FetchAllInternetUsers()));
    }

    public Recordset FetchSession(SafeString safeUserName, SafeString safeAuthenticationToken, LockTypeEnum lockType)
    {
      Recordset rst = null;

      try
      {
        // Looks sessions up by user id alone, with the token parameter passed as SQL NULL.
        // Failures are logged and rethrown.
        rst = DEPRECATED_FetchGenericRecordsetSP("spGetInetSessions", "@UserID='" + safeUserName.ToString() + "', @AuthToken=NULL", lockType, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to locate session for User: " + safeUserName.ToString() + ".", ex);
        throw ex;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

      return (rst);
    }

    public Recordset FetchSession(SafeString safeUserName, SafeString safeAuthenticationToken)
    {
      return FetchSession(safeUserName, safeAuthenticationToken, LockTypeEnum.adLockReadOnly);
    }

    public DataTable FetchSessionDataTable(SafeString safeUserName, SafeString safeAuthenticationToken)
    {
      return (RecordSetToDataTable(FetchSession(safeUserName, safeAuthenticationToken)));
    }

    public Recordset FetchSession(string userName, string authenticationToken)
    {
      SafeString safeUserName = new SafeString();
      SafeString safeAuthenticationToken = new SafeString();

      // Validation errors from the encoders propagate unchanged here, unlike GetSafeUserName,
      // which wraps them in AuthenticationFailedException.
      safeUserName.EncodeUsername(userName);
      safeAuthenticationToken.EncodeAuthenticationToken(authenticationToken);

      return FetchSession(safeUserName, safeAuthenticationToken);
    }

    public DataTable FetchSessionDataTable(string userName, string authenticationToken)
    {
      SafeString safeUserName = new SafeString();
      SafeString safeAuthenticationToken = new SafeString();

      safeUserName.EncodeUsername(userName);
      safeAuthenticationToken.EncodeAuthenticationToken(authenticationToken);
      return FetchSessionDataTable(safeUserName, safeAuthenticationToken);
    }

    public DefaultRateCharts FetchDefaultRateCharts()
    {
      DefaultRateCharts results = new DefaultRateCharts();
      Recordset rst = null;

      string[] reqFields = { "BaseChartID", "ItemChartID", "SurchargeChartID" };

      try
      {
        // A failed fetch is only logged. rst then stays null, and VerifySingleResult below throws
        // AuthenticationFailedException.
        rst = DEPRECATED_FetchGenericRecordsetSP("spGetDefaultRateCharts", "", (int)LockTypeEnum.adLockReadOnly, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve default rate charts.", ex);
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

      // Throws unless exactly one row came back, so the field reads below act on a single current
      // row.
      VerifySingleResult(rst);

      // All three chart ids must be present. Each one is converted to int, and a DBNull value
      // makes Convert.ToInt32 throw.
      if (FieldExists(rst, reqFields))
      {
        results.ItemRateChart = System.Convert.ToInt32(rst.Fields["ItemChartID"].Value);
        results.RateChart = System.Convert.ToInt32(rst.Fields["BaseChartID"].Value);
        results.SurchargeRateChart = System.Convert.ToInt32(rst.Fields["SurchargeChartID"].Value);

        if (rst != null)
        {
          rst.Close();
          rst = null;
        }

        return results;
      }
      else
      {
        if (rst != null)
        {
          rst.Close();
          rst = null;
        }

        _ErrorLog.LogFatal("Default Rate Charts do not exist in the database.");
        throw new DatabaseFormatException("Default Rate Charts do not exist in the database");
      }
    }

    public bool VerifySingleResult(Recordset rs)
    {
      // Never returns false. An empty or null result throws AuthenticationFailedException, and
      // more than one row throws DatabaseFormatException.
      if (rs == null)
      {
        throw new AuthenticationFailedException("No results returned");
      }

      if (rs.BOF && rs.EOF)
      {
        throw new AuthenticationFailedException("No results returned");
      }

      if (rs.RecordCount > 1)
      {
        throw new DatabaseFormatException("Too many results returned");
      }

      return true;
    }

    public bool VerifySingleResult(DataTable dt)
    {
      // A null table is a caller error and gets an argument exception. Otherwise it follows the
      // same rules as the recordset overload.
      if(dt == null)
      {
        throw new ArgumentNullException();
      }

      if (dt.Rows.Count == 0)
      {
        throw new AuthenticationFailedException("No results returned");
      }

      if (dt.Rows.Count > 1)
      {
        throw new DatabaseFormatException("Too many results returned");
      }

      return true;
    }

    public SafeString GetSafeUserName(string userName)
    {
      SafeString safeUserName = new SafeString();

      // Turns any validation failure into an authentication failure, so login paths can treat bad
      // input and bad credentials the same way.
      try
      {
        safeUserName.EncodeUsername(userName);
      }
      catch (UnvalidatedInputException e)
      {
        throw new AuthenticationFailedException("Unable to validate UserName: " + userName, e);
      }

      // Input that passes validation but encodes to nothing is also rejected.
      if (IsStringEmpty(safeUserName.ToString()))
      {
        throw new AuthenticationFailedException("UserName is not specified");
      }

      return safeUserName;
    }
    public SafeString GetSafeAuthenticationToken(string authenticationToken)
    {
      SafeString safeAuthenticationToken = new SafeString();

      try
      {
        // Applies the same rules as GetSafeUserName, but for the authentication token format.
        safeAuthenticationToken.EncodeAuthenticationToken(authenticationToken);
      }
      catch (UnvalidatedInputException e)
      {
        throw new AuthenticationFailedException("Unable to validate AuthenticationToken: " + authenticationToken, e);
      }

      if (IsStringEmpty(safeAuthenticationToken.ToString()))
      {
        throw new AuthenticationFailedException("AuthenticationToken is not specified");
      }

      return safeAuthenticationToken;
    }

    public SafeString GetSafeAuthenticationToken(DataTable dt)
    {
      SafeString result = new SafeString();
      string enteredAuthenticationToken;

      // Reads only the first row. A table with no rows makes Rows[0] throw, so callers should
      // check with VerifySingleResult first. A DBNull cell becomes "" before it is encoded.
      if (dt.Columns.Contains("AuthenticationToken"))
      {
        enteredAuthenticationToken = dt.Rows[0]["AuthenticationToken"].ToString();

        try
        {
          result.EncodeAuthenticationToken(enteredAuthenticationToken);
        }
        catch (UnvalidatedInputException e)
        {
          _ErrorLog.LogFatal("AuthenticationToken stored in database does not validate.", e);
          throw new DatabaseFormatException("AuthenticationToken stored in database does not validate: " + enteredAuthenticationToken, e);
        }

      }
      else
      {
        throw new DatabaseFormatException("AuthenticationToken does not exist in returned query");
      }

      return result;
    }

    public SafeString GetSafeCustomerId(DataTable dt)
    {
      // This is the only DataTable reader here that checks for a null table. The others fail on
      // dt.Columns instead.
      if(dt == null)
      {
        throw new ArgumentNullException();
      }

      SafeString result = new SafeString();
      string enteredCustomerId;

      if (dt.Columns.Contains("CustID"))
      {
        enteredCustomerId = dt.Rows[0]["CustID"].ToString();

        try
        {
          result.EncodeCustomerId(enteredCustomerId);
        }
        catch (UnvalidatedInputException e)
        {
          _ErrorLog.LogFatal("CustID stored in database does not validate: " + enteredCustomerId, e);
          throw new DatabaseFormatException("CustID stored in database does not validate: " + enteredCustomerId, e);
        }
      }
      else
      {
        _ErrorLog.LogFatal("CustID does not exist in query results");
        throw new DatabaseFormatException("CustID does not exist in query results");
      }

      return result;
    }

    public SafeString GetSafeHashedPassword(DataTable dt)
    {
      SafeString result = new SafeString();
      string enteredHashedPassword;

      // A stored hash that fails validation is logged as fatal and reported as a database format
      // problem, not as an authentication failure.
      if (dt.Columns.Contains("HashedPassword"))
      {
        enteredHashedPassword = dt.Rows[0]["HashedPassword"].ToString();

        try
        {
          result.EncodeHashedPassword(enteredHashedPassword);
        }
        catch (UnvalidatedInputException e)
        {
          _ErrorLog.LogFatal("HashedPassword returned does not validate.", e);
          throw new DatabaseFormatException("HashedPassword returned does not validate: " + enteredHashedPassword, e);
        }
      }
      else
      {
        _ErrorLog.LogFatal("HashedPassword does not exist in query results.");
        throw new DatabaseFormatException("HashedPassword does not exist in query results.");
      }

      return result;
    }

    public SafeString GetSafeServerToken(string serverToken)
    {
      SafeString safeServerToken = new SafeString();

      try
      {
        // Same pattern as GetSafeAuthenticationToken, using the server-token encoder.
        safeServerToken.EncodeServerToken(serverToken);
      }
      catch (UnvalidatedInputException e)
      {
        throw new AuthenticationFailedException("Unable to validate ServerToken: " + serverToken, e);
      }

      if (IsStringEmpty(safeServerToken.ToString()))
      {
        throw new AuthenticationFailedException("ServerToken is not specified");
      }

      return safeServerToken;
    }

    public SafeString GetSafeServerToken(DataTable dt)
    {
      SafeString result = new SafeString();
      string enteredServerToken;

      // Unlike the customer id and hashed password readers, the server token and user id readers
      // throw without logging first.
      if (dt.Columns.Contains("ServerToken"))
      {
        enteredServerToken = dt.Rows[0]["ServerToken"].ToString();

        try
        {
          result.EncodeServerToken(enteredServerToken);
        }
        catch (UnvalidatedInputException e)
        {
          throw new DatabaseFormatException("ServerToken returned does not validate: " + enteredServerToken, e);
        }
      }
      else
      {
        throw new DatabaseFormatException("ServerToken does not exist in returned query");
      }

      return result;
    }

    public SafeString GetSafeUserName(DataTable dt)
    {
      SafeString result = new SafeString();
      string enteredUserId;

      if (dt.Columns.Contains("UserID"))
      {
        enteredUserId = dt.Rows[0]["UserID"].ToString();

        try
        {
          result.EncodeUsername(enteredUserId);
        }
        catch (UnvalidatedInputException e)
        {
          throw new DatabaseFormatException("UserID returned does not validate: " + enteredUserId, e);
        }
      }
      else
      {
        throw new DatabaseFormatException("UserID does not exist in returned query");
      }

      return result;
    }

    /// <summary>
    /// Used to save a transaction that includes one or more 
    /// Recordset objects that were returned from DEPRECATED_FetchGenericRecordsetSP or 
    /// CxtFetch.DEPRECATED_FetchGenericRecordsetSP 
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    public bool SaveTransaction(params Recordset[] list)
    {
      int index = 0;
      try
      {
        // Arguments are evaluated left to right, so list[0] fills the first slot and index
        // advances once per filled slot. With two recordsets, slots 1 and 2 are filled and slots 3
        // to 15 are null. Anything past the fifteenth recordset is not passed, and the last eight
        // slots are always null.
        return CxtTransaction.SaveGenericTrans(
          ((list.Length >= (index+1)) ? list[index++] : null), 
          ((list.Length >= (index+1)) ? list[index++] : null), 
          ((list.Length >= (index+1)) ? list[index++] : null), 
          ((list.Length >= (index+1)) ? list[index++] : null), 
          ((list.Length >= (index+1)) ? list[index++] : null), 
          ((list.Length >= (index+1)) ? list[index++] : null),
          ((list.Length >= (index+1)) ? list[index++] : null),
          ((list.Length >= (index+1)) ? list[index++] : null),
          ((list.Length >= (index+1)) ? list[index++] : null),
          ((list.Length >= (index+1)) ? list[index++] : null),
          ((list.Length >= (index+1)) ? list[index++] : null),
          ((list.Length >= (index+1)) ? list[index++] : null),
          ((list.Length >= (index+1)) ? list[index++] : null),
          ((list.Length >= (index+1)) ? list[index++] : null),
          ((list.Length >= (index+1)) ? list[index++] : null),
          null,
          null,
          null,
          null,
          null,
          null,
          null,
          null);
      }
      catch (Exception e)
      {
        _ErrorLog.LogError("Unable to commit changes to the database.", e);
        // Every failure, including one from a null list, is logged and rethrown as CxtException,
        // with the original exception as the inner exception.
        throw new CxtException("Unable to commit changes to the database", e);
      }
      finally
      {
        FreeComObject(_CxtTransaction);
      }
    }

    /// <summary>
    /// Each CxtProfile read creates a new component, so the second call runs on a fresh instance.
    /// Only that second call's exceptions reach the caller.
    /// </summary>
    [CLSCompliant(false)]
    public Recordset GetProfile()
    {
      try
      {
        // Load the profile instance - maintain form loading after database connectivity issues
        CxtProfile.GetProfile(null);
      }
      catch(Exception e)
      {
        e.ToString();
        // Do nothing - if error is thrown... tough.
      }
      return (CxtProfile.GetProfile(null));
    }

    public string TestConnection()
    {
      string result = "";

      try
      {
        // Any profile row counts as proof of a working connection. Exceptions are turned into a
        // message string instead of being thrown.
        if (this.GetProfile().RecordCount > 0)
        {
          result = "Success";
        }
        else
        {
          result = "No error was thrown, but unable to confirm a successful connection to the server";
        }
      }
      catch(Exception ex)
      {
        result = "Error connecting to server.  " + ex.Message;
      }

      return result;
    }

    public DataTable GetProfileDataTable()
    {
      return ( RecordSetToDataTable(GetProfile()) );
    }

    public long GetDistanceFromZipCodes(string originZip, string originPlus4, string destinationZip, string destinationPlus4, double originLatitude, double originLongitude, double destinationLatitude, double destinationLongitude, string CustID, long OrderTypeID)
    {
      // Declaration
      object result;
      long iResult = -1;

      // Supplies the distance method and rounding settings. DistanceRoundingBreak must fit in a
      // byte, or Convert.ToByte throws.
      DispatchConfiguration chartConfig = new DispatchConfiguration();

      try
      {
        // Coordinates travel as one boxed array in the order origin latitude, origin longitude,
        // destination latitude, destination longitude. CustID is converted to double while the
        // arguments are built, so a non-numeric id fails inside the try and is logged.
        result = CxtDistance.GetDistFromZips(
          originZip,
          originPlus4,
          destinationZip,
          destinationPlus4,
          chartConfig.DistanceMethod, Convert.ToByte(chartConfig.DistanceRoundingBreak),
          chartConfig.DistanceRoundingBelow,
          chartConfig.DistanceRoundingAbove,
          new Object[]
          {
            originLatitude,
            originLongitude,
            destinationLatitude,
            destinationLongitude
          }, Convert.ToDouble(CustID), OrderTypeID, DateTime.Now );
      }
      catch (Exception e)
      {
        _ErrorLog.LogError("Unable to calculate distance.", e);
        throw e;
      }
      finally
      {
        FreeComObject(_CxtDistance);
      }


      // The component can return three shapes: an array, whose first element is the distance; a
      // string, which carries an error message and becomes a CxtException; or a single numeric
      // value.
      if (result is Array)
      {
        iResult = Convert.ToInt64(((Array)result).GetValue(0));
      }
      else if (result is string)
      {
        throw new CxtException("Unable to get the distance between " + originZip + " (" + originPlus4 + ") [" + originLatitude.ToString() + "," + originLongitude.ToString() + "] and " + destinationZip + "(" + destinationPlus4 + ") [" + destinationLatitude.ToString() + "," + destinationLongitude.ToString() + "]: " + result.ToString());
      }
      else
      {
        iResult = Convert.ToInt64(result);
      }

      return iResult;
    }

    public Recordset GetLocalizedDateTime(string time, string zip)
    {
      Recordset rst = null;

      try
      {
        // Both values are escaped and quoted as named parameters. A failure is logged and rethrown
        // to the caller.
        rst = DEPRECATED_FetchGenericRecordsetSP("spGetLocalizedDateTime", "@dateTime='" + EscapeSqlString(time) + "', @postalCode='" + EscapeSqlString(zip) + "'", (int)LockTypeEnum.adLockReadOnly, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to get the localized date and time.", ex);
        throw ex;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

      return rst;
    }

    public int GetCorrectOffset()
    {
      // Declaration
      int result = 0;

      try
      {
        // Passes a SELECT statement where a procedure name is expected, so the fetch component
        // executes it as given.
        Recordset rst = DEPRECATED_FetchGenericRecordsetSP("SELECT TZBias FROM vw_getCXTTimeZoneBias", "", (int)LockTypeEnum.adLockReadOnly, null);

        rst.MoveFirst();

        // Subtracts the local UTC offset in minutes from the database bias. For example, a TZBias
        // of 300 with a local offset of -360 minutes gives 300 - (-360) = 660.
        result = Convert.ToInt32( rst.Fields["TZBias"].Value ) - (int)System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).TotalMinutes; 
      }
      catch (Exception e)
      {
        _ErrorLog.LogError("Unable to lookup offset.", e);
        throw e;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

      return result;
    }

    /// <returns>A recordset containing all available order types that exist on a chart.</returns>
    ///--------------------------------------------------------------
    public Recordset GetInternetOrderTypes(long chartId)
    {
      Recordset rst = null;

      try
      {
        // The chart id is formatted as text and quoted as a named parameter. Errors are logged and
        // rethrown.
        rst = DEPRECATED_FetchGenericRecordsetSP("spLookupOrderTypesInet", "@ChartID='" + chartId.ToString() + "'", (int)LockTypeEnum.adLockReadOnly, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to lookup available order types.", ex);
        throw ex;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

      return (rst);
    }

    public Recordset GetServiceTypes()
    {
      Recordset rst = null;

      try
      {
        // A null parameter string becomes empty in the central fetch overload.
        rst = DEPRECATED_FetchGenericRecordsetSP("spLookupServiceTypes", null, (int)LockTypeEnum.adLockReadOnly, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to lookup service types.", ex);
        throw ex;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

      return (rst);
    }

    /// <returns>A recordset containing configured holidays.</returns>
    ///--------------------------------------------------------------
    public Recordset GetHolidays()
    {
      Recordset rst = null;

      try
      {
        // The recordset is returned open. The caller owns it and must close it.
        rst = DEPRECATED_FetchGenericRecordsetSP("spGetHolidays", "", (int)LockTypeEnum.adLockReadOnly, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve configured holidays.", ex);

        if (rst != null)
        {
          rst.Close();
          rst = null;
        }

        throw ex;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

      return (rst);
    }

    public void SendReplyToCaltevex(string strParams)
    {
      try
      {
        // strParams is passed as the complete parameter list, unchanged. Failures are only logged,
        // so callers cannot tell whether the reply was queued.
        DEPRECATED_FetchGenericRecordsetSP("spQueueCaltevexTellReply", strParams, (int)LockTypeEnum.adLockReadOnly, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to insert the Caltevex confirmation message: " + Environment.NewLine + "@params='" + strParams, ex);
      }
    }

    public bool InsertRemoteOrder(string localOrderId, string remoteOrderId, string emailAddress, string webServiceUri)
    {
      try
      {
        // Every value is escaped and quoted, and @UpdateRemoteService is fixed at 1. The boolean
        // result replaces exceptions for callers.
        DEPRECATED_FetchGenericRecordsetSP("spInsertRemoteOrder", "@LocalOrderID='" + EscapeSqlString(localOrderId) + "', @RemoteOrderID='" + EscapeSqlString(remoteOrderId) + "', @RemoteEmailAddress='" + EscapeSqlString(emailAddress) + "', @RemoteWSUri='" + EscapeSqlString(webServiceUri) + "', @UpdateRemoteService=1", (int)LockTypeEnum.adLockReadOnly, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to insert the remote order: " + Environment.NewLine + "@LocalOrderID='" + localOrderId, ex);
        return false;
      }

      return true;
    }

    public void EmailStatus(decimal orderId, string emailAddress, ConfirmationType type)
    {
      try
      {
        // Always sends HTML mail, with the final two arguments fixed at -1 and "". Failures are
        // logged and not thrown.
        CxtDispatch.MailStatus(orderId, emailAddress, cxtbll.cxtEmailFormat.cxtEmailFormat_HTML, type, -1, "");
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to e-mail status update for ConfirmationType: " + type.ToString() + ".", ex);
      }
      finally
      {
        FreeComObject(_CxtDispatch);
      }
    }

    public double GetRemoteOrderId(double orderId)
    {
      Recordset rst = null;

      try
      {
        // Reads at most one mapping row for the local order number.
        rst = CxtFetch.DEPRECATED_FetchGenericRecordset("tblRemoteOrders", "RemoteOrderID", "LocalOrderID='" + orderId.ToString() + "'", LockTypeEnum.adLockReadOnly, 1, null);

        // VerifySingleResult throws when no row exists. That exception is caught below, and the
        // method ends at the final DatabaseFormatException.
        if (!VerifySingleResult(rst))
        {
          throw new CxtException("Unable to retrieve the Remote Order ID for local order " + orderId.ToString());
        }

        if (FieldExists(rst, "RemoteOrderID"))
        {
          return Convert.ToDouble(rst.Fields["RemoteOrderID"].Value);
        }
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to get remote order ID for order: " + orderId.ToString(), ex);
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
          rst = null;
        }

        FreeComObject(_CxtFetch);
      }

      // Reached whenever no value was returned, whether because of an exception or a missing
      // RemoteOrderID field. Returning the id is the only way to exit without an exception.
      _ErrorLog.LogError("RemoteOrderID is not present in the local/remote Order translation table.");
      throw new DatabaseFormatException("RemoteOrderID is not present in the local/remote Order translation table.");
    }

    public double GenerateOrderId(SafeString safeUserName)
    {
      int result;

      try
      {
        result = CxtNonTransaction.GenerateKey(safeUserName.ToString(), cxtbll.cxtKeyType.cxtKeyType_OrderID, null);
      }
      catch (Exception e)
      {
        _ErrorLog.LogError("Unable to generate a new OrderID.", e);
        throw new CxtException("Unable to generate a new OrderID", e);
      }
      finally
      {
        FreeComObject(_CxtNonTransaction);
      }

      // Maps any non-positive key to -1. For example, 0 gives -1 and 42 gives 42.
      return (result <= 0 ? -1 : result);
    }

    public double GeneratePrimaryKey(SafeString safeUserName)
    {
      int result;

      try
      {
        result = CxtNonTransaction.GenerateKey(safeUserName.ToString(), cxtbll.cxtKeyType.cxtKeyType_PKID, null);
      }
      catch (Exception e)
      {
        _ErrorLog.LogError("Unable to generate a new PKID.", e);
        throw new CxtException("Unable to generate a new PKID", e);
      }
      finally
      {
        FreeComObject(_CxtNonTransaction);
      }

      // Same rule as GenerateOrderId, applied to primary keys.
      return (result <= 0 ? -1 : result);
    }

    public Recordset GetOrder(string orderId)
    {
      return (this.GetOrder(orderId, ADODB.LockTypeEnum.adLockReadOnly));
    }

    // Recordset containing the complete order
    public Recordset GetOrder(string orderId, LockTypeEnum lockType)
    {
      Recordset rst = null;

      try
      {
        // @Type=0 selects the form of the order that this procedure returns. The recordset stays
        // open for the caller.
        rst = DEPRECATED_FetchGenericRecordsetSP("spGetOrder", "@OrderID='" + EscapeSqlString(orderId) + "', @Type=0", lockType, null);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to get order information for OrderID: " + orderId + ".", ex);
        throw ex;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

      return (rst);
    }

    public Order GetOrderByOrderId(string orderId)
    {
      Recordset rst = null;

      try
      {
        rst = this.DEPRECATED_FetchGenericRecordsetSP("spGetOrder", "@OrderID='" + EscapeSqlString(orderId) + "', @Type=0", LockTypeEnum.adLockReadOnly, System.Reflection.Missing.Value);
        // Mapping happens before the finally block closes the recordset, so the Order holds copied
        // values and no live data.
        return (this.GetOrderByRecordSet(rst));
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve order.", ex);
        throw;
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
        }

        rst = null;

        FreeComObject(_CxtFetch);
      }
    }

    public Order GetOrderByRecordSet(Recordset rsOrder)
    {
      try
      {
        AddressEntry origin = new AddressEntry();
        // Optional text columns go through IsDbNull with a fallback value. ServiceType's fallback
        // is the literal text "NULL", not an empty string.
        origin.Name = IsDbNull(rsOrder.Fields["OriginName"].Value, "");
        origin.Address = IsDbNull(rsOrder.Fields["OriginAddress"].Value, "");
        origin.City = IsDbNull(rsOrder.Fields["OriginCity"].Value, "");
        origin.State = IsDbNull(rsOrder.Fields["OriginState"].Value, "");
        origin.Zip = IsDbNull(rsOrder.Fields["OriginZip"].Value, "");
        origin.Plus4 = IsDbNull(rsOrder.Fields["OriginPlus4"].Value, "");
        origin.OriginComments = IsDbNull(rsOrder.Fields["OriginComments"].Value, "");
        origin.PhoneNumber = IsDbNull(rsOrder.Fields["OriginPhone"].Value, "");

        AddressEntry destination = new AddressEntry();
        destination.Name = IsDbNull(rsOrder.Fields["DestName"].Value, "");
        destination.Address = IsDbNull(rsOrder.Fields["DestAddress"].Value, "");
        destination.City = IsDbNull(rsOrder.Fields["DestCity"].Value, "");
        destination.State = IsDbNull(rsOrder.Fields["DestState"].Value, "");
        destination.Zip = IsDbNull(rsOrder.Fields["DestZip"].Value, "");
        destination.Plus4 = IsDbNull(rsOrder.Fields["DestPlus4"].Value, "");
        destination.DestinationComments = IsDbNull(rsOrder.Fields["DestComments"].Value, "");
        destination.PhoneNumber = IsDbNull(rsOrder.Fields["DestPhone"].Value, "");

        return new Order()
        {
          OriginAddress = origin,
          DestinationAddress = destination,

          OrderId = Convert.ToDouble(rsOrder.Fields["OrderID"].Value),
          CustomerInformation = new Customer(rsOrder.Fields["CustID"].Value.ToString()),
          OrderTypeId = Convert.ToInt64(rsOrder.Fields["OrderType"].Value),

          ReadyTimeFrom = DateTime.Parse(rsOrder.Fields["ReadyTimeFrom"].Value.ToString()),
          ReadyTimeTo = DateTime.Parse(rsOrder.Fields["ReadyTimeTo"].Value.ToString()),
          DueTimeFrom = DateTime.Parse(rsOrder.Fields["DueTimeFrom"].Value.ToString()),
          DueTimeTo = DateTime.Parse(rsOrder.Fields["DueTimeTo"].Value.ToString()),
          BillingGroup = IsDbNull(rsOrder.Fields["CustomerBillingGroup"].Value, ""),
          BillOfLading = IsDbNull(rsOrder.Fields["BOL"].Value, ""),
          CaltevexDeliveryIdentifier = IsDbNull(rsOrder.Fields["CaltevexDeliveryIdentifier"].Value, ""), //only available on Caltevex orders
          CaltevexDeliveryLegIdentifier = IsDbNull(rsOrder.Fields["CaltevexDeliveryLegIdentifier"].Value, ""), //only available on Caltevex orders
          Manifest1 = IsDbNull(rsOrder.Fields["Manifest1"].Value, ""),
          Manifest2 = IsDbNull(rsOrder.Fields["Manifest2"].Value, ""),
          Manifest3 = IsDbNull(rsOrder.Fields["Manifest3"].Value, ""),
          MasterBillOfLading = IsDbNull(rsOrder.Fields["MasterBOL"].Value, ""),
          Pieces = IsDbNull(rsOrder.Fields["Pieces"].Value, 0),
          Reference1 = IsDbNull(rsOrder.Fields["Reference1"].Value, ""),
          Reference2 = IsDbNull(rsOrder.Fields["Reference2"].Value, ""),
          RemoteEmailAddress = IsDbNull(rsOrder.Fields["EmailPOD"].Value, ""),
          ServiceType = IsDbNull(rsOrder.Fields["ServiceType"].Value, "NULL"),
          SpecialInstructions = IsDbNull(rsOrder.Fields["SpecialInst"].Value, ""),
          Weight = IsDbNull(rsOrder.Fields["Weight"].Value, 0)
        };
      }
      catch
      {
        throw;
      }
    }

    public ParcelCollection GetParcelsByOrderId(string orderId, string type)
    {
      ParcelCollection parcels = new ParcelCollection();
      Recordset rst = null;

      try
      {
        rst = this.DEPRECATED_FetchGenericRecordsetSP("spWebGetParcelsAssigned", "@ORSID = '" + EscapeSqlString(orderId) + "',@Type = '" + EscapeSqlString(type) + "'", LockTypeEnum.adLockReadOnly, System.Reflection.Missing.Value);
        Parcel parcel;
        // If the recordset cannot be converted, RecordSetToDataTable returns an empty table and no
        // parcels are added. A missing ParcelID, Comment or Weight column makes the row indexer
        // throw.
        foreach (DataRow drParcel in this.RecordSetToDataTable(rst).Rows)
        {
          parcel = new Parcel();
          parcel.ParcelId = Convert.ToInt64(drParcel["ParcelID"]);
          // Convert.ToString turns DBNull into "", but Convert.ToInt32 throws on a DBNull weight
          // or id.
          parcel.Comment = Convert.ToString(drParcel["Comment"]);
          parcel.Weight = Convert.ToInt32(drParcel["Weight"]);

          parcels.Add(parcel);
        }

        return parcels;
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to retrieve order parcels.", ex);
        throw;
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
        }
        rst = null;

        FreeComObject(_CxtFetch);
      }
    }

    public void SaveErrorAudit(string errorMessage, long customerId, DateTime processDate, int successful, int failed, string processType, string ipAddress)
    {
      Recordset rst = null;

      try
      {
        // The process type is cut to ten characters, so "SPREADSHEET" becomes "SPREADSHEE". A null
        // process type throws before the call, and the error is logged. The IP address defaults to
        // "N/A".
        rst = DEPRECATED_FetchGenericRecordsetSP("spInsertXImportAudit", "@CustID=" + customerId.ToString() + ",@Type='" + EscapeSqlString(processType.Length > 10 ? processType.Substring(0, 10) : processType) + "',@TotalSuccessful=" + successful.ToString() + ",@TotalFailed=" + failed.ToString() + ",@ProcessDate='" + processDate.ToString() + "',@IPAddress='" + EscapeSqlString(ipAddress ?? "N/A") + "'", LockTypeEnum.adLockOptimistic, null);
        if (rst != null)
        {
          rst.Close();
        }
        rst = null;

        if (!string.IsNullOrEmpty(errorMessage))
        {
          // Fetches the audit row again by customer and by processDate formatted in the current
          // culture. The lookup relies on the same culture formatting used when the row was
          // inserted.
          rst = DEPRECATED_FetchGenericRecordsetSP("spGetXImportAudit", "@CustID=" + customerId.ToString() + ",@ProcessDate='" + processDate.ToString() + "'", LockTypeEnum.adLockOptimistic, null);
          if (rst.RecordCount > 0)
          {
            // Sets the error text on the current row only, and only when a row was found. The
            // recordset is saved either way.
            rst.Fields["ErrorText"].Value = errorMessage;
          }
          SaveRecordset(rst);
        }
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to save error audit.", ex);
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
          rst = null;
        }
      }
    }

    public void SaveRecordset(object stateInfo)
    {
      try
      {
        // A non-Recordset argument fails the cast, and the error is logged like any save failure
        // instead of being thrown.
        CxtNonTransaction.SaveRecordset((Recordset)stateInfo, null);
      }
      catch (Exception e)
      {
        _ErrorLog.LogError("Unable to save recordset.", e);
      }
      finally
      {
        FreeComObject(_CxtNonTransaction);
      }
    }

    public object ResolveAddressWithObject(string company, string address, string suite, string city, string state, string postalCode, string postalCodeExtension)
    {
      return ResolveAddressWithObject(company, address, suite, city, state, postalCode, postalCodeExtension, null);
    }

    public object ResolveAddressWithObject(string company, string address, string suite, string city, string state, string postalCode, string postalCodeExtension, object options)
    {
      try
      {
        // The last two arguments are fixed at "" and false. Failures are logged and rethrown.
        return CxtAddress.ResolveAddressWithObject(company, address, suite, city, state, postalCode, postalCodeExtension, options, "", false);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to resolve address.", ex);
        throw;
      }
      finally
      {
        FreeComObject(_CxtAddress);
      }
    }

    public object CalculateBaseRate(decimal rateAdjustment, int rateChart, string origin, string originPlus, string destination, string destinationPlus, int orderType, DateTime readyTimeFrom, DateTime readyTimeTo, DateTime dueTimeFrom, DateTime dueTimeTo, byte zoneSet, int distance, bool omitSurcharges, int weight, string originAddress, string destinationAddress, string originState, string destinationState, string originCity, string destinationCity, string custID, object options, double OriginLat, double OriginLon, double DestLat, double DestLon, int pieces)
    {
      DateTime ccDate = DateTime.Now;

      try
      {
        // ccDate starts at the current time and is passed by reference, so the component can
        // adjust it. Its value is not read after the call. custID must parse as an int.
        return CxtOrder.CalculateBaseRate(
          rateAdjustment, rateChart, origin, originPlus, destination, destinationPlus,
          orderType, readyTimeFrom, readyTimeTo, dueTimeFrom, dueTimeTo, zoneSet, distance,
          omitSurcharges, weight, originAddress, destinationAddress, originState, destinationState,
          originCity, destinationCity, Convert.ToInt32(custID), options, OriginLat, OriginLon, DestLat, DestLon, pieces, null, ref ccDate
         );
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to calculate base rate.", ex);
        throw;
      }
      finally
      {
        FreeComObject(_CxtOrder);
      }
    }

    public Recordset CalculateSalesTax(string state, string toState, DateTime Date, object options)
    {
      // Copies the date because the component takes it by reference. The caller's argument is
      // never changed.
      DateTime calculationDate = Date;

      try
      {
        return CxtOrder.CalculateSalesTax(state, toState, ref calculationDate, options);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to calculate sales tax.", ex);
        throw;
      }
      finally
      {
        FreeComObject(_CxtOrder);
      }
    }

    public object CalculateItemRate(decimal currentRateAdjustment, int rateChart, int itemId, int quantity, int orderType, object options)
    {
      try
      {       
        // we're modifying calculateItemRate to accept user location
        // but we don't have that fed into this layer at this time.
        // pass empty strings and message can't determine user's location.
        return CxtOrder.CalculateItemRate(currentRateAdjustment, rateChart, itemId, quantity, orderType, options, "", 0, "");
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to calculate item rate.", ex);
        throw;
      }
      finally
      {
        FreeComObject(_CxtOrder);
      }
    }

    public bool SaveOrder(Recordset order, Recordset drivers, Recordset details, bool isNewOrder, Recordset orderParcels, Recordset orderUserData)
    {
      try
      {
        bool result = CxtTransaction.SaveOrder(order, drivers, details, isNewOrder, null, null, orderUserData, null, orderParcels, null, null, null, null);
        if (result)
        {
          // Post-processing runs only after a successful save. The OrderID field must hold a boxed
          // decimal, because the unboxing cast fails for any other numeric type.
          CxtTransaction.PostProcessNewOrder((decimal)order.Fields["OrderID"].Value);
        }
        return result;
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to save order.", ex);
        throw;
      }
      finally
      {
        FreeComObject(_CxtTransaction);
      }
    }

    public void RateOrder(decimal orderId, string userName, int oldOrderType, bool clearOnly)
    {
      try
      {
        // The first four arguments are passed by reference to match the component's signature, and
        // the rest are fixed. Failures are logged and not thrown.
        CxtOrder.RateOrder(ref orderId, ref userName, ref oldOrderType, ref clearOnly, true, true, true, false, System.DateTime.MinValue, false, true, true, false);
      }
      catch (Exception ex)
      {
        _ErrorLog.LogError("Unable to rate order.", ex);
      }
      finally
      {
        FreeComObject(_CxtOrder);
      }
    }

    public object GetOrderTimeWindows(int orderType, int distance, int timeOffset, DateTime readyTimeFrom, DateTime dueTimeFrom, ref string strError, string CustID)
    {
      object timeWindows = null;
      // Cleared first, so any text found in strError afterwards came from this call.
      strError = "";

      try
      {
        timeWindows = CxtOrderTypes.FetchTimeWindows(orderType, distance, timeOffset, readyTimeFrom, dueTimeFrom, ref strError, true, true, Convert.ToInt32(CustID), DateTime.Now);
      }
      catch (Exception ex)
      {
        // Wraps any component failure in a new exception whose message includes the original
        // message.
        throw new Exception("An error occurred when calculating time windows.  " + ex.Message);
      }
      finally
      {
        FreeComObject(_CxtOrderTypes);
      }

      // A null result with error text returns null, and the caller reads strError. A null result
      // without error text is treated as a failure.
      if (timeWindows == null && strError == "")
      {
        throw new Exception("Unable to calculate time windows.");
      }

      return timeWindows;
    }

    public bool AddInetUser(string userId, string name, string email, string phone, int custId, string password)
    {
      try
      {
        // The incoming password arrives in encrypted form and is decrypted with the base-class
        // Decrypt. Only its scrypt hash is stored, and the plain password column is written as
        // empty.
        password = this.Decrypt(password);

        this.DEPRECATED_FetchGenericRecordsetSP("spInsertInetUser", "@USERID = '" + EscapeSqlString(userId) + "',@CUSTID = '" + custId.ToString() + "',@EMAIL = '" + EscapeSqlString(email) + "',@PHONE = '" + EscapeSqlString(phone) + "',@FRIENDLYNAME = '" + EscapeSqlString(name) + "',@PASSWORD = '',@HASHEDPASSWORD = '" + Crypto.ScryptHash(password) + "'", LockTypeEnum.adLockReadOnly, System.Reflection.Missing.Value);

        return (true);
      }
      catch (Exception ex)
      {
        throw;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }

    }

    public string ChangePassword(UserProfile user, string currentPassword, string newPassword)
    {
      string serverToken = string.Empty;

      //Check passwords
      if (string.IsNullOrEmpty(currentPassword) || string.IsNullOrEmpty(newPassword) || user == null)
      {
        return (serverToken);
      }

      try
      {
        //Decrypt password
        currentPassword = this.Decrypt(currentPassword);
        newPassword = this.Decrypt(newPassword);

        //Confirm current password
        if (user.HashedPassword != this.Sha1Hash(currentPassword) && !Crypto.CompareToScryptHash(currentPassword, user.HashedPassword))
        {
          throw new InvalidPermissionException();
        }
        string strNewHashedPassword = Crypto.ScryptHash(newPassword);
        //Save password
        this.DEPRECATED_FetchGenericRecordsetSP("spRowsUpdateUser", "@USERID = '" + EscapeSqlString(user.UserName) + "',@PASSWORD = '',@HASHEDPASSWORD = '" + strNewHashedPassword + "'", LockTypeEnum.adLockReadOnly,System.Reflection.Missing.Value);
        // The new session token is derived from the user's server token followed by the new scrypt
        // hash. It is written to the sessions in the next call and returned.
        serverToken = this.Sha1Hash(user.ServerToken + strNewHashedPassword);
        //Update session
        this.DEPRECATED_FetchGenericRecordsetSP("spRowsUpdateSessions", "@USERID = '" + EscapeSqlString(user.UserName) + "',@OLDAUTHTOKEN = '" + EscapeSqlString(user.AuthenticationToken) + "',@AUTHENTICATIONTOKEN = '" + serverToken + "',@HASHEDPASSWORD = '" + strNewHashedPassword + "'", LockTypeEnum.adLockReadOnly, System.Reflection.Missing.Value);

        return (serverToken);
      }
      catch (InvalidPermissionException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw;
      }
      finally
      {
        FreeComObject(_CxtFetch);
      }
    }

    public long LookupOrderTypeTranslation(string translation)
    {
      long orderType = 0;
      Recordset rst = null;
      try
      {
        rst = this.DEPRECATED_FetchGenericRecordsetSP("spGetOrderTypeTranslations", "@Translation='" + EscapeSqlString(translation) + "'", LockTypeEnum.adLockReadOnly, System.Reflection.Missing.Value);
        // Uses the first row when any rows match. A zero result means no translation was found.
        if (rst.RecordCount > 0)
        {
          orderType = Convert.ToInt64(rst.Fields["OrderTypeID"].Value);
        }
      }
      catch (Exception ex)
      {
        // Errors become a new exception whose message names the translation. The recordset is
        // still closed in the finally block.
        throw new Exception("Unable to find Order Type from translation (" + translation + ").  " + ex.Message);
      }
      finally
      {
        if (rst != null)
        {
          rst.Close();
        }
        rst = null;
      }
      return orderType;
    }
  }
}
