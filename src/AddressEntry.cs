/*
 * Holds one postal address, serialized as XML elements in a fixed order, and checks it against an
 * address resolver before saving it to a user's internet address book through stored procedures.
 * Most string setters pass their value through util.Truncate with a fixed limit. An AddressId with
 * a leading "U" marks a stored address point and sets Changeable. Validate may rewrite the fields,
 * the validation code and the coordinates from the resolver's answer. SaveAddress can run Validate
 * first, then reuses a matching stored entry, updates the existing point or inserts a new one, and
 * reports the outcome through the returned entry's AddressId.
 */
using System;
using System.Data;
using System.Globalization;
using System.Xml.Serialization;
using ADODB;

namespace com.lordevan.Rows
{
	public class AddressEntry
	{
		#region [ vars ]

		/// <summary>
		/// Each instance builds its own logger, utilities, data access and dispatch configuration
		/// objects; dispConfig.ValidateInternetAddresses decides whether resolver failures in
		/// Validate throw or are only logged.
		/// </summary>
		private ErrorLog<AddressEntry> _ErrorLog = new ErrorLog<AddressEntry>();
		private Utilities util = new Utilities();
		private DataAccess ds = new DataAccess();
		private DispatchConfiguration dispConfig = new DispatchConfiguration();

		private string _Address = "";
		private string _AddressId = "";
		private string _Barcode = "";
		private string _City = "";
		private string _DestinationComments = "";
		/// <summary>
		/// Never assigned directly; only the AddressId setter sets it.
		/// </summary>
		private bool _Changeable;
		private string _Name = "";
		private string _OriginComments = "";
		private double _Latitude;
		private double _Longitude;
		private string _PhoneNumber = "";
		private string _Plus4 = "";

		/// <summary>
		/// Kept as the enum but exposed as an int through Validated; Validate resets it to None
		/// before each lookup unless it is already Plus4.
		/// </summary>
		private AddressValidationCode _Validated;
		private string _State = "";
		private string _Suite = "";
		private string _Zip = "";

		#endregion

		#region [ accessors ]

        /// <summary>
        /// Order values 1 through 16 fix the sequence of the XML elements, and a first argument
        /// such as StreetAddr replaces the property name in the XML.
        /// </summary>
        [XmlElement("StreetAddr", Order = 2)]
        public string Address
		{
			get { return _Address; }
            set { _Address = value; }
		}

        [XmlElement(Order = 14)]
        public string AddressId
		{
            get { return _AddressId; }
            set
            {
                // Changeable is tested on the value as given, before Truncate: "U12345" sets it
                // true, "0" or null sets it false.
                _AddressId = util.Truncate( value, 11 );
                _Changeable = ( value != null && value.StartsWith( "U" ) );
            }
        }

        [XmlElement(Order = 13)]
        public string Barcode
		{
			get { return _Barcode; }
            set { _Barcode = util.Truncate(value, 50); }
		}

        [XmlIgnore]
        public bool Changeable
        {
			get { return _Changeable; }
		}

        [XmlElement(Order = 4)]
        public string City
		{
			get { return _City; }
            set { _City = util.Truncate(value, 50); }
		}

        [XmlElement(Order = 6)]
        public string Country
        {
			get { return "USA"; }
			// The setter discards its value; XmlSerializer writes only properties that have both
			// accessors, so this keeps Country in the output while reading always yields "USA".
			set { ; }
		}

        [XmlElement(Order = 12)]
        public string DestinationComments
		{
			get { return _DestinationComments; }
            set { _DestinationComments = util.Truncate(value, 200); }
		}

        [XmlElement(Order = 15)]
        public double Latitude
		{
			get { return _Latitude; }
			set { _Latitude = value; }
		}

        [XmlElement(Order = 16)]
        public double Longitude
		{
			get { return _Longitude; }
			set { _Longitude = value; }
		}

        [XmlElement("AddressTitle", Order = 1)]
        public string Name
		{
			get { return _Name; }
            set { _Name = util.Truncate(value, 50); }
		}

        [XmlElement(Order = 11)]
        public string OriginComments
		{
			get { return _OriginComments; }
            set { _OriginComments = util.Truncate(value, 200); }
		}

		[XmlElement("PhoneNumber", Order = 10)]
        public string PhoneNumber
		{
			get { return _PhoneNumber; }
            set { _PhoneNumber = util.Truncate(value, 50); }
		}

		[XmlElement("ZipCodeExt", Order = 8)]
		public string Plus4
		{
			get { return _Plus4; }
			set { _Plus4 = util.Truncate(value, 4); }
		}

		[XmlElement("StateProvince", Order = 5)]
		public string State
		{
			get { return _State; }
            set { _State = util.Truncate(value, 2); }
		}

