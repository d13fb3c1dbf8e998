using System;
using System.Collections.Generic;
using ADODB;

namespace com.lordevan.Rows {
	/// <summary>
	/// Collection object for holidays
	/// </summary>
	public class HolidayCollection : GenericCollection<Holiday> {
		/// <summary>
		/// Deafult constructor. Populates holidays from database.
		/// </summary>
		public HolidayCollection() {
			// A missing column leaves the collection empty. A database failure or a bad row reaches
			// the caller, so that no holiday is taken for a business day.
			Recordset rs = null;
			DataAccess dal = new DataAccess();

			try {
				rs = dal.GetHolidays();
				string[] fieldNames = new string[] { "HolidayDate", "OpenForBusiness" };
				if( dal.FieldExists(rs, fieldNames) ) {
					// An empty recordset has both BOF and EOF set, so the loop never runs.
					while( !rs.BOF && !rs.EOF ) {
						Holiday h = new Holiday();
						h.Date = DateTime.Parse(rs.Fields["HolidayDate"].Value.ToString());
						// Any integer is cast into OpenForBusiness, including values it has no
						// member for.
						h.Open = (OpenForBusiness)Convert.ToInt32(rs.Fields["OpenForBusiness"].Value.ToString());
						List.Add(h);
						rs.MoveNext();
					}

				}
			} finally {
				if( rs != null ) {
					rs.Close();
					rs = null;
				}
			}
		}

		/// <summary>
		/// Return true if a date exists in the collection.
		/// </summary>
		/// <param name="searchItem"></param>
		/// <returns></returns>
		public bool Contains(DateTime searchItem) {
			foreach( Holiday item in List ) {
				// Only the date part is compared, so the time of day in either value is ignored.
				if( item.Date == searchItem.Date ) return true;
			}

			return false;
		}

		/// <summary>
		/// Return the Holiday structure for the given date.
		/// </summary>
		public Holiday this[DateTime searchItem] {
			get {
				foreach( Holiday item in List ) {
					if( item.Date == searchItem.Date ) return item;
				}

				throw new InvalidPermissionException("Selected holiday does not exist");
			}
		}
	}
}
