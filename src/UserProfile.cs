/*
 * Builds an authenticated user's profile. The constructors authenticate through _authentication
 * and throw AuthenticationFailedException on empty or rejected credentials; for normal users they
 * then load user details, the session's customer and the allowed customer list.
 * IsUserAuthenticated checks only that UserName and AuthenticationToken are non-empty, and it
 * guards AddCustomer, SaveProfile and each Fill method. Changing SelectedCustomer validates the id
 * against Customers and writes it to the session record through SaveProfile. AddressBook is loaded
 * lazily on first read, for the selected customer only.
 */
using System;
using ADODB;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Converters;

namespace com.lordevan.Rows
{
    public class UserProfile
    {
        #region Fields (4) 

        public int CachedAddressPointId;
        private bool blnViewRouteStops;

        /// <summary>
        /// Null means not yet loaded; the AddressBook getter fills it on first read and resets it
        /// to null after a failed load so the next read retries.
        /// </summary>
        private AddressBookCollection _AddressBook;
        private ErrorLog<UserProfile> _ErrorLog = new ErrorLog<UserProfile>();
        private double _RateAdjustment;
        /// <summary>
        /// UserName, the tokens and the hashed password all read through this instance, so
        /// IsUserAuthenticated depends on what Authenticate left in it.
        /// </summary>
        private Authentication _authentication = new Authentication();
        /// <summary>
        /// Allowed customers; the SelectedCustomer setter and AddCustomer check membership against
        /// this collection before accepting an id.
        /// </summary>
        private CustomerCollection _Customers = new CustomerCollection();
        private DataAccess ds = new DataAccess();
        private string _EmailAddress = "";
        
        private string _FriendlyName = "";
        private string _PhoneNumber = "";
        /// <summary>
        /// An empty string means no customer is selected; FillAddressBook returns without querying
        /// in that case.
        /// </summary>
        private string _SelectedCustomer = "";


        #endregion Fields 

        #region Properties (7) 
        public bool ViewRouteStops => blnViewRouteStops;

        public AddressBookCollection AddressBook
        {
            get
            {
                if (_AddressBook == null)
                {
                    _AddressBook = new AddressBookCollection();
                    
                    try
                    {
                        // FillAddressBook adds entries directly to _AddressBook, so the empty
                        // collection must exist before the call.
                        FillAddressBook();    
                    }
                    catch (NotAuthenticatedException)
                    {
                    }
                    catch
                    {
                        // Other failures discard the partly filled book and rethrow, so the next
                        // read starts over; a NotAuthenticatedException instead leaves an empty,
                        // non-null book that later reads return without retrying.
                        _AddressBook = null;
                        throw;
                    }
                }

                return _AddressBook;
            }
        }

        public String FriendlyName
        {
            get
            {
                return _FriendlyName;
            }
        }

        public String UserName
        {
            get
            {
                return _authentication.UserName;
            }
            // Assignments are ignored; the value always comes from _authentication.
            set
            {               
            }
        }

        public SafeString SafeUserName
        {
            get
            {
                return _authentication.SafeUserName;
            }
        }

        public String AuthenticationToken
        {
            get
            {
                return _authentication.AuthenticationToken;
            }
        }

        public SafeString SafeAuthenticationToken
        {
            get
            {
                return _authentication.SafeAuthenticationToken;
            }
        }

        public CustomerCollection Customers
        {
            get
            {
                return _Customers;
            }
            set
            {
            }
        }
        public String EmailAddress
        {
            get
            {
                return _EmailAddress;
            }
            set
            {
            }
        }

        public String HashedPassword
        {
            get
            {
                return _authentication.HashedPassword;
            }
        }

        public String PhoneNumber
        {
            get
            {
                return _PhoneNumber;
            }
            set
            {
            }
        }

