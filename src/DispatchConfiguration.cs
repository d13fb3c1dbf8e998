/*
 * Loads dispatch settings from a single profile record: the distance method, three
 * distance-rounding methods, an id and an address-validation flag. The constructor sets defaults
 * and then reads the profile. A private flag limits the load to once per instance. It is cleared
 * only after a record with all expected fields is read, so a record missing a field leaves the
 * defaults in place and lets a later GetProfile call try again.
 */
using System;
using ADODB;
using cxtbll;

namespace com.lordevan.Rows
{
    /// <summary>
    /// Dispatch configuration read from the profile
    /// </summary>
    [CLSCompliant(false)]
    public sealed class DispatchConfiguration
    {
        /// <summary>
        /// Distance calculation method
        /// </summary>
        public cxtDistMethod DistanceMethod;

        /// <summary>
        /// How will distance above breaka be rounded
        /// </summary>
        public cxtRoundingMethod DistanceRoundingAbove;

        /// <summary>
        /// How will distance below break be rounded
        /// </summary>
        public cxtRoundingMethod DistanceRoundingBelow;

        /// <summary>
        /// How will distances at the break be rounded
        /// </summary>
        public cxtRoundingMethod DistanceRoundingBreak;

        /// <summary>
        /// Should Rows attempt to validate web and email addresses.
        /// </summary>
        public bool ValidateInternetAddresses;

        public long CxtId;

        #region _fields

        private HolidayCollection _Holidays;

        /// <summary>
        /// True until a complete profile has been read; GetProfile returns at once when it is
        /// false.
        /// </summary>
        private bool _run;

        #endregion

        #region _constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public DispatchConfiguration()
        {
            // Initialize must run first because it sets the flag that GetProfile checks; without
            // it GetProfile would return immediately and load nothing.
            Initialize();
            GetProfile();
        }

        #endregion

        #region _properties

        /// <summary>
        /// Dispatch configuration holiday collection
        /// </summary>
        public HolidayCollection Holidays
        {
            get
            {
                // Created on first access; it is never filled from the profile.
                if (_Holidays == null)
                {
                    _Holidays = new HolidayCollection();
                }
                return _Holidays;
            }
        }

        #endregion

        #region _methods

        public void GetProfile()
        {
            if (!_run)
            {
                return;
            }

            Recordset myRecords;
            DataAccess da = new DataAccess();
            Utilities util = new Utilities();

            String[] listFields =
           {
				"CXTID",
				"DistMethod",
				"DistanceRoundingAbove",
				"DistanceRoundingBelow",
				"DistanceRoundingBreak",
			    "ValidateInetAddresses"
            };

            myRecords = da.GetProfile();
            da.VerifySingleResult(myRecords);

            // All six field names must be present; otherwise no field is read and the load stays
            // pending.
            if (da.FieldExists(myRecords, listFields))
            {
                string distMethod = myRecords.Fields["DistMethod"].Value.ToString();
                string roundingAbove = myRecords.Fields["DistanceRoundingAbove"].Value.ToString();
                string roundingBelow = myRecords.Fields["DistanceRoundingBelow"].Value.ToString();
                string roundingBreak = myRecords.Fields["DistanceRoundingBreak"].Value.ToString();
                // Unlike the enum fields, the id has no empty-value branch, so a missing or
                // non-numeric value makes the conversion throw.
                CxtId = Convert.ToInt64(myRecords.Fields["CXTID"].Value);

                if (!util.IsStringEmpty(distMethod))
                {
                    // The stored text is parsed as an integer and cast to the enum, e.g. "2"
                    // becomes the member with value 2; any integer is accepted even if the enum
                    // names no such member, and non-numeric text throws.
                    DistanceMethod = (cxtDistMethod)Convert.ToInt32(distMethod);
                }
                else
                {
                    DistanceMethod = 0;
                }

                if (!util.IsStringEmpty(roundingAbove))
                {
                    DistanceRoundingAbove = (cxtRoundingMethod)Convert.ToInt32(roundingAbove);
                }
                else
                {
                    DistanceRoundingAbove = 0;
                }

                if (!util.IsStringEmpty(roundingBelow))
                {
                    DistanceRoundingBelow = (cxtRoundingMethod)Convert.ToInt32(roundingBelow);
                }
                else
                {
                    DistanceRoundingBelow = 0;
                }

                if (!util.IsStringEmpty(roundingBreak))
                {
                    DistanceRoundingBreak = (cxtRoundingMethod)Convert.ToInt32(roundingBreak);
                }
                else
                {
                    DistanceRoundingBreak = 0;
                }

                // The text must read True or False in any letter case, otherwise the conversion
                // throws; there is no empty-value fallback to the default of true.
                ValidateInternetAddresses = Convert.ToBoolean(myRecords.Fields["ValidateInetAddresses"].Value.ToString());

                _run = false;
            }

            return;
        }

        private void Initialize()
        {
            DistanceMethod = 0;
            // Address validation defaults to on and keeps this value only if the profile read does
            // not complete.
            ValidateInternetAddresses = true;
            _run = true;
        }

        #endregion
    }
}
