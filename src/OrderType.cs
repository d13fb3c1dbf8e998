/*
 * Models an order type loaded from tblOrderTypes and computes when an order of that type is due.
 * The id constructors set defaults first. _FillOrderTypeInformation then reads the row, and
 * _GetServiceDays builds one ServiceDay for each enabled weekday with its opening and closing
 * times. GetDueTimeTo dispatches on Method: Distribution and Scheduled types search forward day by
 * day for a serviceable window, while OnDemand types pick a single-day or rollover strategy by
 * DeliverDay. Distance lengthens the delivery window through GetTimeWindowExtension, and
 * IsServiceableDay combines the holiday list with the service days.
 */
using System;
using System.Xml.Serialization;
using ADODB;

namespace com.lordevan.Rows
{
	/// <summary>
	/// Collection of order types
	/// </summary>
	public class OrderTypeCollection : GenericCollection<OrderType>
	{
		/// <summary>
		/// Matches on the decimal string form of Id, so "7" finds type 7 but "07" does not.
		/// </summary>
		public bool Contains(string searchItem) {
			foreach (OrderType item in this.List) {
				if (item.Id.ToString() == searchItem) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same string match as Contains, but a miss throws InvalidPermissionException
		/// instead of returning a value.
		/// </summary>
		public OrderType this[string searchItem] {
			get {
				foreach (OrderType item in this.List) {
					if (item.Id.ToString() == searchItem) {
						return item;
					}
				}
				throw new InvalidPermissionException("Selected order type is unavailable");
			}
		}
	}

	/// <summary>
	/// Collection of service days
	/// </summary>
	public class ServiceDaysCollection : GenericCollection<ServiceDay>
	{
		/// <summary>
		/// Matches only on the weekday of the given date, ignoring its time, and returns the first
		/// entry for that weekday. A weekday with no entry throws OrderTypeException, which the
		/// due-time loops catch in order to try the next day.
		/// </summary>
		public ServiceDay this[DateTime searchItem] {
			get {
				foreach (ServiceDay item in List) {
					if (item.Day == searchItem.Date.DayOfWeek) {
						return item;
					}
				}
				throw new OrderTypeException("Selected service day is unavailable");
			}
		}
	}

	/// <summary>
	/// This class encapsulates the information available in the OrdersTypes table in the
	/// db pertaining to a specific order type.
	/// </summary>
	[Serializable()]
	public class OrderType
	{
		private ErrorLog<OrderType> _ErrorLog = new ErrorLog<OrderType>();
		private DataAccess ds = new DataAccess();

		// private member data
		private readonly bool COMPATIBLEBUGS;
		/// <summary>
		/// Only the time-of-day part of the DeliverWithin column is kept. Distribution uses it as
		/// the due time of day, while OnDemand adds it to the start as a duration.
		/// </summary>
		private TimeSpan _DeliverWithin;
		private Methods _Method;
		/// <summary>
		/// Cut-off time of day for distribution: a dueTimeFrom later than this starts the search on
		/// the following day.
		/// </summary>
		private TimeSpan _PickUpWithin;
		private int _MaxWeight;
		private int _MaxPieces;
		/// <summary>
		/// Selects the scheduling rule. For OnDemand: 0 same day, 1 same day with rollover, 2 next
		/// day, 3 weekdays, 4 and 5 rollover over two or three weekday-only days. For Distribution,
		/// 2 or more pushes the start day forward and 3 or more skips weekends.
		/// </summary>
		private int _DeliverDay;
		private string _ServiceTypeFilter;
		private int _DistanceLimit;
		private ServiceDaysCollection _ServiceDays;
		/// <summary>
		/// These three feed GetTimeWindowExtension as seconds per step, miles per step and miles
		/// covered before any extension.
		/// </summary>
		private long _AddDeliverTime;
		private long _RatePerMile;
		private long _OverDistance;
		private bool _ServiceHolidays;
		private DateTime _DeliveryTime;
		private double _DeliveryRate;

		// Public
		// member data
		public string Description;
		public long Id;
		public long Fleet;
		public bool WebServiceIgnoreTimeWindows;

		/// <summary>
		/// OrderType.ComputeDueTimeTo
		/// </summary>
		[XmlIgnore]
		public long Offset;			// Offset in seconds to be added to the computed 
									// DueTimeTo to determine when the delivery MUST
									// be made rather than targeted for.
									// MUST be set after boject is constructed.

		/// <summary>
		/// Method of delivery (used to determine how to calculate due dates)
		/// </summary>
		public Methods Method {
			get { return _Method; }
			set { this._Method = value; }
		}

		public TimeSpan PickUpWithin {
			get { return _PickUpWithin; }
			set { this._PickUpWithin = value; }
		}

		public int MaxWeight {
			get { return _MaxWeight; }
			set { this._MaxWeight = value; }
		}

		public int MaxPieces {
			get { return _MaxPieces; }
			set { this._MaxPieces = value; }
		}

		public int DistanceLimit {
			get { return _DistanceLimit; }
			set { this._DistanceLimit = value; }
		}

		/// <summary>
		/// Stays null on an instance made by the parameterless constructor, since only the id
		/// constructors build service days.
		/// </summary>
		[XmlIgnore()]
		public ServiceDaysCollection ServiceDays {
			get { return _ServiceDays; }
		}

		public DateTime DeliveryTime {
			get { return _DeliveryTime; }
			set { _DeliveryTime = value; }
		}

		public double DeliveryRate {
			get { return _DeliveryRate; }
			set { _DeliveryRate = value; }
		}

		[XmlIgnore()]
		public bool ServiceHolidays {
			get { return _ServiceHolidays; }
		}

		[XmlIgnore()]
		public HolidayCollection Holidays {
			// Creates a new DispatchConfiguration on every access, and IsServiceableDay can read
			// this property up to three times in one call.
			get { return new DispatchConfiguration().Holidays; }
		}

		//Constructors	
		public OrderType(long id) {
			// Defaults come first so that fields the database row does not set, such as MaxWeight
			// and MaxPieces, hold defined values.
			this._FillDefaultValues();
			this.Id = id;
			this._FillOrderTypeInformation();
		}

		/// <summary>
		/// The database read below does not touch MaxPieces or MaxWeight, so the limits passed in
		/// here are kept.
		/// </summary>
		public OrderType(long id, int maxPieces, int maxWeight) {
			this._FillDefaultValues();
			this.Id = id;
			this.MaxPieces = maxPieces;
			this.MaxWeight = maxWeight;
			this._FillOrderTypeInformation();
		}

		public OrderType() {
			_FillDefaultValues();
			// Id -1 marks an instance not loaded from the database. The due-time and
			// serviceability methods depend on service days, which this constructor does not
			// create.
			this.Id = -1;
			this.Description = string.Empty;
		}

		/// <summary>
		/// OrderType.FillDefaultValues
		/// </summary>
		private void _FillDefaultValues() {
			_DeliverWithin = new TimeSpan(0);
			_Method = Methods.Distribution;
			_DeliverWithin = new TimeSpan(0);
			_PickUpWithin = new TimeSpan(0);
			_DeliverDay = 0;
			_AddDeliverTime = 0;
			_RatePerMile = 0;
			_OverDistance = 0;
			_ServiceTypeFilter = string.Empty;
			_ServiceHolidays = false;
			// int.MaxValue means no weight or piece limit unless a constructor supplies one.
			_MaxWeight = int.MaxValue;
			_MaxPieces = int.MaxValue;
			this.Description = string.Empty;
			this.Fleet = 0;
		}

		/// <summary>
		/// OrderType.FillOrderTypeInformation
		/// 
		/// Retrieves information pertaining to the order type from the database.
		/// </summary>
		private void _FillOrderTypeInformation() {

			// database recordset of the order type information

			Recordset rsOrderType = null;
			try {
				// Reads every column of the row whose OrderTypeID matches Id; a fetch error is
				// logged and then rethrown.
				rsOrderType = ds.DEPRECATED_FetchGenericRecordset("tblOrderTypes", "*", "OrderTypeID='" + Id.ToString() + "'");
			} catch (Exception e) {
				_ErrorLog.LogError("Unable to retrieve information for order type: " + Id.ToString() + ".", e);
				throw e;
			}

			ds.VerifySingleResult(rsOrderType);

			// BusinessLineID maps onto the Methods enum by its integer value.
			_Method = (Methods)Convert.ToInt32(rsOrderType.Fields["BusinessLineID"].Value.ToString());
			_AddDeliverTime = Convert.ToInt64(rsOrderType.Fields["AddDeliveryTime"].Value.ToString());
			_RatePerMile = Convert.ToInt64(rsOrderType.Fields["AddDeliveryPer"].Value.ToString());
			_OverDistance = Convert.ToInt64(rsOrderType.Fields["AddDeliveryMiles"].Value.ToString());
			// DeliverWithin and PickupWithin are parsed as DateTime, and only their time of day is
			// kept.
			_DeliverWithin = DateTime.Parse(rsOrderType.Fields["DeliverWithin"].Value.ToString()).TimeOfDay;
			_DeliverDay = Convert.ToInt32(rsOrderType.Fields["DeliverDay"].Value.ToString());
			_PickUpWithin = DateTime.Parse(rsOrderType.Fields["PickupWithin"].Value.ToString()).TimeOfDay;
			this.Fleet = Convert.ToInt64(rsOrderType.Fields["FleetID"].Value.ToString());
			_ServiceTypeFilter = rsOrderType.Fields["ServiceTypeFilter"].Value.ToString();
			WebServiceIgnoreTimeWindows = Convert.ToBoolean(rsOrderType.Fields["WebServiceIgnoreTimeWindows"].Value.ToString());

			// Passes the recordset already fetched, so the service days are built without a second
			// query.
			_GetServiceDays(rsOrderType);
		}

		private ServiceDaysCollection _GetServiceDays(Recordset rs) {
			// don't re-query the database (can't set if already set)
			if (_ServiceDays != null && _ServiceDays.Count > 0) {
				return _ServiceDays;
			}
			_ServiceDays = new ServiceDaysCollection();

			string sFieldsToCheck = "Description,InetServiceHolidays,InetServiceDay1,InetFrom1,InetTo1,InetServiceDay2," +
				"InetFrom2,InetTo2,InetServiceDay3,InetFrom3,InetTo3,InetServiceDay4,InetFrom4,InetTo4,InetServiceDay5," +
				"InetFrom5,InetTo5,InetServiceDay6,InetFrom6,InetTo6,InetServiceDay7,InetFrom7,InetTo7";

			ds.VerifySingleResult(rs);
			// All 23 listed columns must exist or DatabaseFormatException is thrown, even though
			// only the time columns of enabled days are read.
			if (ds.FieldExists(rs, sFieldsToCheck.Split(','))) {
				this.Description = rs.Fields["Description"].Value.ToString();
				_ServiceHolidays = Convert.ToBoolean(rs.Fields["InetServiceHolidays"].Value.ToString());
				// service days 1-7 available for every OrderType
				for (int Day = 1; Day <= 7; Day++) {
					if (Convert.ToBoolean(rs.Fields["InetServiceDay" + Day.ToString()].Value.ToString())) {
						ServiceDay svcDay = new ServiceDay();
						// Day 1 maps to DayOfWeek value 0, which is Sunday, so InetServiceDay1 is
						// Sunday and InetServiceDay7 is Saturday.
						svcDay.Day = (System.DayOfWeek)(Day - 1);
						svcDay.TimeStart = DateTime.Parse(rs.Fields["InetFrom" + Day.ToString()].Value.ToString());
						svcDay.TimeEnd = DateTime.Parse(rs.Fields["InetTo" + Day.ToString()].Value.ToString());
						// A closing time of exactly midnight is read as the end of the day: 00:00
						// becomes 23:59:59, so the window runs through the whole day.
						if (svcDay.TimeEnd.TimeOfDay.Ticks == 0) {
							svcDay.TimeEnd = svcDay.TimeEnd.Add(new TimeSpan(23, 59, 59));
						}
						_ServiceDays.Add(svcDay);
					}
				}
			} else {
				throw new DatabaseFormatException("Unable to retrieve service days for specified order type: " +
					this.Id.ToString());
			}
			return _ServiceDays;
		}

		/// <summary>
		/// Reuses days already built. Otherwise it fetches the row again and hands it to the
		/// recordset overload. It reads _ServiceDays.Count directly, so _ServiceDays must already
		/// be non-null.
		/// </summary>
		private ServiceDaysCollection _GetServiceDays() {
			// don't re-query the database (can't set if already set)
			if (_ServiceDays.Count > 0) {
				return _ServiceDays;
			}
			Recordset rsOrderType = null;
			try {
				rsOrderType = ds.DEPRECATED_FetchGenericRecordset("tblOrderTypes", "*", "OrderTypeID='" + Id.ToString() + "'");
			} catch (Exception e) {
				_ErrorLog.LogError("Unable to retrieve information for order type: " + Id.ToString() + ".", e);
				throw e;
			}
			ds.VerifySingleResult(rsOrderType);

			return _GetServiceDays(rsOrderType);
		}

		/// <summary>
		/// OrderType.GetTimeWindowExtension(int Distance)
		/// 
		/// Responsible for calculating the time window extension.
		/// </summary>
		/// <param name="distance"> Distance between origin and destination in miles</param>
		/// <returns></returns>
		public long GetTimeWindowExtension(long distance, long seconds, long perMile, long overDistance) {
			long lExtension = 0;
			long lLastMile = 0;
			// Counts started blocks of perMile miles beyond overDistance and multiplies that count
			// by seconds. Example: distance 23, overDistance 10, perMile 5, seconds 600 gives 13
			// miles over; 13 / 5 is 2 with remainder 3, rounded up to 3 blocks, so 1800 seconds. A
			// perMile of zero or less, or a distance at or under overDistance, gives 0.
			lLastMile = distance - overDistance;

			if ((perMile > 0) && (lLastMile > 0)) {
				lExtension = lLastMile / perMile;
				if ((lLastMile % perMile) != 0) {
					lExtension++;
				}
			}
			return lExtension * seconds;
		}

		/// <summary>
		/// Calculate the due time to based on the order type, current time window (PickupWithin), 
		/// and distance. 
		/// </summary>
		/// <param name="dueTimeFrom"></param>
		/// <param name="distance"></param>
		/// <returns></returns>
		public DateTime GetDueTimeTo(DateTime dueTimeFrom, long distance) {
			// When no service day matches the weekday, the empty ServiceDay's times are used;
			// these start and end times only feed the error text.
			ServiceDay svcDay = new ServiceDay();
			foreach (ServiceDay sday in _ServiceDays) {
				if (sday.Day == dueTimeFrom.Date.DayOfWeek) svcDay = sday;
			}
			TimeSpan tsServiceTimeStart = svcDay.TimeStart.TimeOfDay;
			TimeSpan tsServiceTimeEnd = svcDay.TimeEnd.TimeOfDay;
			string requestDetails = "ID=[" + this.Id.ToString() + "]; Method=[" + this._Method.ToString() + "]; " +
					"DueTimeFrom=[" + dueTimeFrom.ToString() + "]; PickUpWithin=[" +
					this._PickUpWithin.ToString() + "]; ServiceableTimeStart=[" + tsServiceTimeStart.ToString() +
					"]; ServiceableTimeEnd=[" + tsServiceTimeEnd.ToString() + "]";
			try {
				// A Method outside the cases below falls through and returns the current time.
				DateTime dtReturn = DateTime.Now;
				switch (this._Method) {
					case Methods.Scheduled:
					case Methods.Distribution:
						dtReturn = this._GetDueTimeToDistribution(dueTimeFrom, distance);
						break;
					case Methods.OnDemand:
						dtReturn = this._GetDueTimeToOnDemand(dueTimeFrom, distance);
						break;
				}
				return dtReturn;
			} catch (OrderTypeException e) {
				throw new OrderTypeException("Unable to compute the DueTimeTo for the selected order type: " + e.Message + "  " + Environment.NewLine + requestDetails, e);
			}
		}


		private DateTime _GetDueTimeToDistribution(DateTime dueTimeFrom, long distance) {
			if (_Method != Methods.Distribution && _Method != Methods.Scheduled) {
				throw new OrderTypeException("Attempt to GetDueTimeToDistribution on a non-Distribution/Scheduled order type");
			}
			int iStartDays = 0;
			bool bSameDay = false;

			// After the PickUpWithin cut-off the search starts tomorrow. At or before it, today is
			// allowed and the test time is moved to the day's opening time.
			if (dueTimeFrom.TimeOfDay > this._PickUpWithin) {
				iStartDays = 1;
			} else {
				bSameDay = true;
			}
			// A DeliverDay of 2 forces a start one day later, and higher values start DeliverDay
			// minus 2 days later, overriding the cut-off result. For example, DeliverDay 4 starts
			// two days ahead. bSameDay can still be true from the cut-off test.
			if (this._DeliverDay == 2) { // handle duetimeto weekend special case
				iStartDays = 1;
			} else if (this._DeliverDay > 2) { // handle duetimeto weekend special case
				iStartDays = this._DeliverDay - 2;
			}
			// We scan through up to an additional week worth of time window to
			// account for the potential weekday / weekend exemption.
			for (int iWeekend = 0, i = 0; i < 7 + iWeekend; i++) {
				DateTime dtTest = dueTimeFrom.AddDays(iStartDays + i);

				if (this._DeliverDay >= 3) {
					// check for weekend and skip adding weekend days if a weekday
					// order type.
					if ((dtTest.DayOfWeek == DayOfWeek.Saturday) || (dtTest.DayOfWeek == DayOfWeek.Sunday)) {
						iWeekend++;
						continue;
					}
				}

				try {
					// A weekday with no service day throws from the indexer, and the empty catch
					// moves on to the next day.
					ServiceDay SvcDay = this._ServiceDays[dtTest];
					if (bSameDay) {
						dtTest = dtTest.Date + SvcDay.TimeStart.TimeOfDay;
					}
					// The test time must fall within the day's window. On a later-day start dtTest
					// keeps dueTimeFrom's time of day, so that time itself must lie inside the
					// window.
					if (SvcDay.TimeStart.TimeOfDay <= dtTest.TimeOfDay &&
						SvcDay.TimeEnd.TimeOfDay >= dtTest.TimeOfDay) {
						// The due time is the found date plus DeliverWithin as a time of day, not
						// an offset from the pickup.
						return dtTest.Date + this._DeliverWithin;
					}
				} catch {
				}
			}
			throw new OrderTypeException("Order cannot be completed using the selected OrderType within the next week");
		}

		private DateTime _GetDueTimeToOnDemand(DateTime dueTimeFrom, long distance) {
			if (this._Method != Methods.OnDemand) {
				throw new OrderTypeException("Attempt to GetDueTimeToOnDemand on a non-OnDemand order type");
			}
			switch (this._DeliverDay) {
				// today
				case 0:
					return this._GetDueTimeToForOnDemandSingleDay(dueTimeFrom, distance);

				// today and tomorrow is acceptable
				case 1:
					return this._GetDueTimeToForOnDemandRollover(dueTimeFrom, distance);

				// next day
				case 2:
					// try next 7 days, return first day that is OK
					for (int i = 1; i < 8; i++) {
						try {
							// Each candidate keeps dueTimeFrom's time of day, so a day is accepted
							// only if that time plus the window lands inside that day's service
							// hours.
							return this._GetDueTimeToForOnDemandSingleDay(dueTimeFrom.AddDays(i), distance);
						} catch (OrderTypeException) {
							// Try next day if this one fails
							continue;
						}
					}
					throw new OrderTypeException("Order cannot be completed using the selected OrderType within the next week");

				// weekdays
				case 3:
					for (int i = 1; i < 8; i++) {
						// skip weekends
						DateTime dtTest = dueTimeFrom.AddDays(i);
						DayOfWeek day = dtTest.DayOfWeek;
						if (day != DayOfWeek.Saturday && day != DayOfWeek.Sunday) {
							try {
								// Candidates start at that day's opening time instead of
								// dueTimeFrom's time. A weekday with no service day throws from
								// the indexer and is skipped.
								ServiceDay SvcDay = this._ServiceDays[dueTimeFrom.AddDays(i)];
								return this._GetDueTimeToForOnDemandSingleDay(dueTimeFrom.AddDays(i).Date + SvcDay.TimeStart.TimeOfDay, distance);
							} catch (OrderTypeException) {
								// Try next day if this one fails
								continue;
							}
						}
					}
					throw new OrderTypeException("Order cannot be completed using the selected OrderType within the next week");

				// next weekday
				case 4:
					for (int i = 1; i < 8; i++) {
						try {
							// Each start day allows rollover across at most two further days, with
							// weekends skipped.
							return _GetDueTimeToForOnDemandRollover(dueTimeFrom.AddDays(i), distance, 2, true);
						} catch (OrderTypeException) {
							// Try next day if this one fails
							continue;
						}
					}
					throw new OrderTypeException("Order cannot be completed using the selected OrderType within the next week");

				// following weekday
				case 5:
					for (int i = 1; i < 8; i++) {
						try {
							return _GetDueTimeToForOnDemandRollover(dueTimeFrom.AddDays(i), distance, 3, true);
						} catch (OrderTypeException) {
							// Try next day if this one fails
							continue;
						}
					}
					throw new OrderTypeException("Order cannot be completed using the selected OrderType within the next week");

				default:
					// Any other DeliverDay value has no On Demand rule.
					throw new OrderTypeException("Unable to process order using an On Demand order type");
			}
		}

		private DateTime _GetDueTimeToForOnDemandRollover(DateTime dueTimeFrom, long distance) {
			return this._GetDueTimeToForOnDemandRollover(dueTimeFrom, distance, 1, false);
		}

		private DateTime _GetDueTimeToForOnDemandRollover(DateTime dueTimeFrom, long distance, int maximumDays, bool weekdaysOnly) {
			DateTime dtDueTime = dueTimeFrom;
			// The indexer throws OrderTypeException when dueTimeFrom's weekday has no service day,
			// which the calling loops treat as a reason to try the next start day.
			TimeSpan tsServiceTimeStart = ServiceDays[dueTimeFrom.Date].TimeStart.TimeOfDay;
			TimeSpan tsServiceTimeEnd = ServiceDays[dueTimeFrom.Date].TimeEnd.TimeOfDay;
			TimeSpan tsDeliverMins = new TimeSpan(0, 0, Convert.ToInt32(this.GetTimeWindowExtension(distance,
				this._AddDeliverTime, this._RatePerMile, this._OverDistance)));
			// Offset and the distance extension are both converted with Convert.ToInt32, so values
			// outside the int range throw OverflowException.
			TimeSpan tsDeliverWithin = this._DeliverWithin + new TimeSpan(0, 0, Convert.ToInt32(this.Offset));
			TimeSpan tsOverflow;

			// If start plus extension plus window still ends by today's closing time, that sum is
			// the due time.
			if (dtDueTime + tsDeliverMins + tsDeliverWithin <= dtDueTime.Date + tsServiceTimeEnd) {
				return dtDueTime + tsDeliverMins + tsDeliverWithin;
			}

			// need to check next day

			tsOverflow = tsDeliverMins + tsDeliverWithin - (dtDueTime.Date + tsServiceTimeEnd - dueTimeFrom);

			// If a weekday is required, add an extra loop through to
			// look for one.
			int iWeekend = 0;
			// tsOverflow is the part of the window left over after today's closing. Example: start
			// 15:00, close 17:00 and a 4 hour window with no extension leave 2 hours of overflow.
			// Each skipped weekend day raises the bound, so weekday-only rollover still gets
			// maximumDays working days.
			for (int i = 0; i < maximumDays + iWeekend; i++) {
				// Moves to midnight of the next day, so the opening time can be added to a clean
				// date.
				dtDueTime = dtDueTime.AddDays(1).Date;
				if (weekdaysOnly) {
					if (dtDueTime.DayOfWeek == DayOfWeek.Saturday ||
						dtDueTime.DayOfWeek == DayOfWeek.Sunday) {
						iWeekend++;
						continue;
					}
				}

				// A day that cannot be serviced, whether a closed holiday or a weekday with no
				// service day, ends the search at once rather than being skipped.
				if (!IsServiceableDay(dtDueTime.Date)) {
					throw new OrderTypeException("Order cannot be completed within a single day and the following day (" +
						dtDueTime.Date.ToString() + ") is not serviceable");
				}
				// Moves to that day's opening time.
				dtDueTime += _ServiceDays[dtDueTime].TimeStart.TimeOfDay;
				// Fails when the overflow needs 24 hours or more for each allowed day still left.
				// With maximumDays 1 and no weekend skips, an overflow of 24 hours fails on the
				// first pass.
				if (tsOverflow.TotalHours >= 24 * (maximumDays + iWeekend - i)) {
					throw new OrderTypeException("Selected order type does not support orders that span more than " +
						i.ToString() + " day(s)");
				}
				// If the overflow fits before closing, the due time is opening plus overflow.
				// Continuing the example, an 08:00 opening with 2 hours of overflow gives 10:00.
				if (_ServiceDays[dtDueTime].TimeStart + tsOverflow < _ServiceDays[dtDueTime].TimeEnd) {
					return dtDueTime + tsOverflow;
				}
				// Check for Recordix rollover method compatibility
				if (COMPATIBLEBUGS && tsOverflow.Hours < 24) {
					return dtDueTime;
				}
				// Otherwise this day's whole open span is used up and the rest carries over to the
				// next day.
				tsOverflow -= _ServiceDays[dtDueTime].TimeEnd - _ServiceDays[dtDueTime].TimeStart;
			}
			throw new OrderTypeException("Unable to process order type using TodayWithRollover method");
		}

		private DateTime _GetDueTimeToForOnDemandSingleDay(DateTime dueTimeFrom, long distance) {
			DateTime dtDueTime = dueTimeFrom;
			// The indexer throws OrderTypeException when the weekday has no service day, and the
			// callers treat this as a failed day.
			TimeSpan tsServiceTimeStart = ServiceDays[dueTimeFrom.Date].TimeStart.TimeOfDay;
			TimeSpan tsServiceTimeEnd = ServiceDays[dueTimeFrom.Date].TimeEnd.TimeOfDay;
			TimeSpan tsDeliverMins = new TimeSpan(0, 0, Convert.ToInt32(this.GetTimeWindowExtension(distance,
				this._AddDeliverTime, this._RatePerMile, this._OverDistance)));
			dtDueTime += tsDeliverMins;
			dtDueTime += this._DeliverWithin + new TimeSpan(0, 0, Convert.ToInt32(this.Offset));
			// A due time that passes midnight fails, because single-day orders must finish on
			// their start date.
			if (dtDueTime.Date == dueTimeFrom.Date) {
				if (!IsServiceableDay(dtDueTime)) {
					throw new OrderTypeException(dtDueTime.Date.ToString() + " is not serviceable");
				}
				// The finished time must lie between opening and closing. The start time itself is
				// not checked against the opening time.
				if (dtDueTime.TimeOfDay >= tsServiceTimeStart && dtDueTime.TimeOfDay <= tsServiceTimeEnd) {
					return dtDueTime;
				}
			}
			throw new OrderTypeException(dtDueTime.ToString() + " is not within the bounds of serviceable time " +
				"for this order type.");
		}

		/// <summary>
		/// Determines whether the indicate date is a serviceable day
		/// </summary>
		/// <param name="day"></param>
		/// <returns></returns>
		public bool IsServiceableDay(DateTime day) {
			// Check Holidays Collection for this specific day
			if (Holidays.Contains(day)) {

				// Holiday not serviced (hours not open)
				if (Holidays[day].Open == OpenForBusiness.NeverOpen ||
						(Holidays[day].Open == OpenForBusiness.FollowOrderType && !this.ServiceHolidays)) {
					// Reached for holidays marked NeverOpen, or for holidays marked
					// FollowOrderType on a type that does not service holidays.
					return false;
				}
			}
			// Apart from closed holidays, a day counts as serviceable only when its weekday has a
			// service day, and an open holiday still needs one.
			foreach (ServiceDay sday in _ServiceDays) {
				if (sday.Day == day.Date.DayOfWeek) {
					return true;
				}
			}
			return false;
		}
	}
}
