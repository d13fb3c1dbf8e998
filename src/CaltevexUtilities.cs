/*
 * Turns incoming delivery-exchange transactions into the application's order records and sends an
 * ACCEPTED or REJECTED reply for each one. ProcessCaltevexTransactions sends each transaction to a
 * handler chosen by its operation. For create, update and ship, the delivery handler works through
 * each leg: it claims the leg's tracking number in an in-memory list, looks up a matching order
 * through a stored procedure, then updates that order or places a new one. Tell operations mark a
 * cancelled order's status. Helper methods turn parties into address entries, packages into
 * parcels, and measurements into pounds or inches, and parse strings into the schema's enum types
 * without regard to case. A namespace manager built from a document's root element records the
 * prefix bound to each known schema namespace, and read-only properties expose those prefixes.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using com.lordevan.Rows;
using ADODB;


namespace com.lordevan.Rows
{
    /// <summary>
    /// Instance state is limited to the namespace prefixes captured by GetCaltevexNamespaceManager
    /// and an error log. Each processing method creates its own DataAccess, so separate calls share
    /// nothing but that state and the static CaltevexOrdersMemory claim list.
    /// </summary>
    public class CaltevexUtilities
    {
        #region --- Private Constants -------------------------------------------
        const string CALTEVEX_USERNAME = "_caltevex";
        const string CALTEVEX_PASSWORD = "YOUR_PASSWORD_HERE";
        #endregion
        #region --- Private Attributes ------------------------------------------
        /// <summary>
        /// Records a failure from either transaction handler together with a summary line naming
        /// the order id and tracking number. The failed leg or activity is still reported to the
        /// caller in the returned text.
        /// </summary>
        private ErrorLog<CaltevexUtilities> _ErrorLog = new ErrorLog<CaltevexUtilities>();
        /// <summary>
        /// Built by GetCaltevexNamespaceManager and replaced on each call. It is null until the
        /// first call.
        /// </summary>
        private XmlNamespaceManager _namespaceManager;
        /// <summary>
        /// Each prefix field holds the prefix that the most recent document bound to one known
        /// schema namespace. A field stays an empty string when that document does not declare the
        /// namespace.
        /// </summary>
        private string _NAMESPACE_DEFAULT = "";
        private string _NAMESPACE_ACTIVITY = "";
        private string _NAMESPACE_DELIVERY = "";
        private string _NAMESPACE_XMLMIME = "";
        #endregion

        #region --- Properties --------------------------------------------------
        /// <summary>
        /// Returns the manager built by the most recent GetCaltevexNamespaceManager call, or null
        /// if that method has not run yet.
        /// </summary>
        public XmlNamespaceManager NamespaceManager
        {
            get
            {
                return _namespaceManager;
            }
        }
        /// <summary>
        /// These prefix properties only reflect the last document passed to
        /// GetCaltevexNamespaceManager. Read them after that call, and read them again after any
        /// later call with a different document.
        /// </summary>
        public string NAMESPACE_DEFAULT
        {
            get
            {
                return _NAMESPACE_DEFAULT;
            }
        }
        public string NAMESPACE_ACTIVITY
        {
            get
            {
                return _NAMESPACE_ACTIVITY;
            }
        }
        public string NAMESPACE_DELIVERY
        {
            get
            {
                return _NAMESPACE_DELIVERY;
            }
        }
        public string NAMESPACE_XMLMIME
        {
            get
            {
                return _NAMESPACE_XMLMIME;
            }
        }
        #endregion

        #region --- Public Methods ----------------------------------------------
        public XmlNamespaceManager GetCaltevexNamespaceManager(XmlDocument document)
        {
            this._namespaceManager = new XmlNamespaceManager(document.NameTable);

            // The prefixes are cleared first so that a namespace declared by an earlier document
            // does not carry over when this document lacks it.
            _NAMESPACE_DEFAULT = "";
            _NAMESPACE_ACTIVITY = "";
            _NAMESPACE_DELIVERY = "";
            _NAMESPACE_XMLMIME = "";

            foreach (XmlAttribute attr in document.SelectSingleNode("/*").Attributes)
            {
                if (attr.Prefix == "xmlns")
                {
                    this._namespaceManager.AddNamespace(attr.LocalName, attr.Value);
                    // The URI is lower-cased before matching, so declarations that differ only in
                    // letter case still match. If two prefixes bind the same URI, the later
                    // attribute's prefix is kept.
                    switch (attr.Value.ToLower())
                    {
                        case "http://www.caltevex.com/schema/v1":
                            _NAMESPACE_DEFAULT = attr.LocalName;
                            break;
                        case "http://www.caltevex.com/schema/delivery/v1":
                            _NAMESPACE_DELIVERY = attr.LocalName;
                            break;
                        case "http://www.caltevex.com/schema/activity/v1":
                            _NAMESPACE_ACTIVITY = attr.LocalName;
                            break;
                        case "http://www.w3.org/2004/11/xmlmime":
                            _NAMESPACE_XMLMIME = attr.LocalName;
                            break;
                    }
                }
            }

            return this._namespaceManager;
        }

        /// <summary>
        /// Adds the n1 and ed1 prefixes to the collection the caller supplies and returns that same
        /// instance, so the call can be chained into an XmlSerializer call for outgoing documents.
        /// </summary>
        public XmlSerializerNamespaces SetCaltevexSerializerNamespaces(System.Xml.Serialization.XmlSerializerNamespaces namespaces)
        {

            namespaces.Add("n1", "http://www.caltevex.com/schema/V1");
            namespaces.Add("ed1", "http://www.caltevex.com/schema/delivery/V1");

            return namespaces;
        }

        /// <summary>
        /// Parses a member name with Enum.Parse, ignoring case. A null value becomes an empty
        /// string, which Enum.Parse rejects with an ArgumentException, and so does an unknown name.
        /// A numeric string such as "5" parses to that underlying value even if no member defines
        /// it.
        /// </summary>
        private T _GetFromEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value ?? "", true);
        }
        /// <summary>
        /// Each FromString method below is a thin typed wrapper over _GetFromEnum. They all share
        /// its rules: case is ignored, and null, empty or unknown input throws.
        /// </summary>
        public artifactType GetArtifactTypeFromString(string value)
        {
            return _GetFromEnum<artifactType>(value);
        }
        public contactType GetContactTypeFromString(string value)
        {
            return _GetFromEnum<contactType>(value);
        }
        public countryCode GetCountryFromString(string value)
        {
            return _GetFromEnum<countryCode>(value);
        }
        public deliveryType GetDeliveryTypeFromString(string value)
        {
            return _GetFromEnum<deliveryType>(value);
        }
        public gpsSystem GetGpsSystemTypeFromString(string value)
        {
            return _GetFromEnum<gpsSystem>(value);
        }
        public languageType GetLanguageTypeFromString(string value)
        {
            return _GetFromEnum<languageType>(value);
        }
        public legType GetLegTypeFromString(string value)
        {
            return _GetFromEnum<legType>(value);
        }
        public messageStatus GetMessageStatusFromString(string value)
        {
            return _GetFromEnum<messageStatus>(value);
        }
        public operationType GetOperationTypeFromString(string value)
        {
            return _GetFromEnum<operationType>(value);
        }
        public packageIdType GetPackageIdTypeFromString(string value)
        {
            return _GetFromEnum<packageIdType>(value);
        }
        public partyIdentifierType GetPartyIdentifierTypeFromString(string value)
        {
            return _GetFromEnum<partyIdentifierType>(value);
        }
        public priorityLevels GetPriorityLevelFromString(string value)
        {
            return _GetFromEnum<priorityLevels>(value);
        }
        public sensitivityLevels GetSensitivityLevelFromString(string value)
        {
            return _GetFromEnum<sensitivityLevels>(value);
        }
        public transportType GetTransportTypeFromString(string value)
        {
            return _GetFromEnum<transportType>(value);
        }
        public unitOfMeasure GetUnitOfMeasureFromString(string value)
        {
            return _GetFromEnum<unitOfMeasure>(value);
        }

        /// <summary>
        /// Converts the value to decimal with the invariant culture, then scales it by a fixed
        /// factor for each weight unit. For example, Kilogram 10 gives 10 × 2.20462262 = 22.0462262
        /// pounds, and Gram 1000 gives 1000 ÷ 453.59237 ≈ 2.2046.
        /// </summary>
        public decimal ConvertMeasurementToPounds(measurementValue measure)
        {
            switch (measure.UOM)
            {
                // AirDryMetricTonne and MetricTon share the same factor, so 1 of either gives
                // 2204.62262.
                case unitOfMeasure.AirDryMetricTonne:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 2204.62262M;
                case unitOfMeasure.Gram:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) / 453.59237M;
                case unitOfMeasure.HundredPound:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 100M;
                case unitOfMeasure.Kilogram:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 2.20462262M;
                case unitOfMeasure.MetricTon:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 2204.62262M;
                case unitOfMeasure.Pound:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture);
                case unitOfMeasure.Ton:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 2000M;
                // Pound and every unit not listed, including non-weight units, fall through with
                // the number unchanged. The result is read as pounds either way.
                default:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Converts the value to decimal with the invariant culture and scales it by a fixed factor
        /// per unit. Foot 3 gives 36 and Centimeter 25.4 gives 10. The hundred and thousand units
        /// use 1200 and 12000, so HundredBoardFeet 2 gives 2400.
        /// </summary>
        public decimal ConvertMeasurementToInches(measurementValue measure)
        {
            switch (measure.UOM)
            {
                case unitOfMeasure.BoardFoot:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 12M;
                case unitOfMeasure.Centimeter:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) / 2.54M;
                case unitOfMeasure.CubicFoot:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 12M;
                case unitOfMeasure.CubicMeter:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 39.3700787M;
                case unitOfMeasure.Decimeter:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 3.93700787M;
                case unitOfMeasure.Foot:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 12M;
                case unitOfMeasure.HundredBoardFeet:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 1200M;
                case unitOfMeasure.HundredLinealFeet:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 1200M;
                case unitOfMeasure.HundredSquareFeet:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 1200M;
                case unitOfMeasure.Inch:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture);
                case unitOfMeasure.LinearFoot:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 12M;
                case unitOfMeasure.Meter:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 39.3700787M;
                case unitOfMeasure.SquareFeet:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 12M;
                case unitOfMeasure.SquareInch:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture);
                case unitOfMeasure.SquareMeter:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 39.3700787M;
                case unitOfMeasure.ThousandBoardFeet:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 12000M;
                case unitOfMeasure.ThousandLinealFeet:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 12000M;
                case unitOfMeasure.ThousandSquareCentimeters:
                    // Divides by 2540 rather than multiplying, so 2540 ThousandSquareCentimeters
                    // gives 1.
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) / 2540M;
                case unitOfMeasure.ThousandSquareFeet:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 12000M;
                case unitOfMeasure.ThousandSquareInch:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture) * 1000M;
                // Inch, SquareInch and any unit not listed return the number unchanged.
                default:
                    return Convert.ToDecimal(measure.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Builds an AddressEntry from a party's NameAddress. A null party throws
        /// ArgumentNullException; note that the text passed to that constructor becomes the
        /// parameter name. NameAddress itself must be non-null, because it is read without a check.
        /// </summary>
        public AddressEntry GetAddressEntryFromCaltevexParty(party caltevexParty)
        {
            AddressEntry entry = new AddressEntry();

            if (caltevexParty != null)
            {
                // Joins the four address lines with single spaces. A null line becomes empty in
                // the concatenation, so a one-line address ends with three trailing spaces.
                entry.Address = caltevexParty.NameAddress.Address + " " + caltevexParty.NameAddress.Address2 + " " + caltevexParty.NameAddress.Address3 + " " + caltevexParty.NameAddress.Address4;
                entry.City = caltevexParty.NameAddress.City;
                // Picks the name in order: the party's Organization, then
                // NameAddress.Organization, then first and last name. For example, an empty party
                // organization with address organization "Depot" gives "Depot".
                entry.Name = !String.IsNullOrEmpty(caltevexParty.Organization) ? caltevexParty.Organization : !String.IsNullOrEmpty(caltevexParty.NameAddress.Organization) ? caltevexParty.NameAddress.Organization : caltevexParty.NameAddress.FirstName + " " + caltevexParty.NameAddress.LastName;
                if (caltevexParty.CommonContact != null && caltevexParty.CommonContact.Length > 0)
                {
                    // Only the first contact's telephone is used. PhoneNumber is left unset when
                    // there are no contacts.
                    entry.PhoneNumber = caltevexParty.CommonContact[0].Telephone ?? "";
                }
                entry.State = caltevexParty.NameAddress.StateOrProvince;
                entry.Zip = caltevexParty.NameAddress.PostalCode;
                if (caltevexParty.NameAddress.GPSCoordinates != null)
                {
                    // Coordinates are copied only when both are nonzero. A point at latitude 0
                    // leaves the entry's default location and validation code.
                    if (caltevexParty.NameAddress.GPSCoordinates.Latitude != 0 && caltevexParty.NameAddress.GPSCoordinates.Longitude != 0)
                    {
                        entry.Latitude = (double)caltevexParty.NameAddress.GPSCoordinates.Latitude;
                        entry.Longitude = (double)caltevexParty.NameAddress.GPSCoordinates.Longitude;
                        // Stamps the entry with the Plus4 validation code whenever coordinates
                        // were supplied.
                        entry.Validated = (int)AddressValidationCode.Plus4;
                    }
                }

            }
            else
            {
                throw new ArgumentNullException("Party not specified");
            }

            return entry;
        }
        public XmlDocument GetXmlDocument(string xml)
        {
            XmlDocument result = null;
            try
            {
                result = new XmlDocument();
                // Malformed XML makes LoadXml throw. The catch rethrows it unchanged, so callers
                // get either a fully loaded document or an exception, never a partial one.
                result.LoadXml(xml);
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }
        /// <summary>
        /// Returns true only for "yes" in any letter case. Null, empty, "no" and any other text
        /// give false.
        /// </summary>
        public bool ParseYesNoAsBool(string input)
        {
            if (string.Compare(input, "yes", true) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a text log of what was processed. A null transaction returns a fixed message
        /// without touching the database. The first exception that reaches this level stops all
        /// remaining transactions; its message and stack trace are appended after whatever earlier
        /// handlers already reported.
        /// </summary>
        public string ProcessCaltevexTransactions(CaltevexTransaction caltevexTransaction)
        {
            if (caltevexTransaction == null)
            {
                return "No Caltevex Transaction to Process";
            }

            string results = "";

            try
            {
                string requestNumber = caltevexTransaction.MessageHeader.RequestNumber;
                DateTime requestDate = caltevexTransaction.MessageHeader.RequestDate;

                // The header's request number and date are passed to every handler so that each
                // reply can be matched to this message.
                foreach (CaltevexTransactionTransaction caltevexTransactionTransaction in caltevexTransaction.Transaction)
                {
                    switch (caltevexTransactionTransaction.Operation)
                    {
                        /////////////////////////////////////////////////////
                        // Process Delivery Operations
                        /////////////////////////////////////////////////////
                        case operationType.CREATE:
                        // CREATE, UPDATE and SHIP share one path. Every item must have the runtime
                        // type name Delivery; the first item of any other type throws and ends
                        // processing of the whole message.
                        case operationType.UPDATE:
                        case operationType.SHIP:
                            foreach (object transactionObject in caltevexTransactionTransaction.EnsObjects.Items)
                            {
                                if (transactionObject.GetType().Name == "Delivery")
                                {
                                    // The header's login name and password are passed through to
                                    // the update and ship paths, which use them to authenticate
                                    // and to place orders.
                                    results += _ProcessCaltevexTransactionDelivery(caltevexTransactionTransaction.Operation, transactionObject as Delivery, caltevexTransaction.MessageHeader.LoginName, caltevexTransaction.MessageHeader.LoginPassword, requestNumber, requestDate);
                                }
                                else
                                {
                                    throw new NotSupportedException("Unsupported transaction type: " + transactionObject.GetType().Name);
                                }
                            }
                            break;

                        /////////////////////////////////////////////////////
                        // Process Activity Operations
                        /////////////////////////////////////////////////////
                        case operationType.TELL:
                            // TELL items must all be Activity objects. Other item types throw just
                            // as in the delivery path.
                            foreach (object transactionObject in caltevexTransactionTransaction.EnsObjects.Items)
                            {
                                if (transactionObject.GetType().Name == "Activity")
                                {
                                    results += _ProcessCaltevexTransactionTell(caltevexTransactionTransaction.Operation, transactionObject as Activity, requestNumber, requestDate);
                                }
                                else
                                {
                                    throw new NotSupportedException("Unsupported transaction type: " + transactionObject.GetType().Name);
                                }
                            }
                            break;
                        /////////////////////////////////////////////////////
                        // Process Operations
                        /////////////////////////////////////////////////////
                        default:
                            // Any other operation throws, which stops processing at this
                            // transaction.
                            throw new NotSupportedException("Operation not implemented: " + caltevexTransactionTransaction.Operation.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                results += ex.Message + Environment.NewLine + ex.StackTrace;
            }

            return results;
        }

        /// <summary>
        /// Scans sender parties in order and takes the first CarrierAccountNumber identifier found.
        /// Convert.ToInt64 throws on non-numeric text. Because 0 is used as the not-found marker,
        /// an identifier of "0" also ends in the SyradexException.
        /// </summary>
        private long GetCaltevexCustID(party[] senderParties)
        {
            //retrieve carrier account number from delivery/sender parties
            long id = 0;

            foreach (party senderParty in senderParties)
            {
                foreach (partyIdentifier partyIdentifier in senderParty.PartyIdentifier)
                {
                    if (partyIdentifier.Type == partyIdentifierType.CarrierAccountNumber)
                    {
                        id = Convert.ToInt64(partyIdentifier.Identifier);
                        // This break only leaves the identifier loop. The check below stops the
                        // party loop once an id is set.
                        break;
                    }
                }

                if (id != 0) break;
            }

            if (id == 0)
            {
                throw new SyradexException("Could not locate CarrierAccountNumber within sender identifiers.");
            }

            return id;
        }
        #endregion

        #region --- Private Methods ---------------------------------------------
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted stored-procedure argument
        /// string; for example, O'Neil becomes O''Neil. Null becomes an empty string.
        /// </summary>
        private static string _EscapeSqlString(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Processes each leg of one delivery. For each leg it claims the tracking number, resolves
        /// the carrier and merchant accounts, then updates a matching order or creates a new one.
        /// Every leg that reaches the end of the loop body sends one reply, ACCEPTED or REJECTED. A
        /// failure outside a leg's own try, such as the order-type lookup or a null leg array,
        /// sends a single REJECTED reply using the delivery's tracking number and order id 0, and
        /// skips any remaining legs.
        /// </summary>
        private string _ProcessCaltevexTransactionDelivery(operationType type, Delivery delivery, string loginName, string loginPassword, string requestNumber, DateTime requestDate)
        {
            StringBuilder results = new StringBuilder();
            DataAccess da = new DataAccess();

            try
            {
                double orderId = 0;
                StringBuilder sendReplyParameters = new StringBuilder();
                // The order type is looked up once per delivery and shared by all legs. A result
                // of 0 makes the ship path fall back to the customer's preferred order type.
                long requestOrderType = da.LookupOrderTypeTranslation(delivery.DeliveryType);

                //Create / Update orders
                foreach (DeliveryLeg deliveryLeg in delivery.DeliveryLeg)
                {
                    bool lockAcquired = false;     //true once this leg holds its tracking number, so only then is it removed
                    try
                    {
                        // Both values are reset for each leg, so a failure reply reports order id
                        // 0 unless this leg's update or ship call has already returned.
                        orderId = 0;
                        sendReplyParameters = new StringBuilder();

                        //Handling Locking

                        for (int i = 0; i < 6; i++)
                        {
                            // Tries to claim the tracking number up to six times, sleeping 20
                            // seconds after each failed try. A number held elsewhere therefore
                            // delays this leg by up to 6 × 20 = 120 seconds before it is rejected.
                            if (!CaltevexOrdersMemory.AddToList(deliveryLeg.CaltevexTrackingNumber))
                            {
                                lockAcquired = false;
                                System.Threading.Thread.Sleep(20000);
                            }
                            else
                            {
                                lockAcquired = true;
                                break;
                            }
                        }

                        if (!lockAcquired)
                        {
                            // Because lockAcquired stays false here, the claim held by the other
                            // processor is not removed when this leg fails.
                            throw new Exception("CaltevexTrackingNumber " + deliveryLeg.CaltevexTrackingNumber + " is already being processed.  Message ignored.");
                        }
                        string ensCarrierAccountNumber = "";
                        string ensMerchantAccountNumber = "";
                        // Takes the first CarrierAccountNumber among the leg carrier's
                        // identifiers. LegCarrier must be non-null.
                        if (deliveryLeg.LegCarrier.PartyIdentifier != null && deliveryLeg.LegCarrier.PartyIdentifier.Length > 0)
                        {
                            foreach (partyIdentifier partyIdentifier in deliveryLeg.LegCarrier.PartyIdentifier)
                            {
                                if (partyIdentifier.Type == partyIdentifierType.CarrierAccountNumber)
                                {
                                    ensCarrierAccountNumber = partyIdentifier.Identifier;
                                    break;
                                }
                            }
                        }

                        // The break only leaves the inner identifier loop, so every sender party
                        // is scanned. The last sender party with a MerchantSiteAccountNumber
                        // decides the value.
                        if (delivery.SenderParty != null && delivery.SenderParty.Length > 0)
                        {
                            foreach (party senderParty in delivery.SenderParty)
                            {
                                if (senderParty.PartyIdentifier != null && senderParty.PartyIdentifier.Length > 0)
                                {
                                    foreach (partyIdentifier partyIdentifier in senderParty.PartyIdentifier)
                                    {
                                        if (partyIdentifier.Type == partyIdentifierType.MerchantSiteAccountNumber)
                                        {
                                            ensMerchantAccountNumber = partyIdentifier.Identifier;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Both accounts are required before the database is queried. A missing one
                        // rejects only this leg.
                        if (ensCarrierAccountNumber == "")
                        {
                            throw new Exception("Unable to find CarrierAccountNumber.");
                        }
                        if (ensMerchantAccountNumber == "")
                        {
                            throw new Exception("Unable to find MerchantSiteAccountNumber.");
                        }
                        
                        // Looks up an existing order by tracking number, carrier account and
                        // merchant account. Each value is quote-escaped before it is embedded in
                        // the parameter string.
                        ADODB.Recordset rsOrder = new DataAccess().DEPRECATED_FetchGenericRecordsetSP
                            ("spGetCaltevexDeliveryLeg", "@caltevexTrackingNumber='" + _EscapeSqlString(deliveryLeg.CaltevexTrackingNumber) + "',@caltevexCourierID='" + _EscapeSqlString(ensCarrierAccountNumber) + "',@caltevexMerchantID='" + _EscapeSqlString(ensMerchantAccountNumber) + "'", 
                            ADODB.LockTypeEnum.adLockReadOnly, Type.Missing);

                        // An existing row means an update for any of the three operations. Without
                        // a row, CREATE and SHIP place a new order, while UPDATE rejects the leg.
                        if ((rsOrder != null) && rsOrder.RecordCount > 0)
                        {
                            //Update Existing Order
                            orderId = _CaltevexUpdateDeliveryLeg(delivery, deliveryLeg, requestOrderType, loginName, loginPassword, rsOrder);   //using caltevex ID's
                        }
                        else if (type == operationType.CREATE || type == operationType.SHIP)
                        {
                            // The empty recordset is closed here because the ship path never
                            // receives it. The update path closes the recordset it is given in its
                            // own finally block.
                            if (rsOrder != null)
                            {
                                rsOrder.Close();
                            }
                            //Create new Order
                            orderId = _CaltevexShipDeliveryLeg(delivery, deliveryLeg, requestOrderType, loginName, loginPassword, ensCarrierAccountNumber, ensMerchantAccountNumber);//For no match of caltevex ID's and Customer Id
                        }
                        else
                        {
                            throw new Exception("CaltevexTrackingNumber " + deliveryLeg.CaltevexTrackingNumber + " does not exist.  Message ignored.");
                        }
                        // The reply is one string of named parameters passed to
                        // SendReplyToCaltevex. The request date is formatted with the current
                        // culture's ToString.
                        sendReplyParameters.Append("@orderId=" + orderId.ToString());
                        sendReplyParameters.Append(", @TrackingNumber='" + _EscapeSqlString(deliveryLeg.CaltevexTrackingNumber) + "'");
                        sendReplyParameters.Append(", @Code='ACCEPTED'");
                        sendReplyParameters.Append(", @RequestNumber='" + _EscapeSqlString(requestNumber) + "'");
                        sendReplyParameters.Append(", @RequestDate='" + requestDate.ToString() + "'");
                        results.Append(Environment.NewLine + "Transaction Successful: CaltevexTrackingNumber=" + deliveryLeg.CaltevexTrackingNumber);
                        results.Append(", SYRADEX OrderID=" + orderId.ToString());
                    }
                    catch (Exception ex)
                    {
                        // Any partly built success parameters are thrown away so that the reply
                        // carries only the REJECTED code.
                        sendReplyParameters = new StringBuilder();
                        sendReplyParameters.Append("@orderId=" + orderId.ToString());
                        sendReplyParameters.Append(", @TrackingNumber='" + _EscapeSqlString(deliveryLeg.CaltevexTrackingNumber) + "'");
                        sendReplyParameters.Append(", @Code='REJECTED'");
                        sendReplyParameters.Append(", @RequestNumber='" + _EscapeSqlString(requestNumber) + "'");
                        sendReplyParameters.Append(", @RequestDate='" + requestDate.ToString() + "'");
                        results.Append(Environment.NewLine + "TransactionDelivery1 - Transaction Failed: CaltevexTrackingNumber=" + deliveryLeg.CaltevexTrackingNumber);
                        results.Append(", SYRADEX OrderID=" + orderId.ToString());
                        results.Append(", Error=" + ex.Message);

                        string generalMessage = "CaltevexTransactionDelivery transaction failed 1.  @orderId=" + orderId.ToString() + ", TrackingNumber=" + deliveryLeg.CaltevexTrackingNumber;
                        _ErrorLog.LogError(generalMessage, ex);
                    }

                    // The claim is released only if this leg took it, after both the success path
                    // and the failure path, so that the next message for the same tracking number
                    // can proceed.
                    if (lockAcquired)
                    {
                        CaltevexOrdersMemory.RemoveFromList(deliveryLeg.CaltevexTrackingNumber);
                    }
                    // An exception from sending the reply escapes to the outer catch, which ends
                    // the remaining legs.
                    da.SendReplyToCaltevex(sendReplyParameters.ToString());
                }
            }
            catch (Exception ex)
            {
                // Reports the delivery-level tracking number, because the failure may have
                // happened before any leg was reached.
                StringBuilder sendReplyParameters = new StringBuilder();
                sendReplyParameters.Append("@orderId=0");
                sendReplyParameters.Append(", @TrackingNumber='" + _EscapeSqlString(delivery.CaltevexTrackingNumber) + "'");
                sendReplyParameters.Append(", @Code='REJECTED'");
                sendReplyParameters.Append(", @RequestNumber='" + _EscapeSqlString(requestNumber) + "'");
                sendReplyParameters.Append(", @RequestDate='" + requestDate.ToString() + "'");
                results.Append(Environment.NewLine + "TransactionDelivery2 -Transaction Failed: CaltevexTrackingNumber=" + delivery.CaltevexTrackingNumber);
                results.Append(", SYRADEX OrderID=" + 0);
                results.Append(", Error=" + ex.Message);

                string generalMessage = "CaltevexTransactionDelivery transaction failed 2.  @orderId=0, TrackingNumber=" + delivery.CaltevexTrackingNumber;
                _ErrorLog.LogError(generalMessage, ex);
                da.SendReplyToCaltevex(sendReplyParameters.ToString());
            }

            return results.ToString();
        }

        /// <summary>
        /// Only a CANCELLED delivery code has any effect. Any other code returns an empty string
        /// and sends no reply.
        /// </summary>
        private string _ProcessCaltevexTransactionTell(operationType operationType, Activity activity, string requestNumber, DateTime requestDate)
        {
            StringBuilder results = new StringBuilder();
            DataAccess da = new DataAccess();

            try
            {

                //Create / Update orders
                if (activity.DeliveryActivity.DeliveryCode == deliveryCode.CANCELLED)
                {
                    // Opened with optimistic locking so the Status field can be changed and saved
                    // through the same recordset.
                    ADODB.Recordset rsOrder = da.DEPRECATED_FetchGenericRecordsetSP
                        ("spGetCaltevexOrderByTrackingNumber", "@CaltevexTrackingNumber='" + _EscapeSqlString(activity.DeliveryActivity.CaltevexTrackingNumber) + "'",
                        ADODB.LockTypeEnum.adLockOptimistic, Type.Missing);

                    if (rsOrder.RecordCount > 0)
                    {
                        // Sets the first matching order's Status to 4 and saves it through
                        // SaveTransaction before the reply is built.
                        rsOrder.Fields["Status"].Value = 4;
                        da.SaveTransaction(rsOrder);
                    }
                    else
                    {
                        // The empty recordset is closed before throwing. The catch then sends a
                        // REJECTED reply with order id 0.
                        rsOrder.Close();
                        throw new Exception("CaltevexTrackingNumber " + activity.DeliveryActivity.CaltevexTrackingNumber + " does not exist.  Message ignored.");
                    }

                    StringBuilder sendReplyParameters = new StringBuilder();
                    // OrderID is read from the saved row. A null value yields an empty id after
                    // the equals sign.
                    sendReplyParameters.Append("@orderId=" + rsOrder.Fields["OrderID"].Value?.ToString());
                    sendReplyParameters.Append(", @TrackingNumber='" + _EscapeSqlString(activity.DeliveryActivity.CaltevexTrackingNumber) + "'");
                    sendReplyParameters.Append(", @Code='ACCEPTED'");
                    sendReplyParameters.Append(", @RequestNumber='" + _EscapeSqlString(requestNumber) + "'");
                    sendReplyParameters.Append(", @RequestDate='" + requestDate.ToString() + "'");
                    da.SendReplyToCaltevex(sendReplyParameters.ToString());
                    results.Append(Environment.NewLine + "Transaction Successful: CaltevexTrackingNumber=" + activity.DeliveryActivity.CaltevexTrackingNumber);
                    results.Append(", SYRADEX OrderID=" + rsOrder.Fields["OrderID"].Value?.ToString());
                    rsOrder.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed lookup or save, produces one REJECTED reply with
                // order id 0.
                StringBuilder sendReplyParameters = new StringBuilder();
                sendReplyParameters.Append("@orderId=0");
                sendReplyParameters.Append(", @TrackingNumber='" + _EscapeSqlString(activity.DeliveryActivity.CaltevexTrackingNumber) + "'");
                sendReplyParameters.Append(", @Code='REJECTED'");
                sendReplyParameters.Append(", @RequestNumber='" + _EscapeSqlString(requestNumber) + "'");
                sendReplyParameters.Append(", @RequestDate='" + requestDate.ToString() + "'");
                results.Append(Environment.NewLine + "Transaction Failed: CaltevexTrackingNumber=" + activity.DeliveryActivity.CaltevexTrackingNumber);
                results.Append(", SYRADEX OrderID=" + 0);
                results.Append(", Error=" + ex.Message);

                string generalMessage = "CaltevexTransactionTell transaction failed.  @orderId=0, TrackingNumber=" + activity.DeliveryActivity.CaltevexTrackingNumber;
                _ErrorLog.LogError(generalMessage, ex);
                da.SendReplyToCaltevex(sendReplyParameters.ToString());
            }

            return results.ToString();
        }

        /// <summary>
        /// Loads the order held in rsOrder, which the caller only supplies when it has rows. It
        /// overwrites fields only where the leg or delivery provides a value, rebuilds the parcels,
        /// and saves the order with UpdateOrder. It first calls RequestServerToken for the login
        /// name and builds a UserProfile from the name and password; an exception from either
        /// propagates. The recordset is closed in finally whatever happens.
        /// </summary>
        private double _CaltevexUpdateDeliveryLeg(Delivery delivery, DeliveryLeg leg, long requestOrderType, string loginName, string loginPassword, ADODB.Recordset rsOrder)
        {
            Order order = null;
            DataAccess da = new DataAccess();

            try
            {
                UserProfile profile = new UserProfile();

                profile.RequestServerToken(loginName);

                UserProfile authenticatedUser = new UserProfile(loginName, loginPassword);

                if (rsOrder != null)
                {
                    if (rsOrder.RecordCount > 0)
                    {
                        order = da.GetOrderByRecordSet(rsOrder);

                        if (leg.LegOrigin != null)
                        {
                            // The whole origin address is replaced by the converted party. A null
                            // Party throws ArgumentNullException from the converter.
                            order.OriginAddress = this.GetAddressEntryFromCaltevexParty(leg.LegOrigin.Party);
                            order.OriginAddress.OriginComments = leg.LegOrigin.Remarks ?? "";
                        }
                        if (leg.LegDestination != null)
                        {
                            order.DestinationAddress = this.GetAddressEntryFromCaltevexParty(leg.LegDestination.Party);
                            order.DestinationAddress.DestinationComments = leg.LegDestination.Remarks ?? "";
                        }
                        if (leg.PickUpTime != null)
                        {
                            order.ReadyTimeFrom = leg.PickUpTime.Window.DateTimeFrom;
                            order.ReadyTimeTo = leg.PickUpTime.Window.DateTimeTo;
                        }
                        if (leg.DeliveryTime != null)
                        {
                            order.DueTimeFrom = leg.DeliveryTime.Window.DateTimeFrom;
                            order.DueTimeTo = leg.DeliveryTime.Window.DateTimeTo;
                        }
                        if (leg.DeliveryInstructions != null)
                        {
                            order.SpecialInstructions = leg.DeliveryInstructions;
                        }
                        // The leg's DeliveryCaltevexIdentifier only gates the copy. The value
                        // stored is the delivery's own CaltevexIdentifier.
                        if (leg.DeliveryCaltevexIdentifier != null)
                        {
                            order.CaltevexDeliveryIdentifier = delivery.CaltevexIdentifier;
                        }
                        if (leg.CaltevexIdentifier != null)
                        {
                            order.CaltevexDeliveryLegIdentifier = leg.CaltevexIdentifier;
                        }
                        if (leg.CaltevexTrackingNumber != null)
                        {
                            order.Reference1 = leg.CaltevexTrackingNumber;
                        }
                        if (delivery.SenderTrackingNumber != null)
                        {
                            order.Reference2 = delivery.SenderTrackingNumber;
                        }
                        if (delivery.PackageCount != null)
                        {
                            order.Pieces = Convert.ToInt64(delivery.PackageCount);
                        }
                        if (delivery.TotalWeight != null && delivery.TotalWeight.Value != null)
                        {
                            // The total weight is stored without unit conversion, unlike package
                            // weights, which go through ConvertMeasurementToPounds.
                            order.Weight = Convert.ToInt64(delivery.TotalWeight.Value.Value);
                        }

                        if (leg.ShipArtifact != null)
                        {
                            foreach (artifactReference artifact in leg.ShipArtifact)
                            {
                                switch (artifact.Type)
                                {
                                    case artifactType.BillOfLading:
                                        order.BillOfLading = artifact.DocumentIdentifier ?? "";
                                        break;
                                    // Each manifest fills the first empty slot of three. A loaded
                                    // order that already has Manifest1 set puts new manifests in
                                    // slots 2 and 3, and any further manifests are dropped.
                                    case artifactType.Manifest:
                                        if (string.IsNullOrEmpty(order.Manifest1))
                                        {
                                            order.Manifest1 = artifact.DocumentIdentifier ?? "";
                                        }
                                        else if (string.IsNullOrEmpty(order.Manifest2))
                                        {
                                            order.Manifest2 = artifact.DocumentIdentifier ?? "";
                                        }
                                        else if (string.IsNullOrEmpty(order.Manifest3))
                                        {
                                            order.Manifest3 = artifact.DocumentIdentifier ?? "";
                                        }
                                        break;
                                    case artifactType.MasterBillOfLading:
                                        order.MasterBillOfLading = artifact.DocumentIdentifier ?? "";
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                        // Parcels are rebuilt from the leg's packages and replace those loaded
                        // with the order. A package whose conversion throws is skipped by the
                        // empty catch, and a leg with no packages leaves the order with an empty
                        // collection.
                        ParcelCollection parcels = new ParcelCollection();
                        if (leg.Package != null && leg.Package.Length > 0)
                        {
                            foreach (Package package in leg.Package)
                            {
                                try
                                {
                                    parcels.Add(this.GetParcelFromCaltevexPackage(package));
                                }
                                catch { }
                            }

                        }
                        order.Parcels = parcels;

                        order.UpdateOrder();

                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The recordset is closed even when the update fails, so the caller must not use
                // it after this call.
                if (rsOrder != null)
                {
                    rsOrder.Close();
                }
                rsOrder = null;
            }
            return order.OrderId;
        }

        /// <summary>
        /// Builds a Parcel from a package. Values are gathered into locals first and copied onto
        /// the parcel at the end. Any exception propagates, and both callers then skip that
        /// package.
        /// </summary>
        private Parcel GetParcelFromCaltevexPackage(Package caltevexPackage)
        {
            Parcel parcel = new Parcel();
            DataAccess da = new DataAccess();
            ADODB.Recordset rs = null;

            string comment = "";
            string customerMasterParcelId = "";
            string customerParcelId = "";
            string customerReference1 = "";
            string customerReference2 = "";
            int height = 0;
            int length = 0;
            string reference = "";
            int weight = 0;
            int width = 0;


            try
            {
                comment = caltevexPackage.ProductName ?? "";

                // The parcel type is set only when the product description matches a stored
                // parcel-type Description after trimming and upper-casing; for example, " box "
                // matches "BOX". With no match, the parcel's default type is kept.
                if (caltevexPackage.ProductDescription != null && caltevexPackage.ProductDescription != "")
                {
                    rs = da.DEPRECATED_FetchGenericRecordsetSP("spListParcelTypes", "", LockTypeEnum.adLockReadOnly, null);
                    if (rs.RecordCount > 0)
                    {
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            //This will then try to get the parcel type from the da lookup and make sure it matches a parcel type in the database
                            if (caltevexPackage.ProductDescription.Trim().ToUpper() == Convert.ToString(rs.Fields["Description"].Value).Trim().ToUpper())
                            {
                                parcel.ParcelType = Convert.ToInt32(rs.Fields["ParcelTypeID"].Value);
                                break;
                            }

                            rs.MoveNext();
                        }
                    }
                }

                if (caltevexPackage.PackageIdentifier != null && caltevexPackage.PackageIdentifier.Length > 0)
                {
                    // Later identifiers of the same type overwrite earlier ones. A Barcode fills
                    // both Reference and CustomerParcelId.
                    foreach (packageIdentifier packageIdentifier in caltevexPackage.PackageIdentifier)
                    {
                        switch (packageIdentifier.Type)
                        {
                            case packageIdType.Barcode:
                                reference = packageIdentifier.Identifier ?? "";
                                customerParcelId = packageIdentifier.Identifier ?? "";
                                break;
                            case packageIdType.MasterBarCode:
                                customerMasterParcelId = packageIdentifier.Identifier ?? "";
                                break;
                            case packageIdType.PartNumber:
                                customerReference1 = packageIdentifier.Identifier ?? "";
                                break;
                            case packageIdType.SKU:
                                customerReference2 = packageIdentifier.Identifier ?? "";
                                break;
                            default:
                                break;
                        }
                    }
                }

                if (caltevexPackage.PackageCharacteristics != null)
                {
                    if (caltevexPackage.PackageCharacteristics.height != null)
                    {
                        // Dimensions are converted to inches and the weight to pounds, then passed
                        // to Convert.ToInt32, which rounds a decimal to the nearest whole number
                        // with ties going to even. For example, 10.5 gives 10 and 11.5 gives 12.
                        height = Convert.ToInt32(this.ConvertMeasurementToInches(caltevexPackage.PackageCharacteristics.height.Value));
                    }
                    if (caltevexPackage.PackageCharacteristics.length != null)
                    {
                        length = Convert.ToInt32(this.ConvertMeasurementToInches(caltevexPackage.PackageCharacteristics.length.Value));
                    }                    
                    if (caltevexPackage.PackageCharacteristics.grossWeight != null)
                    {
                        weight = Convert.ToInt32(this.ConvertMeasurementToPounds(caltevexPackage.PackageCharacteristics.grossWeight.Value));
                    }
                    if (caltevexPackage.PackageCharacteristics.width != null)
                    {
                        width = Convert.ToInt32(this.ConvertMeasurementToInches(caltevexPackage.PackageCharacteristics.width.Value));
                    }
                }

                parcel.Comment = comment;
                parcel.CustomerMasterParcelId = customerMasterParcelId;
                parcel.CustomerParcelId = customerParcelId;
                parcel.CustomerReference1 = customerReference1;
                parcel.CustomerReference2 = customerReference2;
                parcel.Height = height;
                parcel.Length = length;
                parcel.Reference = reference;
                parcel.Weight = weight;
                parcel.Width = width;
            }
            catch
            {
                throw;
            }
            finally
            {
                // The parcel-type recordset is closed whether or not the conversion succeeded.
                if (rs != null)
                {
                    rs.Close();
                }
                rs = null;
                da = null;
            }

            return parcel;
        }

        /// <summary>
        /// Creates and places a new order for a leg that has no existing record. It resolves the
        /// customer id from the carrier and merchant accounts and falls back to the customer's
        /// preferred order type when none was given. Origin and destination are required, and
        /// missing time windows get defaults. A response that carries errors becomes a
        /// SyradexException; otherwise the new order id is returned.
        /// </summary>
        private double _CaltevexShipDeliveryLeg(Delivery delivery, DeliveryLeg deliveryLeg, long requestOrderType, string loginName, string loginPassword, string carrierAccountNumber, string merchantAccountNumber)
        {
            DataAccess da = new DataAccess();
            ADODB.Recordset rs = null;
            try
            {
                Order order = new Order();
                string custid = "";

                // Fixed defaults for every order created here: no billing group or remote target,
                // caller "Caltevex", parcel type 0, and notification on confirmation, pickup and
                // delivery.
                order.BillingGroup = "";
                order.RemoteOrderId = 0;
                order.RemoteWebServiceUri = "";
                order.RemoteEmailAddress = "";
                order.Caller = "Caltevex";
                order.ParcelType = 0;
                order.NotifyOnConfirmation = true;
                order.NotifyOnPickUp = true;
                order.NotifyOnDelivery = true;
                if (deliveryLeg.DeliveryCaltevexIdentifier != null)
                {
                    order.CaltevexDeliveryIdentifier = delivery.CaltevexIdentifier;
                }
                if (deliveryLeg.CaltevexIdentifier != null)
                {
                    order.CaltevexDeliveryLegIdentifier = deliveryLeg.CaltevexIdentifier;
                }

                // The customer must be found by the carrier and merchant pair; when more than one
                // row comes back, only the first row's CustID is used.
                rs = da.DEPRECATED_FetchGenericRecordsetSP("spGetCaltevexCustId", "@CourierId='" + _EscapeSqlString(carrierAccountNumber) + "',@MerchantId='" + _EscapeSqlString(merchantAccountNumber) + "'", LockTypeEnum.adLockReadOnly, null);
                if (rs.RecordCount > 0)
                {
                    custid = rs.Fields["CustID"].Value.ToString();
                }
                else
                {
                    throw new Exception("Unable to find customer with the following Identifiers:" + Environment.NewLine + "CourierID=" + carrierAccountNumber + Environment.NewLine + "MerchantID=" + merchantAccountNumber);
                }

                if (requestOrderType == 0)
                {
                    // The first recordset is closed before rs is reassigned, so the finally block
                    // only has to close the last one opened.
                    rs.Close();
                    rs = null;
                    rs = da.DEPRECATED_FetchGenericRecordsetSP("spGetCustomer", "@CustID=" + custid, LockTypeEnum.adLockReadOnly, null);
                    // The DBNull test comes first, and the checks stop at the first true one, so
                    // conversion never runs on a null field. A null, empty or zero preferred type
                    // throws.
                    if (rs.Fields["PreferredOrderType"].Value == DBNull.Value || rs.Fields["PreferredOrderType"].Value.ToString() == "" || Convert.ToInt64(rs.Fields["PreferredOrderType"].Value) == 0)
                    {
                        throw new Exception("Unable to find default order type for customer " + custid);
                    }

                    requestOrderType = Convert.ToInt64(rs.Fields["PreferredOrderType"].Value);
                }


                if (deliveryLeg.LegOrigin != null)
                {
                    order.OriginAddress = this.GetAddressEntryFromCaltevexParty(deliveryLeg.LegOrigin.Party);
                    order.OriginAddress.OriginComments = deliveryLeg.LegOrigin.Remarks ?? "";
                    // The address type is read through Party.NameAddress after conversion, so a
                    // null Party has already failed inside GetAddressEntryFromCaltevexParty.
                    order.CaltevexOriginAddressType = deliveryLeg.LegOrigin.Party.NameAddress.AddressType ?? "";
                }
                else
                {
                    throw new ArgumentNullException("LegOrigin not specified");
                }
                if (deliveryLeg.LegDestination != null)
                {
                    order.DestinationAddress = this.GetAddressEntryFromCaltevexParty(deliveryLeg.LegDestination.Party);
                    order.DestinationAddress.DestinationComments = deliveryLeg.LegDestination.Remarks ?? "";
                    order.CaltevexDestAddressType = deliveryLeg.LegDestination.Party.NameAddress.AddressType ?? "";
                }
                else
                {
                    throw new ArgumentNullException("LegDestination not specified");
                }
                if (deliveryLeg.PickUpTime != null)
                {
                    order.ReadyTimeFrom = deliveryLeg.PickUpTime.Window.DateTimeFrom;
                    order.ReadyTimeTo = deliveryLeg.PickUpTime.Window.DateTimeTo;
                }
                else
                {
                    // Without a pickup window, the window runs from 60 to 70 minutes after
                    // midnight of the current date, that is, 01:00 to 01:10.
                    order.ReadyTimeFrom = DateTime.Now.Date.AddMinutes(60);
                    order.ReadyTimeTo = DateTime.Now.Date.AddMinutes(70);
                }
                if (deliveryLeg.DeliveryTime != null)
                {
                    order.DueTimeFrom = deliveryLeg.DeliveryTime.Window.DateTimeFrom;
                    order.DueTimeTo = deliveryLeg.DeliveryTime.Window.DateTimeTo;
                }
                else
                {
                    // A missing delivery window gets the same 01:00 to 01:10 default on the
                    // current date.
                    order.DueTimeFrom = DateTime.Now.Date.AddMinutes(60);
                    order.DueTimeTo = DateTime.Now.Date.AddMinutes(70);
                }
                // Unlike the update path, absent text values are stored as empty strings, because
                // the order is new.
                order.SpecialInstructions = deliveryLeg.DeliveryInstructions ?? "";
                order.CaltevexQuotedPrice = delivery.QuotedPrice;
                order.CaltevexSettledPrice = delivery.SettledPrice;

                order.Reference1 = deliveryLeg.CaltevexTrackingNumber ?? "";
                order.Reference2 = delivery.SenderTrackingNumber ?? "";
                if (delivery.PackageCount != null)
                {
                    order.Pieces = Convert.ToInt64(delivery.PackageCount);
                }

                if (delivery.TotalWeight != null && delivery.TotalWeight.Value != null)
                {
                    order.Weight = Convert.ToInt64(delivery.TotalWeight.Value.Value);
                }

                if (deliveryLeg.ShipArtifact != null)
                {
                    foreach (artifactReference artifact in deliveryLeg.ShipArtifact)
                    {
                        switch (artifact.Type)
                        {
                            case artifactType.BillOfLading:
                                order.BillOfLading = artifact.DocumentIdentifier ?? "";
                                break;
                            case artifactType.Manifest:
                                if (string.IsNullOrEmpty(order.Manifest1))
                                {
                                    order.Manifest1 = artifact.DocumentIdentifier ?? "";
                                }
                                else if (string.IsNullOrEmpty(order.Manifest2))
                                {
                                    order.Manifest2 = artifact.DocumentIdentifier ?? "";
                                }
                                else if (string.IsNullOrEmpty(order.Manifest3))
                                {
                                    order.Manifest3 = artifact.DocumentIdentifier ?? "";
                                }
                                break;
                            case artifactType.MasterBillOfLading:
                                order.MasterBillOfLading = artifact.DocumentIdentifier ?? "";
                                break;
                            default:
                                break;
                        }
                    }
                }


                // Parcels are assigned only when the leg has packages. Otherwise the order keeps
                // whatever collection a new Order starts with. Packages that fail conversion are
                // skipped.
                if (deliveryLeg.Package != null && deliveryLeg.Package.Length > 0)
                {
                    order.Parcels = new ParcelCollection();
                    foreach (Package package in deliveryLeg.Package)
                    {
                        try
                        {
                            order.Parcels.Add(this.GetParcelFromCaltevexPackage(package));
                        }
                        catch { }
                    }
                }

                // Places the order under the supplied login with the resolved customer id and
                // order type.
                OrderResponseRows orr = order.PlaceOrderBase(loginName, loginPassword, false, custid, requestOrderType, false);

                //check for error status first
                if (orr.Errors != null)
                {
                    // Errors are checked before OrderResponse is read, so a failed placement
                    // throws instead of returning an id.
                    throw new SyradexException(orr.Errors.ToString());
                }

                return orr.OrderResponse.OrderId;
            }
            catch
            {
                throw;
            }
            finally
            {

                // The last recordset opened is closed on success and on failure alike.
                if (rs != null)
                {
                    rs.Close();
                }
                rs = null;
            }
        }
        /// <summary>
        /// Returns false for every package without reading it.
        /// </summary>
        private bool _ProcessCaltevexTransactionShipPackage(Package package)
        {
            return false;
        }

        #endregion

    }
}