        [XmlElement("SuiteNumber", Order = 3)]
        public string Suite
		{
			get { return _Suite; }
            set { _Suite = value; }
		}

        [XmlElement("ValidationCode", Order = 9)]
        public int Validated
        {
			get { return (int)_Validated; }
			// Any int is cast to the enum without a range check, so a code from the resolver
			// passes through unchanged.
			set { _Validated = (AddressValidationCode)value; }
		}

		[XmlElement("ZipCode", Order = 7)]
		public string Zip
		{
			get { return _Zip; }
			set { _Zip = util.Truncate( value, 5 ); }
		}

		#endregion

		#region [ methods ]

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal: O'Hare
		/// becomes O''Hare; null is returned as null.
		/// </summary>
		private static string EscapeSql( string value )
		{
			return value == null ? null : value.Replace( "'", "''" );
		}

		/// <summary>
		/// Splits a street line at a suite marker, trying the markers in list order rather than by
		/// position in the line; an empty line clears both the address and the suite.
		/// </summary>
		private void _SetAddressData( string addressLine )
		{
            // If we've been passed a null, then just delete everything...
            if( util.IsStringEmpty( addressLine ) )
            {
                _Address = "";
                _Suite = "";
                return;
            }

			// We are going to look to see if they have included a suite in the address
			string address = addressLine;
			string suite = "";

			int idx = -1;
			foreach( string s in new string[] { " STE ", " SUITE ", " APT ", " APARTMENT ", " #" } )
			{
				idx = address.IndexOf( s, StringComparison.InvariantCultureIgnoreCase );
				if( idx > -1 )
				{
					break;
				}
			}

			// Example "123 Main St Ste 4": " STE " matches at index 11, so the address becomes
			// "123 Main St" and the suite " Ste 4", keeping its leading space.
			if( idx != -1 )
			{
				// We need to move everything to the left
				suite = address.Substring( idx );
				address = address.Substring( 0, idx );
			}

			_Address = util.Truncate( address, 50 );
            // With no marker, or with a street part of 50 or more characters, _Suite keeps its
            // earlier value.
            if( !util.IsStringEmpty( suite ) && address.Length < 50 )
            {
                // The suite gets only the room the street part leaves out of 50; in the example
                // above that is 50 - 11 = 39 characters.
                _Suite = util.Truncate( suite, 50 - address.Length );
            }
		}

		/// <summary>
        /// Validates this address. Note that this method is also
        /// used to update the other data values in the object.
        /// </summary>
		public AddressValidationCode Validate()
		{
			// Already validated down to the Plus4 level
			if( _Validated == AddressValidationCode.Plus4 )
			{
				// Returning early skips the resolver, so a Plus4 result keeps its fields and
				// coordinates on every later call.
				return AddressValidationCode.Plus4;
			}

			// Value will be null if unable to verify
			object validatedAddress = null;
			// Reset so that any path not reaching an array result reports None.
			_Validated = AddressValidationCode.None;

			if( util.IsNumeric( _Suite ) )
			{
				// A bare number such as "12" becomes "Ste 12" before the resolver sees it.
				_Suite = "Ste " + _Suite;
			}

            Recordset zipInfo = null;
            try
            {
                // Look up the state from the postal code if it isn't a two-letter code
                if( State != null && State.Length != 2 )
                {
                    // Runs only when State is not two characters long, including when it is empty;
                    // the state comes from the single row returned for Zip, and a failure is only
                    // logged, leaving State as it was.
                    zipInfo = ds.DEPRECATED_FetchGenericRecordsetSP( "spGetTimeZoneOffset",
                        "@PostalCode='" + EscapeSql( Zip ) + "'" );
                    ds.VerifySingleResult( zipInfo );
                    _State = zipInfo.Fields[ "StateProvince" ].Value.ToString() ?? string.Empty;
                }
            }
            catch( Exception ex )
            {
                _ErrorLog.LogError( "Unable to retrieve postal code information.", ex );
            }
            finally
            {
                if( zipInfo != null )
                {
                    // Closed whether or not the lookup failed.
                    zipInfo.Close();
                }
            }

			try
			{
                validatedAddress = ds.ResolveAddressWithObject( Name, Address, Suite, City, State, Zip, Plus4 );
			}
			catch( Exception ex ) // Fail gracefully...
			{
                _ErrorLog.LogError( "Unable to validate address.", ex );
                // When this setting is off, the error is swallowed, validatedAddress stays null,
                // neither branch below runs, and None is returned.
                if( dispConfig.ValidateInternetAddresses )
                {
                    throw;
                }
            }

			if( validatedAddress is Array )
			{
				object[] valAddress = (object[])validatedAddress;

				// The array must hold at least 12 elements: indices 0 to 6 are the address fields,
				// 9 is the validation code, and 10 and 11 are the latitude and longitude.
				if( valAddress.Length < 12 )
				{
					throw new CxtException( "Address Validation did not return the expected results" );
				}

				// Populate the Address
				Name = valAddress[ 0 ].ToString();
				Address = valAddress[ 1 ].ToString();
				Suite = valAddress[ 2 ].ToString();
				City = valAddress[ 3 ].ToString();
				State = valAddress[ 4 ].ToString();
				Zip = valAddress[ 5 ].ToString();
				Plus4 = valAddress[ 6 ].ToString();

				// Figure out what's happened with the verification process
				if( valAddress[ 9 ].ToString() == "" )
				{
					if( valAddress[ 6 ].ToString() == "" )
					{
						Validated = (int)AddressValidationCode.Zip5;
					}
					else
					{
						Validated = (int)AddressValidationCode.Zip5Verified;
					}
				}
				else
				{
					Validated = Convert.ToInt32( valAddress[ 9 ].ToString() );
				}

				// Set the lat and long
				_Latitude = Convert.ToDouble( valAddress[ 10 ] );
				_Longitude = Convert.ToDouble( valAddress[ 11 ] );
			}
			else if( validatedAddress is string )
			{
				// A string result means the resolver could not verify the address; it throws only
				// when validation is required.
				_Validated = AddressValidationCode.None;

                if( dispConfig.ValidateInternetAddresses )
                {
                    throw new CxtException( "Unable to validate address." );
                }
			}

			return _Validated;
		}

