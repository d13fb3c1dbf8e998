/*
 * Holds one customer's profile and rate-chart settings, loaded from a data row, and fetches the
 * customer's address book only when it is first read. Constructors run Initialize first, so the
 * customer id wrapper exists before any id is set. _GetCustomerProfile looks up the customer by id
 * and passes the single row to FillCustomerRequiredFields. That method parses the fields and then
 * fills any empty rate charts from the server defaults. The AddressBook property loads its entries
 * through FillAddressBook on first access and keeps them for later reads.
 */
using System;
using System.Xml.Serialization;


namespace com.lordevan.Rows {
    public class Customer {
        public int CachedAddressPointId = 0;
        public bool Default = false;
        /// <summary>
        /// Created by Initialize; the CustomerId getter and setter both dereference it, so it must
        /// exist before either runs.
        /// </summary>
        SafeString _CustomerId = null;
        string _CustomerName = null;
        string _DefaultEmailAddress = null;
        decimal _RateAdjustment = default(decimal);
        long _RateChart = 0;
        bool _AdjustItems = false;
        long _ItemRateChart = 0;
        long[] _SurchargeRateChart = new long[0];
        AddressBookCollection _AddressBook = null;
        public string CustomerId {
            get {
                return _CustomerId.ToString();
            }
            set {
                _CustomerId.EncodeCustomerId(value);
            }
        }
        public string CustomerName {
            get {
                return _CustomerName;
            }
            set {

            }
        }
        public string DefaultEmailAddress {
            get {
                return _DefaultEmailAddress;
            }
        }
        public decimal RateAdjustment {
            get {
                return _RateAdjustment;
            }
        }
        public long RateChart {
            get {
                return _RateChart;
            }
        }
        public bool AdjustItems {
            get {
                return _AdjustItems;
            }
        }
        public long ItemRateChart {
            get {
                return _ItemRateChart;
            }
        }
        public long[] SurchargeRateChart {
            get {
                return _SurchargeRateChart;
            }
        }
        /// <summary>
        /// Excluded from XML serialization, so serializing a customer does not trigger the address
        /// book load.
        /// </summary>
        [XmlIgnore()]
        public AddressBookCollection AddressBook {
            get {
                // The collection is assigned before FillAddressBook runs because FillAddressBook
                // adds through this property; with the field already set, those nested reads
                // return it instead of recursing.
                if (_AddressBook == null) {
                    _AddressBook = new AddressBookCollection();
                    try {
                        FillAddressBook();
                    } catch (NotAuthenticatedException) {
                    } catch {
                        _AddressBook = null;
                        throw;
                    }
                }

                return _AddressBook;
            }
        }

        private ErrorLog<Customer> _ErrorLog = new ErrorLog<Customer>();
        private Utilities util = new Utilities();
        private DataAccess ds = new DataAccess();

        public Customer() {
            Initialize();
        }
        public Customer(string customerId) {
            Initialize();
            // Runs after Initialize, since the setter needs the SafeString it creates.
            CustomerId = customerId;
        }

        private void _AssignDefaultsToEmptyRateCharts() {
            // Do nothing, no empty rate charts
            if (ItemRateChart > 0 && RateChart > 0 && SurchargeRateChart.Length > 0) return;

            // One or more of the rate charts were empty in the customer's record, so
            // we'll fetch the default rate charts chosen for this server
            var defaultRates = ds.FetchDefaultRateCharts();

            // Each chart is replaced only while still unset and only by a positive default.
            // Example: item 0, rate 12 and surcharge empty, with defaults 5, 7 and 9, gives item
            // 5, rate 12 and surcharge [9].
            if (_ItemRateChart == 0 && defaultRates.ItemRateChart > 0) _ItemRateChart = defaultRates.ItemRateChart;
            if (_RateChart == 0 && defaultRates.RateChart > 0) _RateChart = defaultRates.RateChart;
            if (_SurchargeRateChart.Length == 0 && defaultRates.SurchargeRateChart > 0) _SurchargeRateChart = new[] { defaultRates.SurchargeRateChart };
        }

        internal void _GetCustomerProfile() {
            // With no id there is nothing to query, and the fields keep their current values.
            if (util.IsStringEmpty(CustomerId)) return;
            var cst = ds.GetCustomers(CustomerId); 
            ds.VerifySingleResult(cst); 

            // Only the first row is read, after ds.VerifySingleResult has checked the result.
            FillCustomerRequiredFields(cst.Rows[0]); 
        }