        public String SelectedCustomer
        {
            get
            {
                return _SelectedCustomer;
            }
            set
            {
                
                if (!IsUserAuthenticated())
                {
                    throw new NotAuthenticatedException("User is not authenticated");
                }

                if (!Customers.Contains(value))
                {
                    throw new UnvalidatedInputException("Input is not present in the user's list of allowed customers: UserName='" + UserName + "', Value='" + value + "'");
                }

                // The field must hold the new id before SaveProfile runs, because SaveProfile
                // reads _SelectedCustomer to compare against and write into the session record.
                _SelectedCustomer = value;
                SaveProfile();
            }
        }

        public String ServerToken
        {
            get
            {
                return _authentication.ServerToken;
            }
        }

        public double RateAdjustment
        {
            get
            {
                return _RateAdjustment;
            }
        }

        #endregion Properties 

        #region Constructors (3) 

        public UserProfile()
        {
        }

        public UserProfile(String userName, String password, bool isXTrackingBingUser)
        {
            // Null or empty credentials are rejected before any call to Authenticate.
            if (String.IsNullOrEmpty(userName) || String.IsNullOrEmpty(password))
            {
                throw new AuthenticationFailedException("UserName or AuthToken were not supplied");
            }

            if (!_authentication.Authenticate(userName, password))
            {
                throw new AuthenticationFailedException("Unable to authenticate user: UserName='" + userName + "'");
            }

            // When isXTrackingBingUser is true, only authentication runs, leaving Customers empty,
            // SelectedCustomer empty and the user details at their initial values.
            if (!isXTrackingBingUser)
            {
                // Order matters: FillUserInformation resets the user fields and adds the default
                // customer, then FillSessionInformation replaces the selection with the session's
                // customer, then FillCustomerList adds the rest. If the first two steps added two
                // different customers, Count is already 2 and the list query is skipped.
                FillUserInformation();
                FillSessionInformation();
                FillCustomerList();
            }
        }
        /// <summary>
        /// Delegates with the flag false, so the full load runs; authenticationToken is passed in
        /// the password position.
        /// </summary>
        public UserProfile(String userName, String authenticationToken)
            : this(userName, authenticationToken, false)
        {
        }

        // overloaded to allow usertype parameter requirement
        public UserProfile(String userName, String password, UserType userType)
        {
            if (String.IsNullOrEmpty(userName) || String.IsNullOrEmpty(password))
            {
                throw new AuthenticationFailedException("UserName or AuthToken were not supplied");
            }

            if (!_authentication.Authenticate(userName, password))
            {
                throw new AuthenticationFailedException("Unable to authenticate user: UserName='" + userName + "'");
            }

            // Only UserType.Normal loads profile data; any other type stops after authentication.
            if (userType == UserType.Normal)
            {
                FillUserInformation();
                FillSessionInformation();
                FillCustomerList();
            }
        }
        #endregion Constructors 

        #region Methods (9) 

        // Private Methods (7) 

        private void AddCustomer(String customerId)
        {
            // Adds the customer without marking it as the default.
            AddCustomer(customerId, false);
        }

        private void AddCustomer(String customerId, bool setDefault)
        {
            SafeString safeCustomerId = new SafeString();

            if (!IsUserAuthenticated())
            {
                throw new NotAuthenticatedException("User is not authenticated");
            }

            try
            {
                // EncodeCustomerId drops characters other than digits and dots. It throws when the
                // input is longer than 10 characters or when the result does not parse as a whole
                // number from 0 to Int32.MaxValue. For example, "12a" becomes "12", while "1.5"
                // throws.
                safeCustomerId.EncodeCustomerId(customerId);
            }
            catch (UnvalidatedInputException ex)
            {
                throw new UnvalidatedInputException("Invalid CustomerID: " + customerId, ex);
            }

            // Ids already in the list are skipped, so a repeated call neither reloads the profile
            // nor changes the existing entry's Default flag.
            if (!Customers.Contains(safeCustomerId.ToString()))
            {
                Customer customer = new Customer(safeCustomerId.ToString());

                // The profile is loaded before the customer is added, so a failure here leaves
                // Customers unchanged.
                customer._GetCustomerProfile();
                customer.Default = setDefault;
                Customers.Add(customer);
            }

        }
        private bool IsUserAuthenticated()
        {
            return (!String.IsNullOrEmpty(this.UserName) && !String.IsNullOrEmpty(this.AuthenticationToken));
        }