		/// <summary>
        /// This is returns the internet address value if the address is from an
        /// internet destination, otherwise it returns "NULL".  It should never
        /// return NULL or Nothing
        /// </summary>
		public string GetInternetAddressPoint()
		{
			// A leading U means that it's an internet address
			if( !util.IsStringEmpty( AddressId ) && AddressId.StartsWith( "U" ) )
			{
				// "U123" gives "123"; any other id, including an empty one, gives the literal text
				// "NULL" rather than a null reference.
				return AddressId.Substring( 1 );
			}

			// Otherwise return NULL
			return "NULL";
		}

		public AddressEntry SaveAddress( UserProfile user, bool validate )
		{
			AddressEntry returnAddress = new AddressEntry();
			// This entry, with id "0", is the failure result, returned when required fields are
			// missing or the save does not yield a PointID; "0" has no leading U, so its
			// Changeable is false.
			returnAddress.AddressId = "0";

            if( validate )
            {
                // Validate may rewrite the fields before the required-field check, and it can
                // throw when address validation is required.
                Validate();
            }

            // If any of the required fields are not filled then we will not save
			if( util.IsStringEmpty( Address ) || util.IsStringEmpty( City )
				|| util.IsStringEmpty( Name ) || util.IsStringEmpty( State ) || util.IsStringEmpty( Zip ) )
			{
				return returnAddress;
			}

			string args = "";
			SafeString name = new SafeString();
			SafeString address = new SafeString();
			SafeString city = new SafeString();
			SafeString state = new SafeString();
			SafeString zip = new SafeString();
			SafeString plus4 = new SafeString();
			SafeString phoneNumber = new SafeString();
			SafeString originComments = new SafeString();
			SafeString destComments = new SafeString();
			SafeString barcode = new SafeString();

			name.EncodePrintableString( Name );
			// The suite is stored joined to the street line by a space, and the duplicate check
			// below depends on that.
			address.EncodePrintableString( Address + " " + Suite );
			city.EncodePrintableString( City );
			state.EncodePrintableString( State );
			// Zip and Plus4 go through the numeric encoder, the other fields through the
			// printable-string encoder.
			zip.EncodeNumeric( Zip );
			plus4.EncodeNumeric( Plus4 );
			phoneNumber.EncodePrintableString( PhoneNumber );
			originComments.EncodePrintableString( OriginComments );
			destComments.EncodePrintableString( DestinationComments );
			barcode.EncodePrintableString( Barcode );

			args = ds.AppendArguments( args, "@Name='" + name.ToString() + "'" );
			args = ds.AppendArguments( args, "@Address='" + address.ToString() + "'" );
			args = ds.AppendArguments( args, "@City='" + city.ToString() + "'" );
			args = ds.AppendArguments( args, "@State='" + state.ToString() + "'" );
			args = ds.AppendArguments( args, "@Zip='" + zip.ToString() + "'" );
			args = ds.AppendArguments( args, "@Plus4='" + plus4.ToString() + "'" );
			args = ds.AppendArguments( args, "@Phone='" + phoneNumber.ToString() + "'" );
			args = ds.AppendArguments( args, "@OriginComments='" + originComments.ToString() + "'" );
			args = ds.AppendArguments( args, "@DestComments='" + destComments.ToString() + "'" );
			args = ds.AppendArguments( args, "@Barcode='" + barcode.ToString() + "'" );

            string sp = "spInsertInetAddressPoint";
            string pointId = "0";
            ADODB.Recordset result = null;

			// Determine if this is an update to an existing or a new ID
			if( AddressId.StartsWith( "U" ) )
			{
                sp = "spUpdateInetAddressPoint";
                pointId = AddressId.Substring( 1 );
			}
			// Check this address against what they have stored already
			else
			{
                DataTable addressDT = new DataTable();

                try
                {
                    // Fetches this user's stored points for the same name; a failure is logged and
                    // rethrown.
                    result = ds.DEPRECATED_FetchGenericRecordsetSP( "spRowsGetInetAddressPoints",
                        "@UserID='" + EscapeSql( user.UserName ) + "',@Name='" + name + "'" );
                }
                catch( Exception ex )
                {
                    _ErrorLog.LogError( "Unable to retrieve address points for Internet user: " + user.UserName + ".", ex );
                    throw ex;
                }

                addressDT = ds.RecordSetToDataTable( result );
                // Closed here because result is reused for the save call.
                result.Close();

                foreach( DataRow dr in addressDT.Rows )
                {
                    string aBookName = dr[ "Name" ].ToString().Replace( " ", "" );
                    string aBookAddress = dr[ "Address" ].ToString().Replace( " ", "" );
                    string aBookCity = dr[ "City" ].ToString().Replace( " ", "" );
                    string aBookState = dr[ "State" ].ToString().Replace( " ", "" );
                    string aBookZip = dr[ "Zip" ].ToString().Replace( " ", "" );

                    // Spaces are removed and case is ignored: Address "12 Main St" with Suite "Ste
                    // 4" gives "12MainStSte4", matching a stored Address "12 Main St Ste 4".
                    string newAddr = Address.Replace( " ", "" ) + Suite.Replace( " ", "" );
                    string newName = Name.Replace( " ", "" );
                    string newCity = City.Replace( " ", "" );
                    string newState = State.Replace( " ", "" );
                    string newZip = Zip.Replace( " ", "" );

                    if( newName.Equals( aBookName, StringComparison.InvariantCultureIgnoreCase )
                        && newAddr.Equals( aBookAddress, StringComparison.InvariantCultureIgnoreCase )
                        && newCity.Equals( aBookCity, StringComparison.InvariantCultureIgnoreCase )
                        && newState.Equals( aBookState, StringComparison.InvariantCultureIgnoreCase )
                        && newZip.Equals( aBookZip, StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        // A match adopts the stored PointID and returns this entry without
                        // inserting a duplicate.
                        AddressId = $"U{dr[ "PointID" ]}";
                        return this;
                    }
                }
			}

            try
			{
                // UserID is sent only for an insert, and Lat and Lon use the invariant culture, so
                // 41.5 is written with a dot whatever the server locale.
                result = ds.DEPRECATED_FetchGenericRecordsetSP( sp, "@PointID='" + EscapeSql( pointId ) + "'"
                    + ",@Validated=" + Validated.ToString()
					+ ","
                    + ( (sp != "spUpdateInetAddressPoint") ? "@UserID='" + EscapeSql( user.UserName ) + "'," : "" )
                    + "@Lat='" + Latitude.ToString( CultureInfo.InvariantCulture ) + "',@Lon='" + Longitude.ToString( CultureInfo.InvariantCulture ) + "',"
                    + args );

				// Success needs a row and a PointID column; the new "U" id also makes Changeable
				// true, and any other outcome falls through to the failure result.
				if( result.EOF == false && result.BOF == false && ds.FieldExists( result, "PointID" ) == true )
				{
                    AddressId = "U" + result.Fields[ "PointID" ].Value.ToString();
                    return this;
				}
			}
			catch( Exception e ) // Fail gracefully?
			{
				// The argument text is logged with the error, the failure result is returned, and
				// the finally block still closes the recordset.
				_ErrorLog.LogError( "Unable to save address:" + Environment.NewLine +
                    "@PointID=" + pointId + ",@Validated=" + Validated.ToString() + ","
                    + ( ( sp != "spUpdateInetAddressPoint" ) ? "@UserID='" + user.UserName + "'," : "" )
					+ "@Lat='" + Latitude.ToString() + "',@Lon='" + Longitude.ToString() + "'," + args, e );
				return returnAddress;
			}
			finally
			{
				if( result != null )
				{
					result.Close();
				}
			}

			return returnAddress;
		}

		#endregion
	}
}