        public void FillCustomerRequiredFields(System.Data.DataRow customer) {
            _DefaultEmailAddress = customer["DefaultEmailAddress"].ToString() ?? "";

            _AdjustItems = Convert.ToBoolean(customer["ApplyRateAdjustToItems"].ToString());
            _CustomerName = util.Truncate(customer["LocalName"].ToString(), 50);
            _RateAdjustment = Convert.ToDecimal(customer["RateAdjustment"].ToString());
            // Empty chart columns leave the current values, so _AssignDefaultsToEmptyRateCharts
            // can fill them afterwards.
            if (!string.IsNullOrEmpty(customer["RateChart"].ToString())) _RateChart = Convert.ToInt64(customer["RateChart"].ToString());
            if (!string.IsNullOrEmpty(customer["ItemRateChart"].ToString())) _ItemRateChart = Convert.ToInt64(customer["ItemRateChart"].ToString());
            // A comma list such as "3,8" becomes [3, 8]; a non-numeric entry makes long.Parse
            // throw.
            if (!string.IsNullOrEmpty(customer["SurchargeRateChartList"].ToString())) _SurchargeRateChart = Array.ConvertAll(customer["SurchargeRateChartList"].ToString().Split(','), s => long.Parse(s));
            _AssignDefaultsToEmptyRateCharts();
        }
        
        private void FillAddressBook() {
            ADODB.Recordset rstAddressBook = null;
            try {
                // Single quotes in the id are doubled inside the parameter string, so a'b is sent
                // as 'a''b'.
                rstAddressBook = ds.DEPRECATED_FetchGenericRecordsetSP("spRowsGetCustomerAddressPoints", "@CustID='" + CustomerId.Replace("'", "''") + "',@CachedAddressPoint=" + CachedAddressPointId.ToString());
            } catch (Exception ex) {
                _ErrorLog.LogError("Unable to get customer address points for CustID: " + CustomerId + ".", ex);
                throw ex;
            }

            // Make sure the returned recordset has everything we need.
            var addressBookFields = new string[] { "PointID", "Name", "Address", "City", "State", "Zip", "Plus4", "OriginComments", "DestComments", "Validated", "Phone", "Barcode" };
            
            // An empty recordset skips the loop and leaves an empty address book.
            while (!rstAddressBook.BOF && !rstAddressBook.EOF) {
                // Checked on every row; a failure closes the recordset and throws, and the
                // AddressBook getter then drops the rows already added.
                if (ds.FieldExists(rstAddressBook, addressBookFields)) {
                    var newItem = new AddressEntry();
                    var validated = rstAddressBook.Fields["Validated"].Value.ToString();

                    // Point ids get an L prefix, so PointID 42 becomes L42.
                    newItem.AddressId = "L" + rstAddressBook.Fields["PointID"].Value.ToString();
                    newItem.Barcode = rstAddressBook.Fields["Barcode"].Value.ToString();
                    newItem.Name = rstAddressBook.Fields["Name"].Value.ToString();
                    newItem.Address = rstAddressBook.Fields["Address"].Value.ToString();
                    newItem.City = rstAddressBook.Fields["City"].Value.ToString();
                    newItem.State = rstAddressBook.Fields["State"].Value.ToString();
                    newItem.Zip = rstAddressBook.Fields["Zip"].Value.ToString();
                    newItem.Plus4 = rstAddressBook.Fields["Plus4"].Value.ToString();
                    // A non-numeric Validated value leaves the entry's default.
                    if (util.IsNumeric(validated)) newItem.Validated = Convert.ToInt32(validated);
                    newItem.OriginComments = rstAddressBook.Fields["OriginComments"].Value.ToString();
                    newItem.DestinationComments = rstAddressBook.Fields["DestComments"].Value.ToString();
                    newItem.PhoneNumber = rstAddressBook.Fields["Phone"].Value.ToString();

                    this.AddressBook.Add(newItem);
                } else {
                    rstAddressBook.Close();
                    throw new DatabaseFormatException("Query did not return expected fields for the customer's address book");
                }

                rstAddressBook.MoveNext();
            }
            rstAddressBook.Close();
        }

        /// <summary>
        /// Resets the rate charts to the zero and empty values that
        /// _AssignDefaultsToEmptyRateCharts treats as unset.
        /// </summary>
        private void Initialize() {
            _CustomerId = new SafeString();
            _AdjustItems = false;
            _ItemRateChart = 0;
            _RateAdjustment = 0;
            _RateChart = 0;
            _SurchargeRateChart = new long[0];
        }


    }


}