        private void FillAddressBook()
        {
            Recordset rstAddressBook = null;
            
            if (!IsUserAuthenticated())
            {
                throw new NotAuthenticatedException("User is not authenticated");
            }

            // With no selected customer, the method returns before querying and the book stays
            // empty.
            if (SelectedCustomer == "")
            {
                return;
            }

            try
            {
                // SqlSafe doubles single quotes in the user name, so O'Brien becomes O''Brien, and
                // it drops characters outside the printable range before the name is spliced into
                // the parameter string.
                rstAddressBook = ds.DEPRECATED_FetchGenericRecordsetSP("spRowsGetInetAddressPoints", "@UserID='" + new SafeString().SqlSafe(UserName) + "',@CachedAddressPoint=" + CachedAddressPointId.ToString(), LockTypeEnum.adLockReadOnly);
                
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to retrieve address points for Internet user: " + UserName +".", ex);
                throw ex;
            }
            
            string[] requiredFields = { "Name", "Address", "City", "State", "Zip", "Plus4", "OriginComments", "DestComments", "Validated", "Phone", "Barcode" };

            while (!rstAddressBook.BOF && !rstAddressBook.EOF)
            {
                // Fields are checked on every row; a mismatch closes the recordset and throws, and
                // the AddressBook getter then discards any entries already added.
                if (ds.FieldExists(rstAddressBook, requiredFields))
                {
                    AddressEntry currentEntry = new AddressEntry();
                    String validated = rstAddressBook.Fields["Validated"].Value.ToString();

                    // Ids get a U prefix; for example, PointID 42 becomes U42.
                    currentEntry.AddressId = "U" + rstAddressBook.Fields["PointID"].Value.ToString();
                    currentEntry.Barcode = rstAddressBook.Fields["Barcode"].Value.ToString();
                    currentEntry.Name = rstAddressBook.Fields["Name"].Value.ToString();
                    currentEntry.Address = rstAddressBook.Fields["Address"].Value.ToString();
                    currentEntry.City = rstAddressBook.Fields["City"].Value.ToString();
                    currentEntry.State = rstAddressBook.Fields["State"].Value.ToString();
                    currentEntry.Zip = rstAddressBook.Fields["Zip"].Value.ToString();
                    currentEntry.Plus4 = rstAddressBook.Fields["Plus4"].Value.ToString();
                    currentEntry.Suite = rstAddressBook.Fields["Address2"].Value.ToString();

                    // Non-numeric text, such as an empty string, leaves Validated at whatever
                    // AddressEntry initializes it to.
                    if (new Utilities().IsNumeric(validated))
                    {
                        currentEntry.Validated = Convert.ToInt32(validated);
                    }

                    currentEntry.OriginComments = rstAddressBook.Fields["OriginComments"].Value.ToString();
                    currentEntry.DestinationComments = rstAddressBook.Fields["DestComments"].Value.ToString();
                    currentEntry.PhoneNumber = rstAddressBook.Fields["Phone"].Value.ToString();

                    _AddressBook.Add(currentEntry);
                }
                else
                {
                    rstAddressBook.Close();
                    rstAddressBook = null;

                    // In the interest of security we don't disclose our failures
                    _ErrorLog.LogError("Query did not return expected fields for the user's address book.");
                    throw new DatabaseFormatException("Query did not return expected fields for the user's address book");
                }

                rstAddressBook.MoveNext();
            }
            rstAddressBook.Close();
        }       

