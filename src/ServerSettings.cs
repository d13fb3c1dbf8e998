/*
 * Reads the server's GMT offset once, at construction. The stored procedure is called with a null
 * postal code and the current local time, formatted invariantly as MM/dd/yyyy HH:mm:ss, and the
 * ServerGMTOffset of the first returned row becomes serverOffset.
 */
using System;
using ADODB;

namespace com.lordevan.Rows
{
    public class ServerSettings
    {
        #region Fields (1) 

        private int _ServerOffset;

        #endregion Fields 

        #region Properties (1) 

        public int serverOffset 
        {
            get
            {
                return _ServerOffset;
            }
            set
            {
                _ServerOffset = value;
            }
          }

        #endregion Properties 

        #region Constructors (1) 

        public ServerSettings()
        {
            DataAccess ds = new DataAccess();
            System.Data.DataTable timezoneOffset = ds.FetchGenericDataTableSP("spGetTimezoneOffsetByPostalCode", "@PostalCode=NULL, @PostDate='" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'");

            // Rows[0] requires at least one returned row.
            serverOffset = Convert.ToInt16(timezoneOffset.Rows[0]["ServerGMTOffset"]); 
        }


        #endregion Constructors 
    }
}
