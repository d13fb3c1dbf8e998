/*
 * Models one delivery order that can be priced, scheduled and written to the database through
 * ADODB recordsets. Pricing starts from the lazily computed Distance, feeds _GetBaseRate and the
 * item-rate helpers, and _CalculateSurcharges turns those four charges, chart surcharges and sales
 * tax into an OrderItemsCollection that GetDeliveryRate sums. PlaceOrderBase authenticates the
 * user, binds a customer, chooses or checks an order type against its time windows, and then calls
 * _SaveOrder, which builds the order, driver, item, parcel and user-data recordsets and passes
 * them to ds.SaveOrder in one call. Several results are cached in fields, with -1 or an empty
 * collection meaning not yet computed, so changing addresses or order type requires resetting
 * those fields. UpdateOrder rewrites an existing order row and its parcels, and the
 * remote-confirmation methods post or queue a SOAP message for orders that carry a RemoteOrderId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ADODB;
using cxtbll;

namespace com.lordevan.Rows
{
    /// <summary>
    /// Serializable and shaped for XmlSerializer: public fields and read/write properties become
    /// elements, XmlIgnore keeps the two AddressEntry fields out so addresses appear only through
    /// the Origin and Destination array wrappers, and OrderId and RemoteOrderId are emitted as
    /// OrderID and RemoteOrderID.
    /// </summary>
    [Serializable()]
    public class Order
    {
        #region Object Variables

        /// <summary>
        /// These four helpers are created by field initializers, so they exist before any
        /// constructor body runs; every constructor uses ds at once (directly or through
        /// _ClearClassVariables), and the full constructor also reads dispConfig.
        /// </summary>
        ErrorLog<Order> _ErrorLog = new ErrorLog<Order>();
        Utilities util = new Utilities();
        DataAccess ds = new DataAccess();
        DispatchConfiguration dispConfig = new DispatchConfiguration();
        /// <summary>
        /// _BaseRate, _Price and _Distance use -1 as the not-yet-computed marker; the BaseRate,
        /// Price and Distance getters fill them on first read. A computation that itself yields -1
        /// is therefore repeated on every later read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private double _BaseRate = -1;
        private string _BillOfLading = "";
        private Int32 _Distance = -1;
        private string _CaltevexDeliveryIdentifier = "";
        private string _CaltevexDeliveryLegIdentifier = "";
        private string _CaltevexOriginAddressType = "";
        private string _CaltevexDestAddressType = "";
        private string _Manifest1 = "";
        private string _Manifest2 = "";
        private string _Manifest3 = "";
        private string _MasterBillOfLading = "";
        /// <summary>
        /// Pieces and Weight start at 1 here, but _ClearClassVariables, which every constructor
        /// except Order(string) calls, resets both to 0; only the full constructor and callers set
        /// them again.
        /// </summary>
        public Int64 Pieces = 1;
        public Int64 Weight = 1;
        private double _Price = -1;
        private string _Barcode2D;
        /// <summary>
        /// Null until _ClearClassVariables runs, then an empty collection; the AllowedOrderTypes
        /// and ServiceTypes getters treat both null and empty as not loaded and rebuild the list.
        /// </summary>
        private OrderTypeCollection _AllowedOrderTypes;
        private ServiceTypeCollection _ServiceTypes;
        private Customer _CustomerInformation;
        [System.Xml.Serialization.XmlIgnore]
        public AddressEntry DestinationAddress;
        /// <summary>
        /// _ClearClassVariables sets the four window times to one parsed server time.
        /// PlaceOrderBase pulls ReadyTimeFrom and DueTimeFrom forward to server time when earlier,
        /// and replaces ReadyTimeTo and DueTimeTo with the window returned for the chosen order
        /// type.
        /// </summary>
        public DateTime DueTimeFrom;
        public DateTime DueTimeTo;
        private OrderItemsCollection _Items;
        private double _OrderId;
        private Int64 _OrderTypeId;
        public string OrderTypeName;
        [System.Xml.Serialization.XmlIgnore]
        public AddressEntry OriginAddress;
        public DateTime ReadyTimeFrom;
        public DateTime ReadyTimeTo;
        private UserProfile _User;
        /// <summary>
        /// Set only by _CreateNewSurcharges to the sum of saved item prices, taxes included; the
        /// OrderPrice setter discards assignments, so deserialising cannot change it.
        /// </summary>
        private double _OrderPrice;
        /// <summary>
        /// When empty, _CreateNewOrder stores the customer's DefaultEmailAddress in EmailPod
        /// instead; _SaveOrder passes it with the remote link, a null becoming an empty string.
        /// </summary>
        public string RemoteEmailAddress;
        /// <summary>
        /// A positive value makes _SaveOrder store the remote link before the order itself and
        /// enables the confirmation methods, which return early when it is zero or negative.
        /// </summary>
        [System.Xml.Serialization.XmlElement("RemoteOrderID")]
        public double RemoteOrderId;
        public DateTime RequestDeliveryTime;
        public string Reference1;
        public string Reference2;
        public string BillingGroup;
        public string SpecialInstructions;
        /// <summary>
        /// Target of the confirmation POST and stored with the remote link; a null or empty value
        /// makes both the send and the queue methods return without doing anything.
        /// </summary>
        public string RemoteWebServiceUri;
        public string Caller;
        public int ParcelType;
        /// <summary>
        /// Holds text, where the literal "NULL" (the value _ClearClassVariables sets) means no
        /// service type: UpdateOrder writes DBNull for it, and AddValueToRecordSet does the same;
        /// _CreateNewOrder also maps "0" to "NULL" first.
        /// </summary>
        public string ServiceType;
        /// <summary>
        /// _CreateNewOrder writes these flags as the text "True" or "False" into the
        /// EmailOrderConfirmationChecked, EmailPOPChecked and EmailPODChecked columns.
        /// </summary>
        public bool NotifyOnConfirmation;
        public bool NotifyOnPickUp;
        public bool NotifyOnDelivery;
        /// <summary>
        /// The full constructor guarantees a non-null collection; the other constructors leave it
        /// null. _CreateNewOrderParcels tolerates null, while UpdateOrder iterates Parcels, so it
        /// must be assigned before an update.
        /// </summary>
        public ParcelCollection Parcels;
        public decimal CaltevexQuotedPrice;
        public decimal CaltevexSettledPrice;

        /// <summary>
        /// Written to the Barcode2D column by _CreateNewOrder only; UpdateOrder does not write it,
        /// and a null or empty value is stored as a database null.
        /// </summary>
        public string Barcode2D
        {
            get { return _Barcode2D; }
            set { _Barcode2D = value; }
        }

        #endregion

        #region Properties

        [System.Xml.Serialization.XmlIgnore]
        public OrderTypeCollection AllowedOrderTypes
        {
            // Any null or empty cache triggers _GetAllowedOrderTypes, which filters by Distance
            // and by whether DueTimeFrom is a serviceable day; an order with no allowed types
            // therefore repeats the query on every read, and lookup errors propagate to the
            // caller.
            get
            {
                if (_AllowedOrderTypes == null || _AllowedOrderTypes.Count == 0)
                {
                    _AllowedOrderTypes = _GetAllowedOrderTypes();
                }
                return _AllowedOrderTypes;
            }
            // Lets GetAllAllowedOrderTypes store its service-filtered list. Because the getter
            // treats an empty collection as unset, storing an empty list does not stop a later
            // rebuild.
            set { _AllowedOrderTypes = value; }
        }

        public ServiceTypeCollection ServiceTypes
        {
            get
            {
                // Same lazy pattern as AllowedOrderTypes: an empty list is rebuilt through
                // GetAllServiceTypes on every read, which returns an empty list again while the
                // customer has no id or a RateChart of 0.
                if (_ServiceTypes == null || _ServiceTypes.Count == 0)
                {
                    _ServiceTypes = GetAllServiceTypes();
                }
                return _ServiceTypes;
            }
        }

        public string Barcode
        {
            get
            {
                // Built only when OrderId and dispConfig.CxtId are both positive, so a new order
                // with OrderId 0 gets an empty string. The id is prefixed with four zeros and its
                // last four characters kept: CxtId 7 gives "00007", then "0007", and OrderId 1234
                // yields "X-0007-D1234"; CxtId 12345 keeps "2345". The setter discards values.
                if (OrderId > 0 && dispConfig.CxtId > 0)
                {
                    string cxtId = "0000" + dispConfig.CxtId.ToString(CultureInfo.InvariantCulture);
                    if (cxtId.Length > 4)
                    {
                        cxtId = cxtId.Substring(cxtId.Length - 4, 4);
                        return "X-" + cxtId + "-D" + OrderId.ToString();
                    }
                }
                return "";
            }
            set { }
        }

        public double BaseRate
        {
            get
            {
                // The first read calls _GetBaseRate, which needs CustomerInformation, both
                // addresses and User set and may throw. The result stays cached;
                // _ClearClassVariables resets _Price and _Distance but not _BaseRate.
                if (_BaseRate == -1)
                {
                    _BaseRate = _GetBaseRate(OrderTypeId);
                }
                return _BaseRate;
            }
        }

        public string BillOfLading
        {
            get { return _BillOfLading; }
            set { _BillOfLading = value; }
        }

        /// <summary>
        /// Read by pricing, distance lookups and saving: CustomerId, RateChart, RateAdjustment,
        /// ItemRateChart, AdjustItems, SurchargeRateChart and DefaultEmailAddress all come from it.
        /// PlaceOrderBase replaces it with the matching customer from the authenticated profile.
        /// </summary>
        public Customer CustomerInformation
        {
            get { return _CustomerInformation; }
            set { _CustomerInformation = value; }
        }

        [System.Xml.Serialization.XmlArray("Destination")]
        [System.Xml.Serialization.XmlArrayItem("Address")]
        public AddressEntry[] Destination
        {
            // Wraps DestinationAddress in a one-element array so XmlSerializer writes it as a
            // Destination element holding one Address; the empty setter drops any assigned array,
            // including one produced by deserialisation, so DestinationAddress is not filled that
            // way.
            get { return new AddressEntry[] { DestinationAddress }; }
            set { }
        }

        public Int32 Distance
        {
            get
            {
                // Every read calls _ComputeDistance, which returns at once when _Distance is no
                // longer -1. With a missing zip it stays -1, so the lookup is retried on each read
                // and -1 flows into rates and time windows.
                _ComputeDistance();
                return _Distance;
            }
            set { }
        }

        public string CaltevexDeliveryIdentifier
        {
            get { return _CaltevexDeliveryIdentifier; }
            set { _CaltevexDeliveryIdentifier = value; }
        }

        public string CaltevexDeliveryLegIdentifier
        {
            get { return _CaltevexDeliveryLegIdentifier; }
            set { _CaltevexDeliveryLegIdentifier = value; }
        }

        public string CaltevexOriginAddressType
        {
            get { return _CaltevexOriginAddressType; }
            set { _CaltevexOriginAddressType = value; }
        }

        public string CaltevexDestAddressType
        {
            get { return _CaltevexDestAddressType; }
            set { _CaltevexDestAddressType = value; }
        }

        public string Manifest1
        {
            get { return _Manifest1; }
            set { _Manifest1 = value; }
        }

        public string Manifest2
        {
            get { return _Manifest2; }
            set { _Manifest2 = value; }
        }

        public string Manifest3
        {
            get { return _Manifest3; }
            set { _Manifest3 = value; }
        }

        public string MasterBillOfLading
        {
            get { return _MasterBillOfLading; }
            set { _MasterBillOfLading = value; }
        }

        [System.Xml.Serialization.XmlElement("OrderID")]
        public double OrderId
        {
            get { return _OrderId; }
            set { _OrderId = value; }
        }

        public Int64 OrderTypeId
        {
            get { return _OrderTypeId; }
            set { _OrderTypeId = value; }
        }

        [System.Xml.Serialization.XmlArray("Origin")]
        [System.Xml.Serialization.XmlArrayItem("Address")]
        public AddressEntry[] Origin
        {
            // Same one-element wrapper as Destination, for OriginAddress; assignments are
            // discarded.
            get { return new AddressEntry[] { OriginAddress }; }
            set { }
        }

        [System.Xml.Serialization.XmlIgnore]
        public UserProfile User
        {
            // Read-only: only the constructors that take a UserProfile and PlaceOrderBase assign
            // _User. _GetBaseRate, the save helpers and _GetCallerName dereference it, so it must
            // be set before pricing or saving.
            get { return _User; }
        }

        public double Price
        {
            get
            {
                // Cached result of GetDeliveryRate for the current OrderTypeId;
                // _ClearClassVariables resets the cache to -1, but changing OrderTypeId later does
                // not.
                if (_Price == -1)
                {
                    _Price = GetDeliveryRate();
                }
                return _Price;
            }
        }

        public double OrderPrice
        {
            get { return _OrderPrice; }
            set { }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves CustomerInformation, User and both addresses null, so pricing, distance and
        /// saving need those assigned first; User can only arrive through PlaceOrderBase.
        /// </summary>
        public Order()
        {
            _ClearClassVariables();
        }

        /// <summary>
        /// Passes the id to ds.GetOrderByOrderId without calling _ClearClassVariables, so fields
        /// keep their initializer values: Pieces and Weight 1, price and distance markers -1, and
        /// the type collections, items and Parcels null.
        /// </summary>
        public Order(string orderId)
        {
            ds.GetOrderByOrderId(orderId);
        }

        public Order(Customer customer, UserProfile user)
        {
            // One server-time read is parsed and reused, so every time field, including
            // RequestDeliveryTime set inside _ClearClassVariables, holds the same instant.
            DateTime now = DateTime.Parse(ds.GetServerTime());
            _ClearClassVariables(now);
            CustomerInformation = customer;
            _User = user;
            DueTimeFrom = now;
            DueTimeTo = now;
            ReadyTimeFrom = now;
            ReadyTimeTo = now;
        }

        public Order(Customer customer, UserProfile user, AddressEntry originAddress, AddressEntry destinationAddress, DateTime dueTimeFrom, DateTime dueTimeTo, DateTime readyTimeFrom, DateTime readyTimeTo, Int64 orderTypeId, Int64 pieces, Int64 weight, ParcelCollection orderParcels)
        {
            // Reads server time through _ClearClassVariables before overwriting the windows with
            // the arguments. When dispConfig.ValidateInternetAddresses is on, both addresses must
            // be non-null because Validate is called on them here, before the other values are
            // stored.
            _ClearClassVariables();
            CustomerInformation = customer;
            _User = user;
            OriginAddress = originAddress;
            DestinationAddress = destinationAddress;
            if (dispConfig.ValidateInternetAddresses)
            {
                OriginAddress.Validate();
                DestinationAddress.Validate();
            }
            DueTimeFrom = dueTimeFrom;
            DueTimeTo = dueTimeTo;
            ReadyTimeFrom = readyTimeFrom;
            ReadyTimeTo = readyTimeTo;
            Pieces = pieces;
            Weight = weight;

            // A null parcel list becomes an empty ParcelCollection, so UpdateOrder and
            // _CreateNewOrderParcels can iterate Parcels for orders built this way.
            if (orderParcels != null)
            {
                this.Parcels = orderParcels;
            } else
            {
                this.Parcels = new ParcelCollection();
            }
                        
            // OrderTypeId is stored last; Distance is not computed here, only on first read, so
            // the lookup uses this order type.
            _OrderTypeId = orderTypeId;

        }

        /// <summary>
        /// Puts the instance into its cleared state: empty type, service and item collections, zero
        /// ids and counts, -1 price and distance markers so the lazy getters recompute, and empty
        /// text fields. A null now makes it call ds.GetServerTime, whose string must parse with
        /// DateTime.Parse under the current culture. ServiceType becomes the text "NULL", which
        /// both save paths store as a database null.
        /// </summary>
        private void _ClearClassVariables(DateTime? now = null)
        {
            DateTime nowVal;
            if (now.HasValue)
            {
                nowVal = now.Value;
            }
            else
            {
                nowVal = DateTime.Parse(ds.GetServerTime());
            }

            _AllowedOrderTypes = new OrderTypeCollection();
            _ServiceTypes = new ServiceTypeCollection();
            BillingGroup = "";
            _Distance = -1;
            DueTimeFrom = nowVal;
            DueTimeTo = nowVal;
            _Items = new OrderItemsCollection();
            _OrderId = 0;
            _OrderTypeId = 0;
            Pieces = 0;
            _Price = -1;
            ReadyTimeFrom = nowVal;
            ReadyTimeTo = nowVal;
            Reference1 = "";
            Reference2 = "";
            RemoteEmailAddress = "";
            RemoteOrderId = 0;
            RequestDeliveryTime = nowVal;
            SpecialInstructions = "";
            Weight = 0;
            ServiceType = "NULL";
        }

        #endregion

        #region Business Logic

        /// <summary>
        /// Sends the customer's rate adjustment and chart, both addresses' zip, plus4, street,
        /// state, city and coordinates, the order type, weight, pieces and Distance to
        /// ds.CalculateBaseRate. A string result is treated as an error message and thrown.
        /// Otherwise element 0 of the returned object array is the rate, and User.RateAdjustment is
        /// applied as a fraction on top: a rate of 20 with an adjustment of 0.1 gives 20 + 2 = 22.
        /// </summary>
        private double _GetBaseRate(double orderTypeId)
        {
            object sResult;

            try
            {
                // ReadyTimeFrom and DueTimeTo are passed both in the ready slots and in the due
                // slots; reading this.Distance here can run _ComputeDistance, which may itself
                // throw when address validation is on.
                sResult = ds.CalculateBaseRate(CustomerInformation.RateAdjustment, System.Convert.ToInt32(CustomerInformation.RateChart), OriginAddress.Zip, OriginAddress.Plus4, DestinationAddress.Zip, DestinationAddress.Plus4, System.Convert.ToInt32(orderTypeId), this.ReadyTimeFrom, this.DueTimeTo, this.ReadyTimeFrom, this.DueTimeTo, 0, this.Distance, false, System.Convert.ToInt32(this.Weight), OriginAddress.Address, DestinationAddress.Address, OriginAddress.State, DestinationAddress.State, OriginAddress.City, DestinationAddress.City, CustomerInformation.CustomerId, null, OriginAddress.Latitude, OriginAddress.Longitude, DestinationAddress.Latitude, DestinationAddress.Longitude, System.Convert.ToInt32(this.Pieces));
            }
            catch (Exception ex)
            {
                // The log lists every input sent; the lines labelled ReadyTimeTo and DueTimeFrom
                // print DueTimeTo and ReadyTimeFrom, the values passed in those slots.
                _ErrorLog.LogError("Unable to calculate base rate: " +
                    "CustomerRateAdjustment: " + CustomerInformation.RateAdjustment.ToString() + Environment.NewLine +
                    "CustomerRateChart: " + CustomerInformation.RateChart.ToString() + Environment.NewLine +
                    "OriginZip: " + OriginAddress.Zip + OriginAddress.Plus4 + Environment.NewLine +
                    "DestZip: " + DestinationAddress.Zip + DestinationAddress.Plus4 + Environment.NewLine +
                    "OrderType: " + orderTypeId.ToString() + Environment.NewLine +
                    "ReadyTimeFrom: " + ReadyTimeFrom.ToString() + Environment.NewLine +
                    "ReadyTimeTo: " + DueTimeTo.ToString() + Environment.NewLine +
                    "DueTimeFrom: " + ReadyTimeFrom.ToString() + Environment.NewLine +
                    "DueTimeTo: " + DueTimeTo.ToString() + Environment.NewLine +
                    "Distance: " + Distance.ToString() + Environment.NewLine +
                    "Weight: " + Weight.ToString() + Environment.NewLine +
                    "OriginAddress: " + OriginAddress.Address + Environment.NewLine +
                    "DestAddress: " + DestinationAddress.Address + Environment.NewLine +
                    "OriginState: " + OriginAddress.State + Environment.NewLine +
                    "DestState: " + DestinationAddress.State + Environment.NewLine +
                    "OriginCity: " + OriginAddress.City + Environment.NewLine +
                    "DestCity: " + DestinationAddress.City + Environment.NewLine +
                    "CustID: " + this.CustomerInformation.CustomerId.ToString() + Environment.NewLine +
                    "OriginLat: " + this.OriginAddress.Latitude.ToString() + Environment.NewLine +
                    "OriginLon: " + this.OriginAddress.Longitude.ToString() + Environment.NewLine +
                    "DestLat: " + this.DestinationAddress.Latitude.ToString() + Environment.NewLine +
                    "DestLon: " + this.DestinationAddress.Longitude.ToString() + Environment.NewLine +
                    "Pieces: " + this.Pieces.ToString(),
                    ex);
                throw ex;
            }

            if (sResult is string)
            {
                throw new Exception("Error calculating BaseRate.  " + sResult.ToString());
            }
            else
            {
                // Element 0 is converted through its string form, so it must parse as a double
                // under the current culture; the adjusted value is returned without rounding.
                double res = System.Convert.ToDouble(((object[])sResult)[0].ToString());
                return res + (res * this.User.RateAdjustment);
            }
        }

        /// <summary>
        /// Returns the cached list when it has entries, so a filled list is never refreshed here.
        /// No customer id or a RateChart of 0 caches and returns an empty list without a query.
        /// Otherwise each row of ds.GetServiceTypes becomes a ServiceType2 from ServiceTypeID and
        /// Description. Failures are logged, not thrown, and the partly filled list is returned
        /// without being cached.
        /// </summary>
        public ServiceTypeCollection GetAllServiceTypes()
        {
            ServiceTypeCollection oCol = new ServiceTypeCollection();

            if (_ServiceTypes.Count > 0)
                return _ServiceTypes;

            if (String.IsNullOrEmpty(CustomerInformation.CustomerId) || CustomerInformation.RateChart == 0)
            {
                _ServiceTypes = oCol;
                return _ServiceTypes;
            }

            ADODB.Recordset rsTemp = null;
            try
            {
                rsTemp = ds.GetServiceTypes();
                string[] requiredFields = { "ServiceTypeID", "Description" };
                // ADO reports RecordCount as -1 when a cursor cannot count rows; that also skips
                // the loop and leaves the result empty.
                if (rsTemp.RecordCount > 0)
                {
                    if (!ds.FieldExists(rsTemp, requiredFields))
                    {
                        throw new DatabaseFormatException("Unable to retrieve required fields from the database");
                    }

                    // BOF is tested with EOF so an empty recordset, where both are true, ends the
                    // loop at once.
                    while (!rsTemp.BOF && !rsTemp.EOF)
                    {
                        string sDescription = rsTemp.Fields["Description"].Value.ToString();
                        // ServiceTypeID goes through ToString before Convert.ToInt64, so a null
                        // column becomes an empty string, throws a FormatException and ends the
                        // loop through the catch.
                        ServiceType2 oST = new ServiceType2(Convert.ToInt64(rsTemp.Fields["ServiceTypeID"].Value.ToString()), sDescription);
                        oCol.Add(oST);
                        rsTemp.MoveNext();
                    }

                    _ServiceTypes = oCol;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to process service types.", ex);
            }
            finally
            {
                if (rsTemp != null)
                {
                    rsTemp.Close();
                    rsTemp = null;
                }
            }
            return oCol;
        }

        /// <summary>
        /// Returns the cached list whenever it has entries, so serviceType only filters the first
        /// build. A serviceType of -1 keeps every row; any other value keeps a row only when its
        /// comma-separated ServiceTypeFilter contains that number as exact text. Errors are logged,
        /// and whatever was collected is still stored through the AllowedOrderTypes setter and
        /// returned.
        /// </summary>
        public OrderTypeCollection GetAllAllowedOrderTypes(Int64 serviceType)
        {
            OrderTypeCollection oCol = new OrderTypeCollection();

            if (_AllowedOrderTypes.Count > 0)
                return _AllowedOrderTypes;

            if (String.IsNullOrEmpty(CustomerInformation.CustomerId) || CustomerInformation.RateChart == 0)
            {
                _AllowedOrderTypes = oCol;
                return _AllowedOrderTypes;
            }

            ADODB.Recordset rsTemp = null;
            try
            {
                rsTemp = ds.GetInternetOrderTypes(this.CustomerInformation.RateChart);
                string[] requiredFields = { "OrderTypeID", "Description", "ServiceTypeFilter", "MaxPieces", "MaxWeight" };
                if (!ds.FieldExists(rsTemp, requiredFields))
                {
                    throw new DatabaseFormatException("Unable to retrieve required fields from the database");
                }

                while (!rsTemp.BOF && !rsTemp.EOF)
                {
                    // Convert.ToString turns a DBNull column into an empty string, so a null or
                    // empty MaxWeight means no limit and is kept as int.MaxValue; MaxPieces below
                    // follows the same rule.
                    int maxWeight = int.MaxValue;
                    var sMaxWeight = Convert.ToString(rsTemp.Fields["MaxWeight"].Value);
                    if (!String.IsNullOrEmpty(sMaxWeight))
                    {
                        maxWeight = Convert.ToInt32(sMaxWeight);
                    }

                    int maxPieces = int.MaxValue;
                    var sMaxPieces = Convert.ToString(rsTemp.Fields["MaxPieces"].Value);
                    if (!String.IsNullOrEmpty(sMaxPieces)) {
                        maxPieces = Convert.ToInt32(sMaxPieces);
                    }
                    
                    Int64 iOrderType = Convert.ToInt64(rsTemp.Fields["OrderTypeID"].Value.ToString());
                    bool BServiceTypeAllowed = false;
                    if (serviceType != -1)
                    {
                        // Pieces are not trimmed: filter "2,5" matches serviceType 5, but "2, 5"
                        // splits into "2" and " 5" and does not; text such as "05" does not match
                        // 5 either.
                        string[] ServiceTypeFilters = rsTemp.Fields["ServiceTypeFilter"].Value.ToString().Split(',');
                        if (ServiceTypeFilters != null && ServiceTypeFilters.Length > 0)
                        {
                            foreach (string iFilter in ServiceTypeFilters)
                            {
                                if (iFilter == serviceType.ToString())
                                {
                                    BServiceTypeAllowed = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        BServiceTypeAllowed = true;
                    }
                    if (BServiceTypeAllowed)
                    {
                        OrderType oOT = new OrderType(iOrderType, maxPieces, maxWeight);
                        oCol.Add(oOT);
                    }
                    rsTemp.MoveNext();
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to process order types.", ex);
            }
            finally
            {
                if (rsTemp != null)
                {
                    rsTemp.Close();
                    rsTemp = null;
                }
            }
            this.AllowedOrderTypes = oCol;
            return oCol;
        }

        /// <summary>
        /// Builds the allowed list by distance and day rather than by service type or size.
        /// Failures are logged and rethrown, so reads of AllowedOrderTypes and GetDeliveryTime see
        /// them; an order without customer id or with RateChart 0 gets an empty cached list
        /// instead.
        /// </summary>
        private OrderTypeCollection _GetAllowedOrderTypes()
        {
            OrderTypeCollection oCol = new OrderTypeCollection();

            if (_AllowedOrderTypes.Count > 0)
                return _AllowedOrderTypes;

            if (String.IsNullOrEmpty(CustomerInformation.CustomerId) || CustomerInformation.RateChart == 0)
            {
                _AllowedOrderTypes = oCol;
                return _AllowedOrderTypes;
            }

            ADODB.Recordset rsTemp = null;
            try
            {
                rsTemp = ds.GetInternetOrderTypes(this.CustomerInformation.RateChart);
                string[] requiredFields = { "OrderTypeID", "Description" };
                if (!ds.FieldExists(rsTemp, requiredFields))
                {
                    throw new DatabaseFormatException("Unable to retrieve required fields from the database");
                }

                // The ADO Filter keeps rows whose DistanceLimit is null, 0 or at least the order's
                // distance: with Distance 42 a type limited to 30 is dropped and one limited to 50
                // kept. Reading Distance here may run the distance lookup, and a Distance of -1
                // passes every limit.
                rsTemp.Filter = "DistanceLimit=NULL OR DistanceLimit=0 OR DistanceLimit >= " + this.Distance.ToString();
                while (!rsTemp.BOF && !rsTemp.EOF)
                {
                    string sDescription = rsTemp.Fields["Description"].Value.ToString();

                    OrderType oOT = new OrderType(Convert.ToInt64(rsTemp.Fields["OrderTypeID"].Value.ToString()));
                    // Only types for which OrderType.IsServiceableDay accepts DueTimeFrom are
                    // kept, so moving DueTimeFrom to another day can change the list on its next
                    // rebuild.
                    if (oOT.IsServiceableDay(this.DueTimeFrom))
                    {
                        oCol.Add(oOT);
                    }

                    rsTemp.MoveNext();
                }
                _AllowedOrderTypes = oCol;
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to process order types.", ex);
                throw;
            }
            finally
            {
                if (rsTemp != null)
                {
                    rsTemp.Close();
                    rsTemp = null;
                }
            }
            return oCol;
        }

        /// <summary>
        /// Each overload fills in the next missing input and passes it on: the order type from
        /// OrderTypeId, then a freshly computed base rate (not the BaseRate cache), then the
        /// weight, piece and distance charges for the order's Weight, Pieces and Distance.
        /// </summary>
        private OrderItemsCollection _CalculateSurcharges()
        {
            return _CalculateSurcharges(this.OrderTypeId);
        }

        private OrderItemsCollection _CalculateSurcharges(double orderTypeId)
        {
            double baseRate = _GetBaseRate(orderTypeId);
            return _CalculateSurcharges(orderTypeId, baseRate);
        }

        private OrderItemsCollection _CalculateSurcharges(double orderTypeId, double baseRate)
        {
            double weightCharge = _GetWeightCharge(orderTypeId, this.Weight);
            double piecesCharge = _GetPieceCharge(orderTypeId, this.Pieces);
            double distanceCharge = _GetDistanceCharge(orderTypeId, this.Distance);
            return _CalculateSurcharges(orderTypeId, baseRate, weightCharge, piecesCharge, distanceCharge);
        }

        /// <summary>
        /// Builds the priced item list for one order type. It starts with four fixed items (base,
        /// weight, piece and distance charge), adds the surcharges of each chart in
        /// CustomerInformation.SurchargeRateChart, and, when the customer and type are taxable,
        /// appends one tax item per row from ds.CalculateSalesTax. Each Price is a line total:
        /// GetDeliveryRate and _CreateNewSurcharges add Price without multiplying by Quantity.
        /// Later steps read the list built so far, so percentage surcharges and taxes depend on the
        /// order of these steps.
        /// </summary>
        private OrderItemsCollection _CalculateSurcharges(double orderTypeId, double baseRate, double weightCharge, double piecesCharge, double distanceCharge)
        {
            OrderItemsCollection items = new OrderItemsCollection();
            OrderItem item;
            ADODB.Recordset rsTemp, rsInclusions;
            ADODB.Recordset rsTax = null;
            Boolean bTaxable = false;

            item = new OrderItem();
            // Fixed items use the CalculationItemType integer as text for ItemID; GetDeliveryRate
            // compares against these exact strings to keep them out of the surcharge total.
            item.ItemID = ((int)CalculationItemType.BaseRate).ToString();
            item.Price = baseRate;
            item.Quantity = 1;
            items.Add(item);

            item = new OrderItem();
            item.ItemID = ((int)CalculationItemType.WeightCharge).ToString();
            item.Price = weightCharge;
            // Quantity records the order's Weight, Pieces or Distance, while Price holds the
            // charge already computed for that quantity.
            item.Quantity = Weight;
            items.Add(item);

            item = new OrderItem();
            item.ItemID = ((int)CalculationItemType.PieceCharge).ToString();
            item.Price = piecesCharge;
            item.Quantity = Pieces;
            items.Add(item);

            item = new OrderItem();
            item.ItemID = ((int)CalculationItemType.DistanceCharge).ToString();
            item.Price = distanceCharge;
            item.Quantity = Distance;
            items.Add(item);

            // The profile recordset is read below for SurchargeConflict and SalesTaxDate, once per
            // surcharge row and once for tax.
            ADODB.Recordset rsProfile = ds.GetProfile();

            String sOriginState, sDestinationState;

            sOriginState = this.OriginAddress.State;
            sDestinationState = this.DestinationAddress.State;
            if (string.Compare(sOriginState, sDestinationState, true) == 0)
            {
                // Both states are the same
                String sStateToUse = this.OriginAddress.State;
            }
                        
            try
            {
                try
                {
                    // The customer id has single quotes doubled so it stays inside its quoted
                    // parameter; a null id is sent as empty text. Tax status is fetched with the
                    // orderTypeId argument.
                    rsTax = ds.DEPRECATED_FetchGenericRecordsetSP("spGetTaxStatus", "@CustID='" + (this.CustomerInformation.CustomerId ?? "").Replace("'", "''") + "', @OrderTypeID='" + orderTypeId.ToString() + "'", LockTypeEnum.adLockReadOnly);
                }
                catch (Exception ex)
                {
                    _ErrorLog.LogError("Unable to get tax status: " + Environment.NewLine +
                    "@CustID='" + this.CustomerInformation.CustomerId + "', @OrderTypeID='" + orderTypeId.ToString() + "'", ex);
                    throw ex;
                }
                // The tax-status result must pass ds.VerifySingleResult, and a missing Taxable
                // column is thrown as a DatabaseFormatException; every failure in this block
                // aborts the whole calculation.
                ds.VerifySingleResult(rsTax);
                if (ds.FieldExists(rsTax, "Taxable"))
                {
                    // Convert.ToBoolean parses the column's text, so it must read "True" or
                    // "False" in any case; a text of "1" or "0" throws a FormatException and
                    // aborts pricing.
                    if (Convert.ToBoolean(rsTax.Fields["Taxable"].Value.ToString()))
                        bTaxable = true;
                }
                else
                {
                    throw new DatabaseFormatException("Unable to get Tax Status");
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to get tax status.", ex);
                throw ex;
            }
            finally
            {
                if (rsTax != null)
                {
                    rsTax.Close();
                    rsTax = null;
                }
            }

            if (CustomerInformation.SurchargeRateChart.Length > 0)
            {
                // Charts are processed in array order, and each chart's surcharge and inclusion
                // queries use this.OrderTypeId rather than the orderTypeId argument, so a caller
                // pricing another type must set OrderTypeId first, as PlaceOrderBase does.
                for (int i = 0; i <= CustomerInformation.SurchargeRateChart.Length - 1; i++)
                {
                    try
                    {
                        rsInclusions = ds.DEPRECATED_FetchGenericRecordsetSP("spGetSurchargeItemInclusions", "@ChartID='" + this.CustomerInformation.SurchargeRateChart[i].ToString() + "', @OrderType='" + this.OrderTypeId.ToString() + "'", LockTypeEnum.adLockReadOnly);
                    }
                    catch (Exception ex)
                    {
                        _ErrorLog.LogError("Unable to get surcharge item inclusions:" + Environment.NewLine +
                            "@ChartID='" + this.CustomerInformation.SurchargeRateChart[i].ToString() + "', @OrderType='" + this.OrderTypeId.ToString() + "'", ex);
                        throw ex;
                    }

                    try
                    {
                        rsTemp = ds.DEPRECATED_FetchGenericRecordsetSP("spGetSurcharges", "@ChartID='" + this.CustomerInformation.SurchargeRateChart[i].ToString() + "', @OrderType='" + this.OrderTypeId.ToString() + "'", LockTypeEnum.adLockReadOnly);
                    }
                    catch (Exception ex)
                    {
                        _ErrorLog.LogError("Unable to get surcharges:" + Environment.NewLine +
                            "@ChartID='" + this.CustomerInformation.SurchargeRateChart[i].ToString() + "', @OrderType='" + this.OrderTypeId.ToString() + "'", ex);
                        throw ex;
                    }

                    // Keeps surcharges whose BeginDate is before ReadyTimeFrom and whose EndDate
                    // is at or after one day past DueTimeTo: a DueTimeTo at 15:00 on day D
                    // requires an EndDate of 15:00 on day D+1 or later. The dates are written with
                    // DateTime.ToString, so their text follows the current culture.
                    rsTemp.Filter = "BeginDate < #" + this.ReadyTimeFrom.ToString() + "# AND EndDate >= #" + DueTimeTo.AddDays(1).ToString() + "#";


                    try
                    {
                        while (!rsTemp.BOF && !rsTemp.EOF)
                        {
                            OrderItem newItem = new OrderItem();
                            newItem.ItemID = rsTemp.Fields["ItemID"].Value.ToString();
                            // The direct casts unbox, so AdvancedRatingEnabled, IsPercent and
                            // ZonesReverseLookup must hold booleans, pkid an Int32 and rate a
                            // Decimal; any other stored type raises InvalidCastException and
                            // aborts pricing.
                            bool isAdvancedRated = (bool)rsTemp.Fields["AdvancedRatingEnabled"].Value;
                            newItem.Quantity = 1;

                            double itemRate = 0;
                            bool isPercent = (bool)rsTemp.Fields["IsPercent"].Value;

                            // Advanced rating replaces the row's flat rate. Each address's zone
                            // comes from the column named "rateZone" plus the row's zoneSet value
                            // in the recordset from cxtFetch.FetchZones (zoneSet 3 reads
                            // rateZone3), and cxtOrder.AdvancedSurchargeLookup receives both
                            // zones, pkid, reverse flag, rate and percent flag by ref. Only an
                            // array result overrides itemRate and isPercent; any other result
                            // leaves itemRate at 0 and the row's IsPercent as it was.
                            if (isAdvancedRated)
                            {
                                cxtOrder iOrder = new cxtbll.cxtOrder();
                                cxtFetch oFetch = new cxtbll.cxtFetch();
                                bool reverseZoneLookup = (bool)rsTemp.Fields["ZonesReverseLookup"].Value;
                                int multiPK = (int)rsTemp.Fields["pkid"].Value;
                                string zoneSet = "rateZone" + rsTemp.Fields["zoneSet"].Value.ToString();
                                decimal itemRateVal = (decimal)rsTemp.Fields["rate"].Value;
                                Func<AddressEntry, string> zoneFn = (AddressEntry address) =>
                                {
                                    return oFetch.FetchZones(address.Zip, address.Plus4, cxtbll.cxtDetailLevel.EssentialZones, LockTypeEnum.adLockBatchOptimistic, address.Address, address.Latitude, address.Longitude).Fields[zoneSet].Value.ToString();
                                };

                                string originZone = zoneFn(this.OriginAddress);
                                string destZone = zoneFn(this.DestinationAddress);

                                Object lookupRet = null;
                                // isPercent is copied so the by-ref call cannot change it
                                // directly; only element 1 of an array result can.
                                bool isPercentLookup = isPercent;
                                lookupRet = iOrder.AdvancedSurchargeLookup(
                                    ref originZone,
                                    ref destZone,
                                    ref multiPK,
                                    ref reverseZoneLookup,
                                    ref itemRateVal,
                                    ref isPercentLookup
                                    );
                                if (lookupRet is Array)
                                {
                                    object[] oRet = (object[])lookupRet;
                                    itemRate = Convert.ToDouble(oRet[0]);
                                    isPercent = (bool)oRet[1];
                                }
                            }
                            else
                            {
                                itemRate = Convert.ToDouble(rsTemp.Fields["Rate"].Value.ToString());
                            }

                            if (!isPercent)
                            {
                                newItem.Price = itemRate;
                            }
                            else
                            {
                                // A percentage surcharge is itemRate percent of the summed prices
                                // of list items whose ItemID appears in this surcharge's inclusion
                                // rows, matched through SurchargePKID. Rate 10 over a base of 50
                                // and weight charge of 20 gives 0.10 × 70 = 7. Items placed by
                                // earlier surcharge rows or charts count too, and each inclusion
                                // row adds at most one matching item.
                                double itemPrice = 0;
                                rsInclusions.Filter = "SurchargePKID=" + rsTemp.Fields["PKID"].Value.ToString();

                                // MoveFirst on an empty recordset raises an error in ADO, so it
                                // runs only when the filter left rows; with no rows the loop below
                                // adds nothing and the surcharge prices at 0.
                                if (rsInclusions.RecordCount > 0)
                                {
                                    rsInclusions.MoveFirst();
                                }

                                while (!rsInclusions.BOF && !rsInclusions.EOF)
                                {
                                    foreach(OrderItem listedItem in items)
                                    {
                                        if(listedItem.ItemID.ToString() == rsInclusions.Fields["ItemID"].Value.ToString())
                                        {
                                            itemPrice += listedItem.Price;
                                            break;
                                        }
                                    }
                                    rsInclusions.MoveNext();
                                }
                                newItem.Price = (itemRate / 100) * itemPrice;
                            }

                            // An item with the same ItemID is removed first and one item re-added
                            // per the profile's SurchargeConflict: "0" keeps the existing item and
                            // adds the new one only when none existed; "1" keeps the higher price
                            // (existing 5, new 8 gives 8); "2" adds the new price to the existing
                            // item (5 + 8 = 13). Any other value re-adds neither. The re-added
                            // item moves to the end of the list.
                            bool exists = false;
                            OrderItem matchItem = new OrderItem();
                            foreach (OrderItem existingItem in items)
                            {
                                if (existingItem.ItemID.ToString() == newItem.ItemID.ToString())
                                {
                                    exists = true;
                                    matchItem = existingItem;
                                    items.Remove(existingItem);
                                    break;
                                }
                            }

                            if (rsProfile.Fields["SurchargeConflict"].Value.ToString().Equals("0"))
                            {
                                // Overwrite.
                                if (!exists) items.Add(newItem);
                                else items.Add(matchItem);
                            }
                            else if (rsProfile.Fields["SurchargeConflict"].Value.ToString().Equals("1"))
                            {
                                // Use larger.
                                if (!exists || newItem.Price > matchItem.Price)
                                {
                                    items.Add(newItem);
                                }
                                else
                                {
                                    items.Add(matchItem);
                                }
                            }
                            else if (rsProfile.Fields["SurchargeConflict"].Value.ToString().Equals("2"))
                            {
                                // Add.
                                if (!exists) items.Add(newItem);
                                else
                                {
                                    matchItem.Price = matchItem.Price + newItem.Price;
                                    items.Add(matchItem);
                                }
                            }

                            rsTemp.MoveNext();
                        }
                    }
                    catch (Exception ex)
                    {
                        _ErrorLog.LogError("Unable to calculate surcharges.", ex);
                        throw ex;
                    }
                    finally
                    {
                        // Both recordsets are closed after each chart, so every chart in the loop
                        // fetches its own surcharge and inclusion rows.
                        if (rsInclusions != null)
                        {
                            rsInclusions.Close();
                            rsInclusions = null;
                        }
                        if (rsTemp != null)
                        {
                            rsTemp.Close();
                            rsTemp = null;
                        }
                    }
                }
            }
            // The profile's SalesTaxDate chooses which time the tax rates apply to: 0
            // ReadyTimeFrom, 1 ReadyTimeTo, 2 DueTimeFrom, anything else DueTimeTo. Equals
            // compares boxed values, so a column returning a short 0 does not equal the int 0 and
            // falls through to DueTimeTo.
            if (bTaxable)
            {
                ADODB.Recordset rsTaxes = null, rsTaxableItems = null;

                double taxableamount = 0;
                OrderItem taxableitem = new OrderItem();

                try
                {
                    rsTaxableItems = ds.DEPRECATED_FetchGenericRecordsetSP("spGetTaxableItems", "", LockTypeEnum.adLockReadOnly);
                }
                catch (Exception ex)
                {
                    _ErrorLog.LogError("Unable to get taxable items!", ex);
                    throw ex;
                }

                try
                {
                    DateTime salesTaxDate;
                    if (rsProfile.Fields["SalesTaxDate"].Value.Equals(0))
                    {
                        salesTaxDate = this.ReadyTimeFrom;
                    }
                    else if (rsProfile.Fields["SalesTaxDate"].Value.Equals(1))
                    {
                        salesTaxDate = this.ReadyTimeTo;
                    }
                    else if (rsProfile.Fields["SalesTaxDate"].Value.Equals(2))
                    {
                        salesTaxDate = this.DueTimeFrom;
                    }
                    else
                    {
                        salesTaxDate = this.DueTimeTo;
                    }

                    // Each tax row adds one item: TaxRate percent of the summed prices of list
                    // items whose ItemID is found in the ID column of spGetTaxableItems. Taxable
                    // items of 40 and 60 with TaxRate 8 add a tax item of 8. The base is
                    // recomputed for every tax row over the growing list, so a tax item whose
                    // ItemID is itself listed as taxable counts toward the next row's base.
                    rsTaxes = ds.CalculateSalesTax(this.OriginAddress.State.ToUpper(), this.DestinationAddress.State.ToUpper(), salesTaxDate, null);

                    if (!(rsTaxes.EOF && rsTaxes.BOF))
                    {
                        rsTaxes.MoveFirst();

                        // There is a state to tax on, so let's process the taxable orders.
                        while (!rsTaxes.EOF)
                        {
                            rsTaxableItems.MoveFirst();
                            taxableamount = 0;
                            taxableitem = new OrderItem();
                            foreach (OrderItem oItemTemp in items)
                            {
                                rsTaxableItems.MoveFirst();
                                // ItemID is converted to double and back to text, so "5" searches
                                // "ID = 5"; a non-numeric ItemID throws, is logged with the
                                // current tax item and rethrown.
                                rsTaxableItems.Find("ID = " + System.Convert.ToDouble(oItemTemp.ItemID).ToString(), 0, SearchDirectionEnum.adSearchForward);
                                if (!rsTaxableItems.EOF)
                                {
                                    taxableamount += oItemTemp.Price;
                                }
                            }
                            taxableitem.ItemID = rsTaxes.Fields["ItemID"].Value.ToString();
                            taxableitem.Price = (System.Convert.ToDouble(rsTaxes.Fields["TaxRate"].Value) * taxableamount) / 100;
                            taxableitem.Quantity = 1;
                            items.Add(taxableitem);
                            rsTaxes.MoveNext();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _ErrorLog.LogError("Unable to calculate sales tax:" + Environment.NewLine + "Item: " + taxableitem.ItemID + Environment.NewLine + "Price: " + taxableitem.Price.ToString() + Environment.NewLine + "State: " + OriginAddress.State.ToUpper() + "ToState: " + DestinationAddress.State.ToUpper(), ex);
                    throw ex;
                }
                finally
                {
                    if (rsTaxes != null)
                        rsTaxes.Close();
                    if (rsTaxableItems != null)
                        rsTaxableItems.Close();
                }
            }
            return items;
        }

        /// <summary>
        /// Computes the four fixed charges once, passes them into _CalculateSurcharges, and adds
        /// only items whose ItemID is not a fixed id, so those charges are not counted twice. Base
        /// 20, weight 5, pieces 3, distance 10 plus a surcharge of 4 and tax of 3.36 gives 45.36. A
        /// surcharge that merges into a fixed ItemID changes nothing here, because the fixed parts
        /// come from the local variables.
        /// </summary>
        public double GetDeliveryRate()
        {
            return GetDeliveryRate(OrderTypeId);
        }

        public double GetDeliveryRate(long orderTypeId)
        {
            double baseRate = 0;
            double weightCharge = 0;
            double piecesCharge = 0;
            double distanceCharge = 0;
            double surchargeCharge = 0d;

            baseRate = _GetBaseRate(orderTypeId);
            
            weightCharge = _GetWeightCharge(orderTypeId, this.Weight);
            piecesCharge = _GetPieceCharge(orderTypeId, this.Pieces);
            distanceCharge = _GetDistanceCharge(orderTypeId, this.Distance);

            var calcItems = _CalculateSurcharges(orderTypeId, baseRate, weightCharge, piecesCharge, distanceCharge);
            foreach (OrderItem calcItem in calcItems)
            {
                if (calcItem.ItemID != ((int)CalculationItemType.BaseRate).ToString() &&
                    calcItem.ItemID != ((int)CalculationItemType.WeightCharge).ToString() &&
                    calcItem.ItemID != ((int)CalculationItemType.PieceCharge).ToString() &&
                    calcItem.ItemID != ((int)CalculationItemType.DistanceCharge).ToString()) {
                    surchargeCharge += calcItem.Price;
                }
            }
            
            return baseRate + weightCharge + piecesCharge + distanceCharge + surchargeCharge;
        }

        /// <summary>
        /// Throws a CxtException unless the type id as text is in AllowedOrderTypes, whose first
        /// read may run the distance- and day-filtered lookup. The chosen type's GetDueTimeTo gets
        /// ReadyTimeFrom and Distance, and its result is converted through _GetLocalizedDateTime
        /// using the destination zip.
        /// </summary>
        public DateTime GetDeliveryTime(Int64 orderTypeId)
        {
            if (!AllowedOrderTypes.Contains(orderTypeId.ToString()))
            {
                throw new CxtException("Order type " + orderTypeId.ToString() + " is unavailable for this order: order type not setup for this customer");
            }
            DateTime deliveryTime = AllowedOrderTypes[orderTypeId.ToString()].GetDueTimeTo(ReadyTimeFrom, Distance);
            return _GetLocalizedDateTime(deliveryTime, DestinationAddress.Zip);
        }

        /// <summary>
        /// Uses only the first five zip characters and returns the input unchanged for shorter zips
        /// or when the lookup fails, which is logged rather than thrown. The time is sent as
        /// DateTime.ToString text in the current culture, and the Date column is converted back
        /// with Convert.ToDateTime.
        /// </summary>
        private DateTime _GetLocalizedDateTime(DateTime deliveryTime, string zip)
        {
            DateTime localized = deliveryTime;
            if (zip.Length >= 5)
            {
                ADODB.Recordset rsTemp = null;
                try
                {
                    rsTemp = ds.GetLocalizedDateTime(deliveryTime.ToString(), zip.Substring(0, 5));
                    string[] requiredFields = { "Date" };
                    if (!ds.FieldExists(rsTemp, requiredFields))
                    {
                        throw new DatabaseFormatException("Unable to retrieve required fields from the database");
                    }

                    localized = Convert.ToDateTime(rsTemp.Fields["Date"].Value);
                }
                catch (Exception ex)
                {
                    _ErrorLog.LogError("Unable to process the localized date time.", ex);
                }
                finally
                {
                    if (rsTemp != null)
                    {
                        rsTemp.Close();
                        rsTemp = null;
                    }
                }
            }
            return localized;
        }

        /// <summary>
        /// Fills _Distance once. A missing zip leaves -1 and returns without a lookup. With address
        /// validation on, validation and lookup failures are logged and rethrown as a CxtException
        /// (validation errors wrapped twice), so reading Distance can throw; with it off, any
        /// failure stores 0, which is cached like a real distance.
        /// </summary>
        private void _ComputeDistance()
        {
            if (_Distance != -1) // Distance is already computed.
                return;

            if (string.IsNullOrEmpty(OriginAddress.Zip) || string.IsNullOrEmpty(DestinationAddress.Zip))
            {
                _Distance = -1;
                return;
            }
            try
            {
                if (dispConfig.ValidateInternetAddresses)
                {
                    try
                    {
                        OriginAddress.Validate();
                    }
                    catch (Exception ex)
                    {
                        throw new CxtException("Unable to validate the origin address", ex);
                    }
                    try
                    {
                        DestinationAddress.Validate();
                    }
                    catch (Exception ex)
                    {
                        throw new CxtException("Unable to validate the destination address", ex);
                    }
                }
                // The lookup gets both addresses' zip, plus4 and coordinates plus the customer id
                // and OrderTypeId, and its result is converted with Convert.ToInt32.
                _Distance = System.Convert.ToInt32(ds.GetDistanceFromZipCodes(OriginAddress.Zip, OriginAddress.Plus4, DestinationAddress.Zip, DestinationAddress.Plus4, OriginAddress.Latitude, OriginAddress.Longitude, DestinationAddress.Latitude, DestinationAddress.Longitude, CustomerInformation.CustomerId, OrderTypeId));
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to compute the distance between origin and destination.", ex);
                if (dispConfig.ValidateInternetAddresses)
                {
                    throw new CxtException("Unable to compute the distance between origin and destination", ex);
                }
                _Distance = 0;
            }
        }

        /// <summary>
        /// Returns text and leaves _Distance and validation untouched: "0" for a missing zip or on
        /// any failure. It still needs CustomerInformation set, because the customer id is read for
        /// the call.
        /// </summary>
        public string GetDistance(AddressEntry originAddress, AddressEntry destinationAddress)
        {
            string retVal = "0";
            if (string.IsNullOrEmpty(originAddress.Zip) || string.IsNullOrEmpty(destinationAddress.Zip))
            {
                return retVal;
            }
            try
            {
                retVal = ds.GetDistanceFromZipCodes(originAddress.Zip, originAddress.Plus4, destinationAddress.Zip, destinationAddress.Plus4, originAddress.Latitude, originAddress.Longitude, destinationAddress.Latitude, destinationAddress.Longitude, CustomerInformation.CustomerId, OrderTypeId).ToString();
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to compute the distance between origin and destination.", ex);
                retVal = "0";
            }
            return retVal;
        }

        /// <summary>
        /// Passes the customer's RateAdjustment only when CustomerInformation.AdjustItems is true,
        /// otherwise 0. Quantity and order type go through Convert.ToInt32, so a quantity above
        /// int.MaxValue throws an OverflowException. A non-array result is thrown with its text;
        /// element 0 is rounded to two places with Math.Round's default to-even rule, so 2.125
        /// becomes 2.12 and 2.375 becomes 2.38.
        /// </summary>
        private double _GetItemRate(double orderTypeId, Int32 itemId, Int64 itemQuantity)
        {
            object sResult;
            decimal adjustment = 0.0m;
            if(this.CustomerInformation.AdjustItems)
            {
                adjustment = this.CustomerInformation.RateAdjustment;
            }

            try
            {
                sResult = ds.CalculateItemRate(
                    adjustment, 
                    System.Convert.ToInt32(this.CustomerInformation.ItemRateChart), 
                    itemId, 
                    System.Convert.ToInt32(itemQuantity), 
                    System.Convert.ToInt32(orderTypeId),
                    null
                    );
            } catch(Exception ex)
            {
                _ErrorLog.LogError("Unable to calculate item rate: " + Environment.NewLine + "RateAdjustment: " + Convert.ToString(adjustment) + Environment.NewLine + "ItemRateChart: " + CustomerInformation.ItemRateChart.ToString() + Environment.NewLine + "ItemID: " + itemId.ToString() + Environment.NewLine + "ItemQuantity: " + itemQuantity.ToString() + Environment.NewLine + "OrderType: " + orderTypeId.ToString() + Environment.NewLine, ex);
                throw ex;
            }

            if (!(sResult is Array))
            {
                throw new Exception("Error adding Item " + itemId.ToString() + ".  " + sResult.ToString()); 
            }

            return System.Math.Round(Convert.ToDouble(((object[])sResult)[0].ToString()), 2);
        }

        /// <summary>
        /// The single-argument overloads here and below price with the current OrderTypeId.
        /// </summary>
        private double _GetPieceCharge(Int64 quantity)
        {
            return _GetPieceCharge(OrderTypeId, quantity);
        }

        private double _GetPieceCharge(double orderTypeId, Int64 quantity)
        {
            return _GetItemRate(orderTypeId, (int)CalculationItemType.PieceCharge, quantity);
        }

        private double _GetDistanceCharge(Int64 quantity)
        {
            return _GetDistanceCharge(OrderTypeId, quantity);
        }

        /// <summary>
        /// When the profile's DistanceRateMethod equals the boxed int 0, the distance is rated as
        /// is; otherwise it is multiplied by 1.609344 and converted with Convert.ToInt64, which
        /// rounds to nearest: 10 becomes 16, 25 becomes 40, and a Distance of -1 becomes -2. The
        /// profile is fetched on each call, and any failure is logged and returns 0.
        /// </summary>
        private double _GetDistanceCharge(double orderTypeId, Int64 quantity)
        {
            double dRate = 0;
            try
            {
                if (ds.GetProfile().Fields["DistanceRateMethod"].Value.Equals(0))
                {
                    dRate = _GetItemRate(orderTypeId, (int)CalculationItemType.DistanceCharge, quantity);
                }
                else
                {
                    dRate = _GetItemRate(orderTypeId, (int)CalculationItemType.DistanceCharge, Convert.ToInt64(quantity * 1.609344));
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to calculate distance charge.", ex);
            }
            return dRate;
        }

        private double _GetWeightCharge(Int64 quantity)
        {
            return this._GetWeightCharge(OrderTypeId, quantity);
        }

        private double _GetWeightCharge(double orderTypeId, Int64 quantity)
        {
            return _GetItemRate(orderTypeId, (int)CalculationItemType.WeightCharge, quantity);
        }

        /// <summary>
        /// Returns without checking when either address is null or validation is off. Otherwise the
        /// origin is validated and must report Validated equal to CxtAddressValidationState.Valid
        /// as a byte before the destination is validated; the first mismatch throws a CxtException.
        /// </summary>
        private void _ValidateAddressesOrDie()
        {
            if (OriginAddress == null || DestinationAddress == null)
            {
                return;
            }

            if (dispConfig.ValidateInternetAddresses)
            {
                OriginAddress.Validate();
                if (OriginAddress.Validated != Convert.ToByte(CxtLibrary.Address.CxtAddressValidationState.Valid))
                {
                    throw new CxtException("Origin Address is invalid and validation is required for all Internet orders.");
                }

                DestinationAddress.Validate();
                if (DestinationAddress.Validated != Convert.ToByte(CxtLibrary.Address.CxtAddressValidationState.Valid))
                {
                    throw new CxtException("Destination Address is invalid and validation is required for all Internet orders.");
                }
            }
        }

        /// <summary>
        /// Throws for an OrderTypeId of zero or less and otherwise returns true, so a false result
        /// never occurs.
        /// </summary>
        private bool _CheckForRequiredFields()
        {
            if (OrderTypeId <= 0)
            {
                throw new CxtException("Invalid Order Type ID: " + OrderTypeId.ToString());
            }
            return true;
        }

        /// <summary>
        /// Authenticates, binds the customer, normalises times, then either picks the cheapest
        /// order type that meets DueTimeTo (requestOrderType 0) or checks the requested type, and
        /// saves through _SaveOrder. No exception leaves the method: failures come back in Errors,
        /// with the stack trace as InnerError, and OrderResponse null. On success this instance is
        /// returned as OrderResponse with OrderTypeId, OrderTypeName and, when windows were
        /// checked, ReadyTimeTo and DueTimeTo replaced.
        /// </summary>
        public OrderResponseRows PlaceOrderBase(string userId, string password, bool encryptedPassword, string custId, long requestOrderType, bool alwaysCheckTimeWindows)
        {
            // OrderResponseRows is a struct here, which is why both fields are assigned before
            // retVal is used.
            OrderResponseRows retVal;
            retVal.OrderResponse = null;
            retVal.Errors = null;

            UserProfile uProfile = null;
            ADODB.Recordset rsOrderType = null;
            try
            {
                string finalPassword = "";
                ArrayList arrTimeChecks = new ArrayList();
                
                // Both branches pass the password through unchanged; the plain-text branch
                // additionally calls RequestServerToken for the user id on a separate UserProfile
                // before authenticating.
                if (encryptedPassword)
                {
                    finalPassword = password;
                }
                else
                {
                    UserProfile uP = new UserProfile();
                    finalPassword = password;
                    uP.RequestServerToken(userId);
                }

                try
                {
                    uProfile = new UserProfile(userId, finalPassword);
                }
                catch (Exception ex)
                {
                    // Only the message of the authentication failure is kept; the outer catch
                    // turns it into Errors.
                    throw new Exception("Unable to authenticate user: " + ex.Message);
                }

                bool bHasAccess = false;
                foreach (Customer cust in uProfile.Customers)
                {
                    // Customer ids are compared as exact, case-sensitive strings. Without a match
                    // the profile's SelectedCustomer is used and only a warning is logged, so the
                    // order is placed for that customer instead of failing.
                    if (cust.CustomerId == custId)
                    {
                        bHasAccess = true;
                        CustomerInformation = uProfile.Customers[cust.CustomerId];
                        break;
                    }
                }

                if (!bHasAccess)
                {
                    CustomerInformation = uProfile.Customers[uProfile.SelectedCustomer];
                    _ErrorLog.LogWarn(String.Format("The inet user {0} does not have access to custid {1}. Falling back to default custid ({2})", userId, custId, uProfile.Customers[uProfile.SelectedCustomer].CustomerId));
                }

                _User = uProfile;

                // OrderOffsetMinutes from app settings, 0 when absent, extends the deadline:
                // DueTimeTo 14:00 with 30 gives 14:30. A non-numeric setting throws and ends up in
                // Errors.
                Int64 iOrderOffsetMinutes = Convert.ToInt64(ConfigurationManager.AppSettings["OrderOffsetMinutes"] ?? "0");

                DateTime dPossibleDueTimeTo = DateTime.MinValue;
                DateTime dPossibleReadyTimeTo = DateTime.MinValue;
                // The original times are kept so the branch that ignores time windows can restore
                // them after they are pulled forward to server time below.
                DateTime ReadyTimeFromAtStart = ReadyTimeFrom;
                DateTime DueTimeFromAtStart = DueTimeFrom;
                DateTime dTimeNow = DateTime.Parse(ds.GetServerTime());
                if (ReadyTimeFrom < dTimeNow) ReadyTimeFrom = dTimeNow;
                if (DueTimeFrom < dTimeNow) DueTimeFrom = dTimeNow;

                // Every row for the customer's rate chart is a candidate. Rows are skipped when
                // Weight or Pieces exceed a non-zero maximum; the rest get time windows and, if
                // their earliest due time is within maxDateTime, a price from GetDeliveryRate. The
                // cheapest wins, and because the comparison is strict, ties keep the first row
                // seen.
                if (requestOrderType == 0) // No requested order type (use default).
                {
                    // 999999999 is the starting bound, so a candidate priced at that amount or
                    // more is never chosen.
                    double bestCost = 999999999;
                    Int64 bestOrderType = 0;
                    string bestOrderTypeName = "";
                    // Turns false when any row fails a size limit and is never reset, so when
                    // nothing qualifies the error blames quantity even if other rows failed only
                    // on time.
                    bool sizeCheck = true;

                    var maxDateTime = DueTimeTo.AddMinutes(iOrderOffsetMinutes);
                    var alternativeDeadline = maxDateTime.AddDays(1);

                    rsOrderType = ds.DEPRECATED_FetchGenericRecordsetSP("spGetRowsInetOrderTypes", "@ChartID=" + CustomerInformation.RateChart.ToString(), LockTypeEnum.adLockReadOnly);
                    
                    if (rsOrderType.RecordCount > 0)
                    {
                        rsOrderType.MoveFirst();
                        while (!rsOrderType.EOF)
                        {
                            Int32 max = 0;

                            // Empty or DBNull MaxWeight becomes 0, meaning no limit; Weight 120
                            // against MaxWeight 100 skips the row.
                            max = (String.IsNullOrEmpty(Convert.ToString(rsOrderType.Fields["MaxWeight"].Value))) ? 0 : Convert.ToInt32(rsOrderType.Fields["MaxWeight"].Value);
                            if (this.Weight > max && max != 0)
                            {
                                sizeCheck = false;
                                rsOrderType.MoveNext();
                                continue;
                            }

                            max = (String.IsNullOrEmpty(Convert.ToString(rsOrderType.Fields["MaxPieces"].Value))) ? 0 : Convert.ToInt32(rsOrderType.Fields["MaxPieces"].Value);
                            if (this.Pieces > max && max != 0)
                            {
                                sizeCheck = false;
                                rsOrderType.MoveNext();
                                continue;
                            }

                            // OrderTypeId and OrderTypeName are overwritten for each candidate so
                            // GetDeliveryRate and the surcharge queries, which read OrderTypeId,
                            // price that candidate; the winner is written back after the loop, and
                            // Distance is computed once and reused by every candidate.
                            OrderTypeId = Convert.ToInt64(rsOrderType.Fields["OrderTypeID"].Value);
                            OrderTypeName = Convert.ToString(rsOrderType.Fields["Description"].Value);
                            string tempErrors = "";

                            // A non-empty tempErrors is treated as failure and the row is skipped
                            // without logging; otherwise the result is cast to object[] and
                            // elements 0 and 1 are read as the ready-to and due-to times.
                            object timeWindows = ds.GetOrderTimeWindows(Convert.ToInt32(OrderTypeId), Distance, 0, ReadyTimeFrom, DueTimeFrom, ref tempErrors, CustomerInformation.CustomerId);

                            if (tempErrors == "")
                            {
                                object[] times = (object[])timeWindows;
                                DateTime tempReadyTimeTo = (DateTime)times[0];
                                DateTime tempDueTimeTo = (DateTime)times[1];

                                // Let's log possible delivery dates for alternative orders here.
                                if (tempDueTimeTo <= maxDateTime) // can deliver on time
                                {
                                    try
                                    {
                                        // A pricing failure is logged and that candidate dropped,
                                        // so one type that cannot be rated does not stop the
                                        // search.
                                        double candidateCost = GetDeliveryRate(OrderTypeId);
                                        if (candidateCost < bestCost)
                                        {
                                            bestCost = candidateCost;
                                            bestOrderType = OrderTypeId;
                                            bestOrderTypeName = OrderTypeName;
                                            dPossibleReadyTimeTo = tempReadyTimeTo;
                                            dPossibleDueTimeTo = tempDueTimeTo;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _ErrorLog.LogError("OrderType Restriction Error:", ex);
                                    }
                                }
                                else
                                {
                                    // A type missing the deadline by less than a day is listed as
                                    // an alternative: with maxDateTime 14:30, a type due at 09:00
                                    // the next morning is listed, one due two days later is not.
                                    if (tempDueTimeTo <= alternativeDeadline)
                                    {
                                        arrTimeChecks.Add(OrderTypeName + " can deliver this order by: " + tempDueTimeTo.ToString());
                                    }
                                }
                            }

                            rsOrderType.MoveNext();
                        }
                    }
                    try
                    {
                        // bestOrderType 0 means no row qualified; the thrown message is caught
                        // just below and returned with any alternatives.
                        if (bestOrderType == 0 && sizeCheck)
                        {
                            throw new Exception("Unable to find an order type that will deliver this order by " + maxDateTime.ToString());
                        }
                        else if(bestOrderType == 0 && !sizeCheck)
                        {
                            throw new Exception("Unable to find an order type that will deliver with this quantity.");
                        }

                        OrderTypeId = bestOrderType;
                        OrderTypeName = bestOrderTypeName;
                        ReadyTimeTo = dPossibleReadyTimeTo;
                        DueTimeTo = dPossibleDueTimeTo;
                        _SaveOrder();
                        retVal.OrderResponse = this;
                        retVal.Errors = null;
                    }
                    catch (Exception ex)
                    {
                        // Alternatives are appended with <br /> separators, so the error text
                        // contains HTML line breaks.
                        ErrorMessage error = new ErrorMessage(ex.Message);

                        error.InnerError = new ErrorMessage(ex.StackTrace);
                        if (arrTimeChecks.Count > 0)
                        {
                            error.Message += " <br />Alternatives:";
                            foreach (string alternative in arrTimeChecks)
                            {
                                error.Message += "<br /> " + alternative;
                            }
                        }
                        retVal.Errors = error;
                    }
                }
                else // Specific order type provided.
                {
                    // The requested type must appear for the customer's chart; otherwise the final
                    // else returns an error naming type, customer and DueTimeTo. Weight or Pieces
                    // over a non-zero maximum is rejected with the limit in the message.
                    OrderTypeId = requestOrderType;
                    rsOrderType = ds.DEPRECATED_FetchGenericRecordsetSP("spGetRowsInetOrderTypes", "@ChartID=" + CustomerInformation.RateChart.ToString() + ",@OrderTypeID=" + OrderTypeId.ToString(), LockTypeEnum.adLockReadOnly);
                    if (rsOrderType.RecordCount > 0)
                    {
                        rsOrderType.MoveFirst();

                        Int32 max = 0;
                        max = (String.IsNullOrEmpty(Convert.ToString(rsOrderType.Fields["MaxWeight"].Value))) ? 0 : Convert.ToInt32(rsOrderType.Fields["MaxWeight"].Value);
                        if (this.Weight > max && max != 0)
                        {
                            throw new Exception("The weight entered (" + Weight.ToString() + ") is greater than the maximum quantity allowed for this item (" + rsOrderType.Fields["MaxWeight"].Value.ToString() + ")");
                        }

                        max = (String.IsNullOrEmpty(Convert.ToString(rsOrderType.Fields["MaxPieces"].Value))) ? 0 : Convert.ToInt32(rsOrderType.Fields["MaxPieces"].Value);
                        if (this.Pieces > max && max != 0)
                        {
                            throw new Exception("The pieces entered (" + Pieces.ToString() + ") is greater than the maximum quantity allowed for this item (" + rsOrderType.Fields["MaxPieces"].Value.ToString() + ")");
                        }

                        bool bIgnoreTimeWindows = Convert.ToBoolean(rsOrderType.Fields["WebServiceIgnoreTimeWindows"].Value);
                        OrderTypeName = Convert.ToString(rsOrderType.Fields["Description"].Value);

                        // Windows are checked unless the row's WebServiceIgnoreTimeWindows is true
                        // and alwaysCheckTimeWindows is false. When checked, the windows are
                        // fetched once and the order saved only when the earliest due time is
                        // within DueTimeTo plus the offset; otherwise the error states that
                        // earliest time.
                        if (!bIgnoreTimeWindows || alwaysCheckTimeWindows)
                        {
                            var maxDateTime = DueTimeTo.AddMinutes(iOrderOffsetMinutes);
                            var alternativeDeadline = maxDateTime.AddDays(1);
                            
                            string tempErrors = "";
                            object timeWindows = ds.GetOrderTimeWindows(Convert.ToInt32(OrderTypeId), Distance, 0, ReadyTimeFrom, DueTimeFrom, ref tempErrors, CustomerInformation.CustomerId);
                            if (tempErrors != "")
                            {
                                throw new Exception("Unable to calculate order time windows.  " + tempErrors + "." + Environment.NewLine + "OrderType: " + OrderTypeId.ToString() + ", ReadyTimeFrom: " + ReadyTimeFrom.ToString() + ", DueTimeFrom: " + DueTimeFrom.ToString());
                            }

                            object[] times = (object[])timeWindows;
                            DateTime tempReadyTimeTo = (DateTime)times[0];
                            DateTime tempDueTimeTo = (DateTime)times[1];
                            if (tempDueTimeTo <= maxDateTime)
                            {
                                ReadyTimeTo = tempReadyTimeTo;
                                DueTimeTo = tempDueTimeTo;
                                _SaveOrder();
                                retVal.OrderResponse = this;
                                retVal.Errors = null;
                            }
                            else
                            {
                                throw new Exception("Unable to deliver this order by " + maxDateTime.ToString() + "." + Environment.NewLine + "The earliest delivery time is " + tempDueTimeTo.ToString() + ".");
                            }
                        }
                        else
                        {
                            // When windows are skipped, the caller's original ReadyTimeFrom and
                            // DueTimeFrom are restored, ReadyTimeTo and DueTimeTo stay as
                            // supplied, and _ComputeDistance fills the distance if no earlier read
                            // did, before saving.
                            this.ReadyTimeFrom = ReadyTimeFromAtStart;
                            this.DueTimeFrom = DueTimeFromAtStart;
                            _ComputeDistance();
                            _SaveOrder();
                            retVal.OrderResponse = this;
                            retVal.Errors = null;
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to deliver this order using OrderType " + requestOrderType.ToString() + " with custid "+ CustomerInformation.CustomerId + " by " + DueTimeTo.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to place order.", ex);
                retVal.Errors = new ErrorMessage(ex.Message);
                retVal.Errors.InnerError = new ErrorMessage(ex.StackTrace);
            }
            finally
            {
                // The order-type recordset is closed on every path, including after errors were
                // placed in Errors.
                if (rsOrderType != null)
                    rsOrderType.Close();
                rsOrderType = null;
            }
            return retVal;
        }

        /// <summary>
        /// Loads the stored order row and its parcels for OrderId with batch-optimistic locks,
        /// overwrites the row from this object, reconciles parcels by Reference, saves both
        /// recordsets through ds.SaveTransaction and then calls ds.RateOrder. Errors propagate to
        /// the caller and all recordsets are closed either way. Fields of the order row are read
        /// without a RecordCount check, so OrderId must refer to a stored order.
        /// </summary>
        public void UpdateOrder()
        {
            ADODB.Recordset rsTemp = null;
            ADODB.Recordset rsTempOrderParcels = null;
            ADODB.Recordset rsTZ = null;
            ADODB.Recordset rsTempParcelIDs = null;

            try
            {
                rsTZ = ds.DEPRECATED_FetchGenericRecordsetSP("spGetTZBias", null, LockTypeEnum.adLockBatchOptimistic, Type.Missing);
                // TZBias must parse as an Int32, or the update stops here before anything is
                // written.
                int tzBias = Int32.Parse(rsTZ.Fields["TZBias"].Value.ToString());

                // Order Table.
                rsTemp = ds.GetOrder(OrderId.ToString(), LockTypeEnum.adLockBatchOptimistic);

                // Parcel Table.
                rsTempOrderParcels = ds.DEPRECATED_FetchGenericRecordsetSP("spGetOrderParcels", "@OrderID=" + OrderId.ToString(), LockTypeEnum.adLockBatchOptimistic, Type.Missing);


                // The stored order type is kept before OrderType is overwritten, so RateOrder
                // below is told whether it changed: its last argument is true only when the stored
                // type equals OrderTypeId.
                Int32 iOrderType = Convert.ToInt32(rsTemp.Fields["OrderType"].Value);

                _Distance = -1; // Need to recalculate distance since a zipcode or address or plus 4 may have changed.
                // Reading Distance after the reset runs _ComputeDistance with the current
                // addresses; with validation on, a failed lookup throws here before anything is
                // saved.
                rsTemp.Fields["Distance"].Value = Distance;

                // Order Table.
                rsTemp.Fields["OriginName"].Value = util.Truncate(OriginAddress.Name, rsTemp.Fields["OriginName"].DefinedSize);
                rsTemp.Fields["OriginAddress"].Value = util.Truncate(OriginAddress.Address, rsTemp.Fields["OriginAddress"].DefinedSize);
                rsTemp.Fields["OriginCity"].Value = util.Truncate(OriginAddress.City, rsTemp.Fields["OriginCity"].DefinedSize);
                rsTemp.Fields["OriginState"].Value = util.Truncate(OriginAddress.State, rsTemp.Fields["OriginState"].DefinedSize);
                rsTemp.Fields["OriginZip"].Value = util.Truncate(OriginAddress.Zip, rsTemp.Fields["OriginZip"].DefinedSize);
                rsTemp.Fields["OriginPlus4"].Value = util.Truncate(OriginAddress.Plus4, rsTemp.Fields["OriginPlus4"].DefinedSize);
                rsTemp.Fields["OriginLat"].Value = OriginAddress.Latitude;
                rsTemp.Fields["OriginLon"].Value = OriginAddress.Longitude;
                rsTemp.Fields["OriginPhone"].Value = util.Truncate(OriginAddress.PhoneNumber, rsTemp.Fields["OriginPhone"].DefinedSize);
                rsTemp.Fields["OriginComments"].Value = util.Truncate(OriginAddress.OriginComments, rsTemp.Fields["OriginComments"].DefinedSize);
                rsTemp.Fields["OriginValidated"].Value = OriginAddress.Validated;
                rsTemp.Fields["DestName"].Value = util.Truncate(DestinationAddress.Name, rsTemp.Fields["DestName"].DefinedSize);
                rsTemp.Fields["DestAddress"].Value = util.Truncate(DestinationAddress.Address, rsTemp.Fields["DestAddress"].DefinedSize);
                rsTemp.Fields["DestCity"].Value = util.Truncate(DestinationAddress.City, rsTemp.Fields["DestCity"].DefinedSize);
                rsTemp.Fields["DestState"].Value = util.Truncate(DestinationAddress.State, rsTemp.Fields["DestState"].DefinedSize);
                rsTemp.Fields["DestZip"].Value = util.Truncate(DestinationAddress.Zip, rsTemp.Fields["DestZip"].DefinedSize);
                rsTemp.Fields["DestPlus4"].Value = util.Truncate(DestinationAddress.Plus4, rsTemp.Fields["DestPlus4"].DefinedSize);
                rsTemp.Fields["DestLat"].Value = DestinationAddress.Latitude;
                rsTemp.Fields["DestLon"].Value = DestinationAddress.Longitude;
                rsTemp.Fields["DestPhone"].Value = util.Truncate(DestinationAddress.PhoneNumber, rsTemp.Fields["DestPhone"].DefinedSize);
                rsTemp.Fields["DestComments"].Value = util.Truncate(DestinationAddress.DestinationComments, rsTemp.Fields["DestComments"].DefinedSize);
                rsTemp.Fields["DestValidated"].Value = DestinationAddress.Validated;
                rsTemp.Fields["ReadyTimeFrom"].Value = ReadyTimeFrom;
                rsTemp.Fields["ReadyTimeTo"].Value = ReadyTimeTo;
                rsTemp.Fields["DueTimeFrom"].Value = DueTimeFrom;
                rsTemp.Fields["DueTimeTo"].Value = DueTimeTo;
                rsTemp.Fields["SpecialInst"].Value = util.Truncate(SpecialInstructions, rsTemp.Fields["SpecialInst"].DefinedSize);
                rsTemp.Fields["Reference1"].Value = util.Truncate(Reference1, rsTemp.Fields["Reference1"].DefinedSize);
                rsTemp.Fields["Reference2"].Value = util.Truncate(Reference2, rsTemp.Fields["Reference2"].DefinedSize);
                rsTemp.Fields["OrderType"].Value = OrderTypeId;
                // Only the text "NULL" becomes DBNull here; unlike _CreateNewOrder, a ServiceType
                // of "0" is stored as "0".
                if (ServiceType == "NULL")
                {
                    rsTemp.Fields["ServiceType"].Value = DBNull.Value;
                }
                else
                {
                    rsTemp.Fields["ServiceType"].Value = ServiceType;
                }
                rsTemp.Fields["BOL"].Value = util.Truncate(BillOfLading, rsTemp.Fields["BOL"].DefinedSize);
                rsTemp.Fields["MasterBOL"].Value = util.Truncate(MasterBillOfLading, rsTemp.Fields["MasterBOL"].DefinedSize);
                rsTemp.Fields["Manifest1"].Value = util.Truncate(Manifest1, rsTemp.Fields["Manifest1"].DefinedSize);
                rsTemp.Fields["Manifest2"].Value = util.Truncate(Manifest2, rsTemp.Fields["Manifest2"].DefinedSize);
                rsTemp.Fields["Manifest3"].Value = util.Truncate(Manifest3, rsTemp.Fields["Manifest3"].DefinedSize);
                rsTemp.Fields["Pieces"].Value = Pieces;
                rsTemp.Fields["Weight"].Value = Weight;
                // UpdatedBy is the fixed text "ROWS" and UpdatedWhen receives the string returned
                // by ds.GetServerTime.
                rsTemp.Fields["UpdatedBy"].Value = "ROWS";
                rsTemp.Fields["UpdatedWhen"].Value = ds.GetServerTime();

                // Parcels Table.
                // Remove deleted parcels.
                if (rsTempOrderParcels.RecordCount > 0)
                {
                    // A stored parcel whose Reference matches no parcel in Parcels is marked
                    // deleted in the batch. The comparison is exact and case-sensitive, and a null
                    // Reference column compares as an empty string.
                    rsTempOrderParcels.MoveFirst();
                    do
                    {
                        Boolean bcheckParcel = false;
                        // Loop through collection of current parcels
                        foreach (Parcel rPCheck in Parcels)
                        {
                            if (Convert.ToString(rsTempOrderParcels.Fields["Reference"].Value) == rPCheck.Reference)
                            {
                                bcheckParcel = true;
                                break;
                            }
                        }
                        if (!bcheckParcel)
                            rsTempOrderParcels.Delete(AffectEnum.adAffectCurrent);

                        rsTempOrderParcels.MoveNext();
                    }
                    while (!rsTempOrderParcels.EOF);
                }

                // Update.
                foreach (Parcel rP in Parcels)
                {
                    // Find starts at the first record; when no match exists the cursor ends at
                    // EOF. With an empty recordset Find is skipped and BOF and EOF are both true,
                    // so every parcel in Parcels is added as new.
                    if (rsTempOrderParcels.RecordCount > 0)
                    {
                        rsTempOrderParcels.MoveFirst();
                        rsTempOrderParcels.Find("Reference = '" + rP.Reference + "'", 0, SearchDirectionEnum.adSearchForward, BookmarkEnum.adBookmarkFirst);
                    }

                    if (rsTempOrderParcels.BOF || rsTempOrderParcels.EOF)
                    {
                        // A new row gets its PKID from spGenerateOrderParcelID, this OrderId and
                        // Type 0; the fields below are written to whichever row is current, new or
                        // found.
                        rsTempOrderParcels.AddNew(Type.Missing, Type.Missing); // NEW

                        // Only the latest id recordset stays open; the previous one is closed
                        // before the next fetch, and the last is closed in finally.
                        if (rsTempParcelIDs != null)
                            rsTempParcelIDs.Close();
                        rsTempParcelIDs = ds.DEPRECATED_FetchGenericRecordsetSP("spGenerateOrderParcelID", "@IDout=NULL", LockTypeEnum.adLockReadOnly, Type.Missing);
                        rsTempOrderParcels.Fields["PKID"].Value = rsTempParcelIDs.Fields["ParcelID"].Value;
                        rsTempOrderParcels.Fields["OrderID"].Value = OrderId;
                        rsTempOrderParcels.Fields["Type"].Value = 0;
                    }

                    rsTempOrderParcels.Fields["Comment"].Value = util.Truncate(rP.Comment, rsTempOrderParcels.Fields["Comment"].DefinedSize);
                    rsTempOrderParcels.Fields["CustomerMasterParcelId"].Value = util.Truncate(rP.CustomerMasterParcelId, rsTempOrderParcels.Fields["CustomerMasterParcelId"].DefinedSize);
                    rsTempOrderParcels.Fields["CustomerParcelID"].Value = util.Truncate(rP.CustomerParcelId, rsTempOrderParcels.Fields["CustomerParcelID"].DefinedSize);
                    rsTempOrderParcels.Fields["CustomerReference1"].Value = util.Truncate(rP.CustomerReference1, rsTempOrderParcels.Fields["CustomerReference1"].DefinedSize);
                    rsTempOrderParcels.Fields["CustomerReference2"].Value = util.Truncate(rP.CustomerReference2, rsTempOrderParcels.Fields["CustomerReference2"].DefinedSize);
                    // Dimensions above Int16.MaxValue, 32767, are written as 0: a height of 40000
                    // is stored as 0, while 32767 is kept.
                    rsTempOrderParcels.Fields["ParcelHeight"].Value = (rP.Height > Int16.MaxValue) ? 0 : rP.Height;
                    rsTempOrderParcels.Fields["ParcelLength"].Value = (rP.Length > Int16.MaxValue) ? 0 : rP.Length;
                    rsTempOrderParcels.Fields["ParcelWidth"].Value = (rP.Width > Int16.MaxValue) ? 0 : rP.Width;
                    rsTempOrderParcels.Fields["Weight"].Value = rP.Weight;
                    rsTempOrderParcels.Fields["Reference"].Value = util.Truncate(rP.Reference, rsTempOrderParcels.Fields["Reference"].DefinedSize);

                    // A negative ParcelType stores a database null; zero and above are written as
                    // given.
                    if (rP.ParcelType < 0)
                    {
                        rsTempOrderParcels.Fields["ParcelType"].Value = DBNull.Value;
                    }
                    else
                    {
                        rsTempOrderParcels.Fields["ParcelType"].Value = rP.ParcelType;
                    }
                }

                // Order row and parcels are saved together through one ds.SaveTransaction call,
                // and the order is re-rated only after that call returns.
                ds.SaveTransaction(new Recordset[] { rsTemp, rsTempOrderParcels });

                ds.RateOrder(Convert.ToDecimal(OrderId), "Rows", iOrderType, iOrderType == OrderTypeId);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (rsTemp != null)
                    rsTemp.Close();
                if (rsTempOrderParcels != null)
                    rsTempOrderParcels.Close();
                if (rsTempParcelIDs != null)
                    rsTempParcelIDs.Close();
                if (rsTZ != null)
                    rsTZ.Close();

                rsTemp = null;
                rsTempOrderParcels = null;
                rsTempParcelIDs = null;
                rsTZ = null;
            }
        }

        /// <summary>
        /// Takes a new id from ds.GenerateOrderId, stores it in _OrderId at once, then opens the
        /// order recordset for that id, which must be empty or a CxtException stops the save.
        /// Failures of either call are wrapped in a CxtException. Because _OrderId is set first,
        /// OrderId keeps the new id even when this method throws.
        /// </summary>
        private ADODB.Recordset _CreateNewRecord()
        {
            ADODB.Recordset rsTemp = null;
            try
            {
                _OrderId = ds.GenerateOrderId(User.SafeUserName);
                rsTemp = ds.GetOrder(OrderId.ToString(), ADODB.LockTypeEnum.adLockOptimistic);
            }
            catch (Exception ex)
            {
                throw new CxtException("Unable to retrieve fields for the order table", ex);
            }

            if (rsTemp.RecordCount != 0)
            {
                throw new CxtException("Failed: Attempted to overwrite an existing order");
            }
            return rsTemp;
        }

        /// <summary>
        /// With a phone of length p from 1 to 48, the user name is passed to util.Truncate with
        /// limit 49 − p and a space and the phone are appended: a 12-character phone gives limit
        /// 37, and 37 + 1 + 12 is 50. An empty phone, or one of 49 characters or more, passes only
        /// the name with limit 50.
        /// </summary>
        private string _GetCallerName()
        {
            string cn;

            if (User.PhoneNumber.Length < 49 && User.PhoneNumber.Length != 0)
            {
                cn = util.Truncate(User.UserName, 49 - User.PhoneNumber.Length) + " " + User.PhoneNumber;
            }
            else
            {
                cn = util.Truncate(User.UserName, 50);
            }

            return cn;
        }

        /// <summary>
        /// Opens spGetOrderDrivers with the argument "-1" and adds one row keyed by
        /// ds.GeneratePrimaryKey for the current OrderId, so _CreateNewOrder must already have
        /// assigned the id. Fetch failures are logged and rethrown.
        /// </summary>
        private ADODB.Recordset _CreateEmptyOrderDrivers()
        {
            ADODB.Recordset orderDrivers = null;
            try
            {
                orderDrivers = ds.DEPRECATED_FetchGenericRecordsetSP("spGetOrderDrivers", "-1", LockTypeEnum.adLockOptimistic);
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to get empty order drivers recordset", ex);
                throw ex;
            }
            orderDrivers.AddNew(Type.Missing, Type.Missing);
            orderDrivers.Fields["PKID"].Value = ds.GeneratePrimaryKey(User.SafeUserName);
            orderDrivers.Fields["OrderID"].Value = OrderId;
            return orderDrivers;
        }

        /// <summary>
        /// Returns column-name and value pairs as text for the same columns _CreateNewOrder writes
        /// one by one. Unlike that method, ServiceType is passed without the "0" mapping and
        /// Barcode2D is absent. Building the array reads Distance and both internet address points,
        /// so it can trigger the distance lookup.
        /// </summary>
        private string[][] _GetFieldsForDatabase()
        {
            string cn = _GetCallerName();
            string createdBy = "ROWS";
            string originAddressPoint = OriginAddress.GetInternetAddressPoint();
            string destAddressPoint = DestinationAddress.GetInternetAddressPoint();
            return new string[][]
            {
                new string[]{"Status", "1"},
                new string[]{"OrderID", this.OrderId.ToString() },
                new string[]{"CustID", CustomerInformation.CustomerId},
                new string[]{"Caller", this.Caller},
                new string[]{"OriginName", OriginAddress.Name},
                new string[]{"OriginAddress", ds.AppendArguments(OriginAddress.Address, OriginAddress.Suite, " ")},
                new string[]{"OriginCity", OriginAddress.City},
                new string[]{"OriginState", OriginAddress.State},
                new string[]{"OriginZip", OriginAddress.Zip},
                new string[]{"OriginPlus4", OriginAddress.Plus4},
                new string[]{"OriginComments", OriginAddress.OriginComments},
                new string[]{"OriginLat", OriginAddress.Latitude.ToString()},
                new string[]{"OriginLon", OriginAddress.Longitude.ToString()},
                new string[]{"OriginPhone", OriginAddress.PhoneNumber},
                new string[]{"OriginComments", OriginAddress.OriginComments},
                new string[]{"OriginValidated", OriginAddress.Validated.ToString()},
                new string[]{"DestName", DestinationAddress.Name},
                new string[]{"DestAddress", ds.AppendArguments(DestinationAddress.Address, DestinationAddress.Suite, " ")},
                new string[]{"DestCity", DestinationAddress.City},
                new string[]{"DestState", DestinationAddress.State},
                new string[]{"DestZip", DestinationAddress.Zip},
                new string[]{"DestPlus4", DestinationAddress.Plus4},
                new string[]{"DestComments", DestinationAddress.DestinationComments},
                new string[]{"DestLat", DestinationAddress.Latitude.ToString()},
                new string[]{"DestLon", DestinationAddress.Longitude.ToString()},
                new string[]{"DestPhone", DestinationAddress.PhoneNumber},
                new string[]{"DestComments", DestinationAddress.DestinationComments},
                new string[]{"DestValidated", DestinationAddress.Validated.ToString()},
                new string[]{"ReadyTimeFrom", ReadyTimeFrom.ToString()},
                new string[]{"ReadyTimeTo", ReadyTimeTo.ToString()},
                new string[]{"DueTimeFrom", DueTimeFrom.ToString()},
                new string[]{"DueTimeTo", DueTimeTo.ToString()},
                new string[]{"Reference1", Reference1},
                new string[]{"Reference2", Reference2},
                new string[]{"SpecialInst", SpecialInstructions},
                new string[]{"OrderType", OrderTypeId.ToString()},
                new string[]{"CustomerBillingGroup", BillingGroup},
                new string[]{"ServiceType", ServiceType.ToString()},
                new string[]{"Distance", Distance.ToString()},
                new string[]{"Weight", Weight.ToString()},
                new string[]{"Pieces", Pieces.ToString()},
                new string[]{"IsParent", "0"},
                new string[]{"EmailPod", String.IsNullOrEmpty(this.RemoteEmailAddress) ? CustomerInformation.DefaultEmailAddress : RemoteEmailAddress},
                new string[]{"ReadyToDay", "0"},
                new string[]{"DueFromDay", "0"},
                new string[]{"DueToDay", "0"},
                new string[]{"UpdatedBy", createdBy},
                new string[]{"UpdatedWhen", ds.GetServerTime()},
                new string[]{"OriginInetAddressPoint", originAddressPoint},
                new string[]{"DestInetAddressPoint", destAddressPoint},
                new string[]{"EmailOrderConfirmationChecked", NotifyOnConfirmation.ToString()},
                new string[]{"EmailPOPChecked", NotifyOnPickUp.ToString()},
                new string[]{"EmailPODChecked", NotifyOnDelivery.ToString()},                
                new string[]{"Route", "0"},
                new string[]{"RouteStop", "0"},
                new string[]{"OrderDate", ds.GetServerTime()},
                new string[]{"Workstation", createdBy},
                new string[]{"CSR", createdBy},
                new string[]{"CreatedBy", createdBy},                
                new string[]{"InetUserID", User.UserName},
                new string[]{"SpecialInst", this.SpecialInstructions},
                new string[]{"ParcelType", ParcelType.ToString()},
                new string[]{"BOL", this.BillOfLading.ToString()},
                new string[]{"MasterBOL", this.MasterBillOfLading.ToString()},
                new string[]{"Manifest1", this.Manifest1.ToString()},
                new string[]{"Manifest2", this.Manifest2.ToString()},
                new string[]{"Manifest3", this.Manifest3.ToString()},
                new string[]{"CaltevexDeliveryIdentifier", this.CaltevexDeliveryIdentifier.ToString()},
                new string[]{"CaltevexDeliveryLegIdentifier", this.CaltevexDeliveryLegIdentifier.ToString()},
                new string[]{"CaltevexOriginAddressType", this.CaltevexOriginAddressType.ToString()},
                new string[]{"CaltevexDestAddressType", this.CaltevexDestAddressType.ToString()},
                new string[]{"CaltevexQuotedPrice", this.CaltevexQuotedPrice.ToString()},
                new string[]{"CaltevexSettledPrice", this.CaltevexSettledPrice.ToString()},
            };
        }

        /// <summary>
        /// Gets the new id and an empty recordset from _CreateNewRecord, adds one row and writes
        /// every column through AddValueToRecordSet, so empty text and "NULL" become database nulls
        /// and long varchar text is cut. Values are passed as text: times from DateTime.ToString,
        /// booleans as "True"/"False", numbers from ToString. Reading Distance here can run the
        /// distance lookup.
        /// </summary>
        private ADODB.Recordset _CreateNewOrder()
        {
            ADODB.Recordset rsTemp;
            try
            {
                rsTemp = _CreateNewRecord();
            }
            catch (Exception ex)
            {
                throw new CxtException("Unable to create a placeholder order", ex);
            }

            // The rest of the order records handles orders with no problems.
            rsTemp.AddNew(Type.Missing, Type.Missing);
            // OrderID is written from the id _CreateNewRecord just generated; _SaveOrder reads it
            // back from this field.
            this.AddValueToRecordSet(ref rsTemp, "Status", "1");
            this.AddValueToRecordSet(ref rsTemp, "OrderID", this.OrderId.ToString());
            this.AddValueToRecordSet(ref rsTemp, "CustID", CustomerInformation.CustomerId);
            this.AddValueToRecordSet(ref rsTemp, "Caller", this.Caller);
            this.AddValueToRecordSet(ref rsTemp, "OriginName", OriginAddress.Name);
            this.AddValueToRecordSet(ref rsTemp, "OriginAddress", ds.AppendArguments(OriginAddress.Address, OriginAddress.Suite, " "));
            this.AddValueToRecordSet(ref rsTemp, "OriginCity", OriginAddress.City);
            this.AddValueToRecordSet(ref rsTemp, "OriginState", OriginAddress.State);
            this.AddValueToRecordSet(ref rsTemp, "OriginZip", OriginAddress.Zip);
            this.AddValueToRecordSet(ref rsTemp, "OriginPlus4", OriginAddress.Plus4);
            this.AddValueToRecordSet(ref rsTemp, "OriginComments", OriginAddress.OriginComments);
            this.AddValueToRecordSet(ref rsTemp, "OriginLat", OriginAddress.Latitude.ToString());
            this.AddValueToRecordSet(ref rsTemp, "OriginLon", OriginAddress.Longitude.ToString());
            this.AddValueToRecordSet(ref rsTemp, "OriginPhone", OriginAddress.PhoneNumber);
            this.AddValueToRecordSet(ref rsTemp, "OriginValidated", OriginAddress.Validated.ToString());
            this.AddValueToRecordSet(ref rsTemp, "DestName", DestinationAddress.Name);
            this.AddValueToRecordSet(ref rsTemp, "DestAddress", ds.AppendArguments(DestinationAddress.Address, DestinationAddress.Suite, " "));
            this.AddValueToRecordSet(ref rsTemp, "DestCity", DestinationAddress.City);
            this.AddValueToRecordSet(ref rsTemp, "DestState", DestinationAddress.State);
            this.AddValueToRecordSet(ref rsTemp, "DestZip", DestinationAddress.Zip);
            this.AddValueToRecordSet(ref rsTemp, "DestPlus4", DestinationAddress.Plus4);
            this.AddValueToRecordSet(ref rsTemp, "DestComments", DestinationAddress.DestinationComments);
            this.AddValueToRecordSet(ref rsTemp, "DestLat", DestinationAddress.Latitude.ToString());
            this.AddValueToRecordSet(ref rsTemp, "DestLon", DestinationAddress.Longitude.ToString());
            this.AddValueToRecordSet(ref rsTemp, "DestPhone", DestinationAddress.PhoneNumber);
            this.AddValueToRecordSet(ref rsTemp, "DestValidated", DestinationAddress.Validated.ToString());
            this.AddValueToRecordSet(ref rsTemp, "ReadyTimeFrom", ReadyTimeFrom.ToString());
            this.AddValueToRecordSet(ref rsTemp, "ReadyTimeTo", ReadyTimeTo.ToString());
            this.AddValueToRecordSet(ref rsTemp, "DueTimeFrom", DueTimeFrom.ToString());
            this.AddValueToRecordSet(ref rsTemp, "DueTimeTo", DueTimeTo.ToString());
            this.AddValueToRecordSet(ref rsTemp, "Reference1", Reference1);
            this.AddValueToRecordSet(ref rsTemp, "Reference2", Reference2);
            this.AddValueToRecordSet(ref rsTemp, "SpecialInst", SpecialInstructions);
            this.AddValueToRecordSet(ref rsTemp, "OrderType", OrderTypeId.ToString());
            this.AddValueToRecordSet(ref rsTemp, "CustomerBillingGroup", BillingGroup);
            // A ServiceType of "0" is mapped to "NULL" and, like the default "NULL", stored as a
            // database null. Any other value is stored as text; if saving then hits the
            // service-type foreign key, _SaveOrder reports that service type as missing.
            this.AddValueToRecordSet(ref rsTemp, "ServiceType", ServiceType == "0" ? "NULL" : ServiceType);
            this.AddValueToRecordSet(ref rsTemp, "Distance", Distance.ToString());
            this.AddValueToRecordSet(ref rsTemp, "Weight", Weight.ToString());
            this.AddValueToRecordSet(ref rsTemp, "Pieces", Pieces.ToString());
            this.AddValueToRecordSet(ref rsTemp, "IsParent", "0");
            // An empty RemoteEmailAddress falls back to the customer's DefaultEmailAddress; if
            // that is empty too, EmailPod becomes a database null.
            this.AddValueToRecordSet(ref rsTemp, "EmailPod", String.IsNullOrEmpty(this.RemoteEmailAddress) ? CustomerInformation.DefaultEmailAddress : RemoteEmailAddress);
            this.AddValueToRecordSet(ref rsTemp, "ReadyToDay", "0");
            this.AddValueToRecordSet(ref rsTemp, "DueFromDay", "0");
            this.AddValueToRecordSet(ref rsTemp, "DueToDay", "0");
            this.AddValueToRecordSet(ref rsTemp, "UpdatedBy", "ROWS");
            this.AddValueToRecordSet(ref rsTemp, "UpdatedWhen", ds.GetServerTime());
            this.AddValueToRecordSet(ref rsTemp, "OriginInetAddressPoint", OriginAddress.GetInternetAddressPoint());
            this.AddValueToRecordSet(ref rsTemp, "DestInetAddressPoint", DestinationAddress.GetInternetAddressPoint());
            this.AddValueToRecordSet(ref rsTemp, "EmailOrderConfirmationChecked", NotifyOnConfirmation.ToString());
            this.AddValueToRecordSet(ref rsTemp, "EmailPOPChecked", NotifyOnPickUp.ToString());
            this.AddValueToRecordSet(ref rsTemp, "EmailPODChecked", NotifyOnDelivery.ToString());
            this.AddValueToRecordSet(ref rsTemp, "Route", "0");
            this.AddValueToRecordSet(ref rsTemp, "RouteStop", "0");
            this.AddValueToRecordSet(ref rsTemp, "OrderDate", ds.GetServerTime());
            this.AddValueToRecordSet(ref rsTemp, "Workstation", "ROWS");
            this.AddValueToRecordSet(ref rsTemp, "CSR", "ROWS");
            this.AddValueToRecordSet(ref rsTemp, "CreatedBy", "ROWS");
            this.AddValueToRecordSet(ref rsTemp, "InetUserID", User.UserName);
            this.AddValueToRecordSet(ref rsTemp, "SpecialInst", this.SpecialInstructions);
            this.AddValueToRecordSet(ref rsTemp, "ParcelType", ParcelType.ToString());
            this.AddValueToRecordSet(ref rsTemp, "BOL", this.BillOfLading);
            this.AddValueToRecordSet(ref rsTemp, "MasterBOL", this.MasterBillOfLading);
            this.AddValueToRecordSet(ref rsTemp, "Manifest1", this.Manifest1);
            this.AddValueToRecordSet(ref rsTemp, "Manifest2", this.Manifest2);
            this.AddValueToRecordSet(ref rsTemp, "Manifest3", this.Manifest3);
            this.AddValueToRecordSet(ref rsTemp, "CaltevexDeliveryIdentifier", this.CaltevexDeliveryIdentifier);
            this.AddValueToRecordSet(ref rsTemp, "CaltevexDeliveryLegIdentifier", this.CaltevexDeliveryLegIdentifier);
            this.AddValueToRecordSet(ref rsTemp, "CaltevexOriginAddressType", this.CaltevexOriginAddressType);
            this.AddValueToRecordSet(ref rsTemp, "CaltevexDestAddressType", this.CaltevexDestAddressType);
            this.AddValueToRecordSet(ref rsTemp, "CaltevexQuotedPrice", this.CaltevexQuotedPrice.ToString());
            this.AddValueToRecordSet(ref rsTemp, "CaltevexSettledPrice", this.CaltevexSettledPrice.ToString());
            this.AddValueToRecordSet(ref rsTemp, "Barcode2D", this.Barcode2D);
            return rsTemp;
        }

        /// <summary>
        /// Null, empty or the literal text "NULL" all store DBNull. Only fields whose ADO type name
        /// is adVarChar are shortened to DefinedSize: a 60-character value for a 50-wide adVarChar
        /// field keeps its first 50 characters, while adWChar or adVarWChar fields receive the full
        /// text.
        /// </summary>
        private void AddValueToRecordSet(ref ADODB.Recordset rsTemp, string fieldName, string fieldValue)
        {
            if (fieldValue == "NULL" || String.IsNullOrEmpty(fieldValue))
            {
                rsTemp.Fields[fieldName].Value = DBNull.Value;
            } else
            {
                if (rsTemp.Fields[fieldName].Type.ToString() == "adVarChar" && fieldValue.Length > rsTemp.Fields[fieldName].DefinedSize)
                {
                    rsTemp.Fields[fieldName].Value = fieldValue.Substring(0, rsTemp.Fields[fieldName].DefinedSize);
                } else
                {
                    rsTemp.Fields[fieldName].Value = fieldValue;
                }
            }
        }

        /// <summary>
        /// Opens spGetOrderParcels for order -1 to get an empty parcel recordset, then for each
        /// parcel takes a new id from spGenerateOrderParcelID, writes it back to the Parcel's
        /// ParcelId and adds a row. An id failure is logged and aborts the save; a failure while
        /// filling a row is only logged, leaving a partly filled row that still gets Type 0. A null
        /// Parcels gives an empty recordset.
        /// </summary>
        private ADODB.Recordset _CreateNewOrderParcels(double orderId)
        {
            ADODB.Recordset rsOrderParcels = null;
            try
            {
                try
                {
                    rsOrderParcels = ds.DEPRECATED_FetchGenericRecordsetSP("spGetOrderParcels", "@OrderID=-1", LockTypeEnum.adLockOptimistic);  // table setup with no records                
                }
                catch (Exception ex)
                {
                    _ErrorLog.LogError("Unable to get order parcels table structure.", ex);
                    throw ex;
                }

                ADODB.Recordset rsNewParcelIDs = null;

                if (Parcels != null)
                {
                    foreach (Parcel rP in Parcels)
                    {
                        try
                        {
                            rsNewParcelIDs = ds.DEPRECATED_FetchGenericRecordsetSP("spGenerateOrderParcelID", "@IDout=NULL", LockTypeEnum.adLockReadOnly);
                            rP.ParcelId = Convert.ToInt64(rsNewParcelIDs.Fields["ParcelID"].Value);
                        }
                        catch (Exception ex)
                        {
                            _ErrorLog.LogError("Unable to generate a new order parcel ID.", ex);
                            throw ex;
                        }
                        finally
                        {
                            if (rsNewParcelIDs != null)
                            {
                                rsNewParcelIDs.Close();
                                rsNewParcelIDs = null;
                            }
                        }

                        try
                        {
                            rsOrderParcels.AddNew(Type.Missing, Type.Missing);
                            // Text values are written as given here, without the DefinedSize
                            // truncation UpdateOrder applies.
                            rsOrderParcels.Fields["PKID"].Value = rP.ParcelId;
                            rsOrderParcels.Fields["OrderID"].Value = orderId;
                            rsOrderParcels.Fields["Comment"].Value = rP.Comment;
                            rsOrderParcels.Fields["CustomerParcelID"].Value = rP.CustomerParcelId;
                            rsOrderParcels.Fields["CustomerMasterParcelID"].Value = rP.CustomerMasterParcelId;
                            rsOrderParcels.Fields["CustomerReference1"].Value = rP.CustomerReference1;
                            rsOrderParcels.Fields["CustomerReference2"].Value = rP.CustomerReference2;
                            rsOrderParcels.Fields["Reference"].Value = rP.Reference;
                            rsOrderParcels.Fields["Weight"].Value = rP.Weight;
                            // As in UpdateOrder, dimensions above 32767 are stored as 0 and a
                            // negative ParcelType as a database null.
                            rsOrderParcels.Fields["ParcelLength"].Value = (rP.Length > Int16.MaxValue) ? 0 : rP.Length;
                            rsOrderParcels.Fields["ParcelWidth"].Value = (rP.Width > Int16.MaxValue) ? 0 : rP.Width;
                            rsOrderParcels.Fields["ParcelHeight"].Value = (rP.Height > Int16.MaxValue) ? 0 : rP.Height;
                            if (rP.ParcelType < 0)
                            {
                                rsOrderParcels.Fields["ParcelType"].Value = DBNull.Value;
                            }
                            else
                            {
                                rsOrderParcels.Fields["ParcelType"].Value = rP.ParcelType;
                            }
                        }
                        catch (Exception ex)
                        {
                            _ErrorLog.LogError("Error when adding Parcel", ex);
                        }
                        rsOrderParcels.Fields["Type"].Value = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to create order parcels.", ex);
                throw;
            }
            if (rsOrderParcels == null)
            {
                throw new CxtException("Unable to create order parcels");
            }
            return rsOrderParcels;
        }

        /// <summary>
        /// Returns the spGetOrderStatus recordset for the id with an optimistic lock and adds no
        /// rows; any failure is logged and wrapped in a CxtException.
        /// </summary>
        private ADODB.Recordset _CreateNewOrderStatus(double orderId)
        {
            try
            {
                return ds.DEPRECATED_FetchGenericRecordsetSP("spGetOrderStatus", "@OrderID='" + orderId.ToString() + "'", LockTypeEnum.adLockOptimistic);
            } catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to create a new OrderStatus entry.", ex);
                throw new CxtException("Unable to create a new OrderStatus entry.", ex);
            }
        }

        /// <summary>
        /// Adds one row for the order, with UpdatedBy set to the user name and UserData0 through
        /// UserData12 set to empty strings; User must be set, and failures are logged and wrapped
        /// in a CxtException.
        /// </summary>
        private ADODB.Recordset _CreateNewOrderUserData(double orderId)
        {
            try
            {
                ADODB.Recordset rsUserData = ds.DEPRECATED_FetchGenericRecordsetSP("spGetOrderUserFields", "@OrderID='" + orderId.ToString() + "'", LockTypeEnum.adLockOptimistic);

                rsUserData.AddNew(Type.Missing, Type.Missing);
                rsUserData.Fields["UpdatedBy"].Value = User.UserName;
                rsUserData.Fields["OrderID"].Value = orderId;
                rsUserData.Fields["UserData0"].Value = "";
                rsUserData.Fields["UserData1"].Value = "";
                rsUserData.Fields["UserData2"].Value = "";
                rsUserData.Fields["UserData3"].Value = "";
                rsUserData.Fields["UserData4"].Value = "";
                rsUserData.Fields["UserData5"].Value = "";
                rsUserData.Fields["UserData6"].Value = "";
                rsUserData.Fields["UserData7"].Value = "";
                rsUserData.Fields["UserData8"].Value = "";
                rsUserData.Fields["UserData9"].Value = "";
                rsUserData.Fields["UserData10"].Value = "";
                rsUserData.Fields["UserData11"].Value = "";
                rsUserData.Fields["UserData12"].Value = "";
                return rsUserData;
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to create a new OrderUserData entry.", ex);
                throw new CxtException("Unable to create a new OrderUserData entry.", ex);
            }
        }

        /// <summary>
        /// Prices the order through the parameterless _CalculateSurcharges chain, so the base rate
        /// and item charges are recomputed here, and adds one row per priced item with its own
        /// primary key. The sum of all item prices, taxes included, becomes _OrderPrice; on an
        /// exception it propagates and _OrderPrice keeps its previous value.
        /// </summary>
        private ADODB.Recordset _CreateNewSurcharges()
        {
            ADODB.Recordset rsItems;
            double total = 0;

            try
            {
                rsItems = ds.DEPRECATED_FetchGenericRecordsetSP("spGetOrderItems", "-1", LockTypeEnum.adLockOptimistic);
                foreach (OrderItem orderItem in _CalculateSurcharges())
                {
                    total += orderItem.Price;
                    rsItems.AddNew(Type.Missing, Type.Missing);
                    rsItems.Fields["OrderItemID"].Value = ds.GeneratePrimaryKey(User.SafeUserName);
                    rsItems.Fields["OrderID"].Value = this.OrderId;
                    rsItems.Fields["ItemID"].Value = orderItem.ItemID;
                    rsItems.Fields["Quantity"].Value = orderItem.Quantity;
                    rsItems.Fields["Price"].Value = orderItem.Price;
                }
            }
            catch (Exception)
            {
                throw;
            }
            _OrderPrice = total;
            return rsItems;
        }

        string _GenerateConfirmationPostData()
        {
            // The key is util.Sha1Hash of OrderId's text followed by RemoteOrderId's text, so ids
            // 1234 and 98 hash the string "123498".
            string key = util.Sha1Hash(this.OrderId.ToString() + this.RemoteOrderId.ToString());

            string soapEnvelope = "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">";
            string soapBody = "  <soap:Body>";
            string soapBodyInner = "    <UpdateRowsOrderStatus xmlns=\"http://www.lordevan.com/webservices\">";
            // The envelope is assembled by concatenation with a CONFIRMED status for
            // RemoteOrderId; the timestamp is local time in round-trip "o" format, which includes
            // the UTC offset.
            return
              soapEnvelope + soapBody + soapBodyInner +
              "      <orderId>" + this.RemoteOrderId.ToString() + "      </orderId>" +
              "      <statusType>CONFIRMED</statusType>" +
              "      <key>" + key + "</key>" +
              "      <timeStamp>" + DateTime.Now.ToString("o") + "      </timeStamp>" + // Pass timestamp in ISO-8601 format
              "      <argument1></argument1>" +
              "      <argument2></argument2>" +
              "    </UpdateRowsOrderStatus>" +
              "  </soap:Body>" +
              "</soap:Envelope>";
        }

        /// <summary>
        /// Thread.Sleep takes milliseconds, so the calling thread is held for 30 seconds before the
        /// send is attempted.
        /// </summary>
        void _SendRemoteConfirmationMessageDelayed()
        {
            System.Threading.Thread.Sleep(30 * 1000);
            _SendRemoteConfirmationMessage();
        }

        /// <summary>
        /// Returns false without sending or queueing when RemoteOrderId or OrderId is not positive
        /// or no URI is set. Otherwise it POSTs the envelope as UTF-8 text/xml with a SOAPAction
        /// header and counts success when the response body contains the lowercase text "true"
        /// anywhere. Exceptions are swallowed, and every unsuccessful attempt falls through to
        /// _QueueRemoteConfirmationMessage before returning false.
        /// </summary>
        bool _SendRemoteConfirmationMessage()
        {
            if (RemoteOrderId <= 0 || OrderId <= 0 || String.IsNullOrEmpty(RemoteWebServiceUri))
            {
                return false;
            }
            try
            {
                string postData = _GenerateConfirmationPostData();

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                System.Net.WebRequest webreq = System.Net.WebRequest.Create(RemoteWebServiceUri);

                webreq.ContentType = "text/xml; charset=utf-8";
                // ContentLength is the UTF-8 byte count, not postData.Length; the two differ once
                // any character needs more than one byte.
                webreq.ContentLength = bytes.Length;
                webreq.Headers.Add("SOAPAction", "\"http://www.lordevan.com/webservices/UpdateRowsOrderStatus\"");
                webreq.Method = "POST";
                System.IO.Stream os = webreq.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);
                os.Close();
                using (System.Net.WebResponse webresp = webreq.GetResponse())
                using (System.IO.StreamReader reader = new System.IO.StreamReader(webresp.GetResponseStream()))
                {
                    if (reader.ReadToEnd().IndexOf("true") > -1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            _QueueRemoteConfirmationMessage();
            return false;
        }

        /// <summary>
        /// Checks the same conditions as the send, then stores the local order id, the SOAPAction
        /// value, the envelope and the URL through spInsertROWSQueue, with single quotes doubled
        /// because each value sits inside a quoted parameter. Failures are logged and not rethrown.
        /// </summary>
        void _QueueRemoteConfirmationMessage()
        {
            try
            {
                if (RemoteOrderId <= 0 || OrderId <= 0 || String.IsNullOrEmpty(RemoteWebServiceUri))
                {
                    return;
                }
                ds.DEPRECATED_FetchGenericRecordsetSP(
                    "spInsertROWSQueue",
                    "@LocalOrderID=" + this.OrderId.ToString() + ", @Action='http://www.lordevan.com/webservices/UpdateRowsOrderStatus', @XML='" + _GenerateConfirmationPostData().Replace("'", "''") + "', @URL='" + this.RemoteWebServiceUri.Replace("'", "''") + "'",
                    LockTypeEnum.adLockReadOnly
                );
            }
            catch (Exception e)
            {
                _ErrorLog.LogError("Unable to queue remote confirmation message.", e);
            }
        }

        /// <summary>
        /// Builds every recordset for a new order, then saves them in one ds.SaveOrder call and
        /// rates the order. _CreateNewOrder must run first because it generates OrderId, and the
        /// drivers, items, parcels and user-data rows all stamp that id. When RemoteOrderId is
        /// positive, the remote link is inserted before the order itself. If that insert reports
        /// false, the order is not saved and the failure is thrown.
        /// </summary>
        private bool _SaveOrder()
        {
            ADODB.Recordset rsNewOrder;
            ADODB.Recordset rsNewDrivers;
            ADODB.Recordset rsNewItems;
            ADODB.Recordset rsNewOrderParcels;
            ADODB.Recordset rsNewOrderUserData;

            // _CreateNewOrder must run first, and the saved id and type are read back from the new
            // row so RateOrder receives the values written; OrderType was stored from text.
            rsNewOrder = _CreateNewOrder();
            Decimal savedOrderId = System.Convert.ToDecimal(rsNewOrder.Fields["OrderID"].Value.ToString());
            Int32 savedOrderType = System.Convert.ToInt32(rsNewOrder.Fields["OrderType"].Value);

            // The child recordsets are built before the try, so a failure in any of them,
            // including the full repricing in _CreateNewSurcharges, propagates straight to the
            // caller without this method's logging.
            rsNewDrivers = _CreateEmptyOrderDrivers();
            rsNewItems = _CreateNewSurcharges();
            rsNewOrderParcels = _CreateNewOrderParcels(OrderId);
            rsNewOrderUserData = _CreateNewOrderUserData(OrderId);
            try
            {
                bool storedRemoteOrder = true;

                if (RemoteOrderId > 0)
                {
                    // A null email or URI is sent as an empty string; a false result skips the
                    // save and throws.
                    storedRemoteOrder = ds.InsertRemoteOrder(this.OrderId.ToString(), this.RemoteOrderId.ToString(), RemoteEmailAddress?? "", RemoteWebServiceUri?? "");
                }

                if (storedRemoteOrder)
                {
                    ds.SaveOrder(rsNewOrder, rsNewDrivers, rsNewItems, true, rsNewOrderParcels, rsNewOrderUserData);
                    ds.RateOrder(savedOrderId, "Rows", savedOrderType, true);
                } else
                {
                    throw new CxtException("Unable to insert remote order.");
                }
                return true;
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to save order.", ex);
                // A foreign-key violation whose message mentions tblServiceTypes and ServiceTypeID
                // is recognised by substring matching and rethrown with a message naming
                // this.ServiceType, keeping the original as the inner exception; any other error
                // is rethrown unchanged.
                if (ex.Message.Contains("statement conflicted with the FOREIGN KEY constraint") && ex.Message.Contains("tblServiceTypes") && ex.Message.Contains("ServiceTypeID"))
                {
                    throw new Exception("Service type " + this.ServiceType + " does not exist. Please select a valid service type available on the receiving system or enter \"0\" for all available service types.", ex);
                }
                throw;
            }
            finally
            {
                // All five recordsets are closed whether the save succeeded or threw.
                if (rsNewOrder != null)
                {
                    rsNewOrder.Close();
                    rsNewOrder = null;
                }
                if (rsNewDrivers != null)
                {
                    rsNewDrivers.Close();
                    rsNewDrivers = null;
                }
                if (rsNewItems != null)
                {
                    rsNewItems.Close();
                    rsNewItems = null;
                }
                if (rsNewOrderParcels != null)
                {
                    rsNewOrderParcels.Close();
                    rsNewOrderParcels = null;
                }
                if (rsNewOrderUserData != null)
                {
                    rsNewOrderUserData.Close();
                    rsNewOrderUserData = null;
                }
            }
        }

        #endregion
    }
}