        private void FillCustomerList()
        {
            Recordset rstCustomerList = null;
            DataTable dt = new DataTable();
            DataAccess ds = new DataAccess();
            Customer customer = new Customer();

            // With more than one customer already loaded, the list is treated as filled and the
            // query is skipped; with zero or one customer, the query runs.
            if (_Customers.Count > 1)
            {
                return;
            }

            if (!IsUserAuthenticated())
            {
                throw new NotAuthenticatedException("User is not authenticated");
            }

            try
            {
                rstCustomerList = ds.DEPRECATED_FetchGenericRecordsetSP("spROWS_GetInternetUserCustomers", "@UserID='" + new SafeString().SqlSafe(UserName) + "'", LockTypeEnum.adLockReadOnly);
                dt = ds.RecordSetToDataTable(rstCustomerList);
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to retrieve the customer list for Internet user: " + UserName + ".", ex);
                throw ex;
            }            
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];

                // The column check sits inside the loop, so an empty result never reaches it. When
                // there are rows, a missing CustID or CustName closes the recordset and throws on
                // the first row.
                if (dt.Columns.Contains("CustID") && dt.Columns.Contains("CustName"))
                {
                    try
                    {
                        customer = new Customer(dr["CustID"].ToString());
                        customer.FillCustomerRequiredFields(dr);
                        Customers.Add(customer);
                    }
                    catch (Exception ex)
                    {
                        _ErrorLog.LogError("Unable to retrieve customer information.", ex);
                        // A customer that fails to load is logged and skipped, so the remaining
                        // rows are still added.
                        continue;
                    }
                }
                else
                {
                    rstCustomerList.Close();
                    throw new DatabaseFormatException("Query against the database did not return the expected fields");
                }
            }
            rstCustomerList.Close();
        }

        public String RequestServerToken(String userName)
        {
            Authentication localAuthenticationObject = new Authentication();
            String serverToken = String.Empty;

            try
            {
                serverToken = localAuthenticationObject.RequestServerToken(userName);
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to request server token for user '" + userName + "'", ex);
            }

            // On any failure the error is logged and an empty string is returned instead of
            // throwing.
            return serverToken;
        }

        public String RequestServerTokenXTracking(String userName)
        {
            Authentication localAuthenticationObject = new Authentication();
            String serverToken = String.Empty;

            try
            {
                serverToken = localAuthenticationObject.RequestServerTokenXTracking(userName);
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to request server token for user '" + userName + "'", ex);
            }

            return serverToken;
        }

        private void SaveProfile()
        {
            Recordset rstSessionStatus = new RecordsetClass();
            bool modified = false;

            if (!this.IsUserAuthenticated())
            {
                throw new NotAuthenticatedException("User is not authenticated");
            }

            // Optimistic locking is requested because this recordset may be written back, unlike
            // the read-only fetch in FillSessionInformation.
            rstSessionStatus = ds.FetchSession(SafeUserName, SafeAuthenticationToken, LockTypeEnum.adLockOptimistic);
            ds.VerifySingleResult(rstSessionStatus);

            if (ds.FieldExists(rstSessionStatus, "CustID"))
            {
                if (rstSessionStatus.Fields["CustID"].Value.ToString() != _SelectedCustomer)
                {
                    rstSessionStatus.Fields["CustID"].Value = _SelectedCustomer;
                    // The name comes from the Customers indexer keyed by the same id, so the id
                    // must already be in Customers, which the SelectedCustomer setter checks.
                    rstSessionStatus.Fields["CustName"].Value = _Customers[_SelectedCustomer].CustomerName;
                    modified = true;
                }               
            }
            else
            {
                rstSessionStatus.Close();
                throw new DatabaseFormatException("Customer ID does not exist in the returned query");
            }

            if (modified)
            {
                // Only runs when the stored CustID differed, so an unchanged selection writes
                // nothing.
                ds.SaveTransaction(rstSessionStatus);
            }

            rstSessionStatus.Close();
        }

        public void FillSessionInformation()
        {
            Recordset rstSessionStatus;
            string customerId = "";

            if (!IsUserAuthenticated())
            {
                throw new NotAuthenticatedException("User is not authenticated");
            }

            rstSessionStatus = ds.FetchSession(SafeUserName, SafeAuthenticationToken, LockTypeEnum.adLockReadOnly);
            ds.VerifySingleResult(rstSessionStatus);

            //
            //  Get the customer information from the session information
            //
            if (ds.FieldExists(rstSessionStatus, "CustID"))
            {
                // A session record without a CustID field skips this block and leaves the
                // selection as FillUserInformation set it.
                customerId = rstSessionStatus.Fields["CustID"].Value.ToString();

                if (!String.IsNullOrEmpty(customerId))
                {
                    // The session's customer is added as the default before being selected; if it
                    // is already in Customers, the existing entry is kept as it was.
                    AddCustomer(customerId, true);
                    _SelectedCustomer = customerId;
                }
                else
                {
                    rstSessionStatus.Close();
                    throw new DatabaseFormatException("The expected default customer fields were not present in the user's session");
                }
            }
            rstSessionStatus.Close();
        }

        public void FillUserInformation()
        {
            string customerId = "";
            // These are reset first so a repeat call keeps no earlier friendly name, selection or
            // rate adjustment; _EmailAddress is not reset here.
            _FriendlyName = "";
            _SelectedCustomer = "";
            _RateAdjustment = 0;

            if (!IsUserAuthenticated())
            {
                throw new NotAuthenticatedException("User is not authenticated");
            }
            System.Data.DataTable rstUserInformation = ds.GetInternetUsers(UserName);

            ds.VerifySingleResult(rstUserInformation);
            System.Data.DataRow dr = rstUserInformation.Rows[0];


            //
            //  Get the customer information from the user information
            //
            if (rstUserInformation.Columns.Contains("CustID"))
            {
                // CustID is required; its value becomes both a default customer and the selection.
                customerId = dr["CustID"].ToString();
                AddCustomer(customerId, true);
                _SelectedCustomer = customerId;
            }
            else
            {
                // The message reports whether CustID and CustName were present; CustID is always
                // False on this path.
                throw new DatabaseFormatException("The expected default customer fields were not present in the user's session: " + rstUserInformation.Columns.Contains("CustID").ToString() + ", " + rstUserInformation.Columns.Contains("CustName").ToString());
            }

            if (rstUserInformation.Columns.Contains("Email"))
            {
                string email = dr["Email"].ToString();

                if (!String.IsNullOrEmpty(email))
                {
                    SafeString safeEmail = new SafeString();

                    // EncodeEmail has no length limit here and drops characters other than
                    // letters, digits, @, -, _, ., + and &, so a quote or space is removed from
                    // the address without an error.
                    safeEmail.EncodeEmail(email);
                    _EmailAddress = safeEmail.ToString();
                }
                else
                {
                    // Only the local variable is cleared; _EmailAddress keeps its current value.
                    email = "";
                }
            }

            if (rstUserInformation.Columns.Contains("FriendlyName"))
            {
                string friendly = dr["FriendlyName"].ToString();

                if (!String.IsNullOrEmpty(friendly))
                {
                    SafeString safeFriendly = new SafeString();

                    // EncodeFriendlyName allows 50 characters; a longer name is cut and then
                    // throws UnvalidatedInputException out of this method.
                    safeFriendly.EncodeFriendlyName(friendly);
                    _FriendlyName = safeFriendly.ToString();
                }
                else
                {
                    // An empty FriendlyName value falls back to the user name; if the column is
                    // missing, _FriendlyName stays empty.
                    _FriendlyName = UserName;
                }
            }

            if (rstUserInformation.Columns.Contains("UserRateAdjustment"))
            {
                _RateAdjustment = Convert.ToDouble(dr["UserRateAdjustment"].ToString());
            }
            else
            {
                throw new DatabaseFormatException("Result does not contain a UserRateAdjustment");
            }

            if (rstUserInformation.Columns.Contains("ViewRouteStops"))
            {
                // A direct unboxing cast: the column must hold a boolean, and a DBNull value
                // throws InvalidCastException.
                blnViewRouteStops = (bool) dr["ViewRouteStops"];
            }
        }
        #endregion Methods     
    }
}
