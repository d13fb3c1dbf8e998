/*
 * Loads, exposes and saves the tracking state of a single order. The constructor stores the order
 * ID and calls _GetOrderStatus, which reads each column through _GetValue. _GetValue in turn pulls
 * the Data recordset, which the spGetOrderStatus stored procedure fetches on first use and _Data
 * caches. Callers then change properties and call Commit, which writes every field back through
 * spUpdateOrderStatus, sends any queued confirmation emails and clears the cache so the next read
 * fetches again. Unset timestamps are carried as DateTime.MinValue and saved as NULL parameters.
 */
using System;
using ADODB;

namespace com.lordevan.Rows
{
	/// <summary>
	/// Data structure for the OrderStatus object
	/// </summary>
	public class OrderStatus
	{
		private ErrorLog<OrderStatus> _ErrorLog = new ErrorLog<OrderStatus>();
		private DataAccess ds = new DataAccess();
		/// <summary>
		/// Null means not yet fetched, or cleared by a successful Commit.
		/// </summary>
		private ADODB.Recordset _Data;							// Private copy of data
		/// <summary>
		/// Confirmation types to email on the next Commit; Commit replaces this with an empty
		/// collection whether the emails go out or not.
		/// </summary>
		private GenericCollection<ConfirmationType> _SendConfirmations = new GenericCollection<ConfirmationType>();

		private double _OrderId;								// private member
		private int _AssignedFleet;								// Private member
		private string _Barcode;								// Private member
		private DateTime _Confirmed;							// Private member
		private DateTime _Rejected;								// Private member
		private DateTime _Received;								// Private member
		private DateTime _AtOrigin;								// Private member
		private bool _ScannedAtOrigin;							// Private member
		private DateTime _PickedUp;								// Private member
		private DateTime _AtDestination;						// Private member
		private bool _ScannedAtDestination;						// Private member
		private DateTime _Delivered;							// Private member
		private DateTime _VerifiedForBilling;					// Private member
		private string _ProofOfDeliveryName;					// Private member
		private string _ProofOfDeliveryComments;				// Private member
		private DateTime _ReceivedAtDock;						// Private member

		/// <summary>
		/// Reference to the recordset of data (used internally)
		/// </summary>
		private ADODB.Recordset Data {
			get {
				// Fetches only on first access, passing the order ID as a quoted string parameter.
				// A fetch error is logged and then rethrown. A result that fails
				// VerifySingleResult raises SyradexException, and that result has already been
				// stored in _Data.
				if (_Data == null) {
					try {
						_Data = ds.DEPRECATED_FetchGenericRecordsetSP("spGetOrderStatus", "@OrderID='" + this.OrderId.ToString() + "'");
					} catch (Exception e) {
						_ErrorLog.LogError("Unable to get order status for OrderID: " + OrderId.ToString() + ".", e);
						throw e;
					}
					if (!ds.VerifySingleResult(_Data)) {
						throw new SyradexException("Unable to retrieve the order status for order " + OrderId.ToString());
					}
				}
				return _Data;
			}
		}

		/// <summary>
		/// Read-only: the constructor fixes it, so one instance refers to one order for its whole
		/// life.
		/// </summary>
		public double OrderId {
			get { return _OrderId; }
		}

		public int AssignedFleet {
			get { return _AssignedFleet; }
			set { _AssignedFleet = value; }
		}

		public string Barcode {
			get { return _Barcode; }
			// Null is stored as an empty string, so the getter never returns null after an
			// assignment.
			set { _Barcode = value == null ? "" : value; }
		}

		public DateTime AtDestination {
			get { return _AtDestination; }
			set { _AtDestination = value; }
		}

		public DateTime AtOrigin {
			get { return _AtOrigin; }
			set { _AtOrigin = value; }
		}

		public DateTime Confirmed {
			get { return _Confirmed; }
			set { _Confirmed = value; }
		}

		public DateTime Delivered {
			get { return _Delivered; }
			set { _Delivered = value; }
		}

		public DateTime PickedUp {
			get { return _PickedUp; }
			set { _PickedUp = value; }
		}

		/// <summary>
		/// Name of the person signing for the delivery
		/// </summary>
		public string ProofOfDeliveryName {
			get { return _ProofOfDeliveryName; }
			set { _ProofOfDeliveryName = value == null ? "" : value; }
		}

		/// <summary>
		/// Comments for proof of delivery
		/// </summary>
		public string ProofOfDeliveryComments {
			get { return _ProofOfDeliveryComments; }
			set { _ProofOfDeliveryComments = value == null ? "" : value; }
		}

		public DateTime Received {
			get { return _Received; }
			set { _Received = value; }
		}

		public DateTime ReceivedAtDock {
			get { return _ReceivedAtDock; }
			set { _ReceivedAtDock = value; }
		}

		public DateTime Rejected {
			get { return _Rejected; }
			set { _Rejected = value; }
		}

		public bool ScannedAtDestination {
			get { return _ScannedAtDestination; }
			set { _ScannedAtDestination = value; }
		}

		public bool ScannedAtOrigin {
			get { return _ScannedAtOrigin; }
			set { _ScannedAtOrigin = value; }
		}

		public DateTime VerifiedForBilling {
			get { return _VerifiedForBilling; }
			set { _VerifiedForBilling = value; }
		}

		/// <summary>
		/// OrderStatus(Double OrderId)
		/// 
		/// Constructor for order status object.  Receives an order ID as an argument,
		/// which is used to locate and set the order status.
		/// </summary>
		/// <param name="orderId"></param>
		public OrderStatus(double orderId) {
			// The ID has to be set before _GetOrderStatus runs, because the lazy Data getter
			// builds its query from OrderId.
			_OrderId = orderId;
			try {
				this._GetOrderStatus();
			} catch (Exception e) {
				// Any failure, including a missing column or a result that is not a single row, is
				// rewrapped as SyradexException with the original kept as the inner exception.
				throw new SyradexException("Unable to get the order status for order " + orderId.ToString(), e);
			}
		}

		/// <summary>
		/// Parses the recordset and assigns values to the member variables
		/// </summary>
		private void _GetOrderStatus() {
			// Populate the member variables
			this._AssignedFleet = _GetValue<int>("AssignedFleet");
			this._AtDestination = _GetValue<DateTime>("AtDestination");
			this._AtOrigin = _GetValue<DateTime>("AtOrigin");
			// _GetValue<string> returns null when the value is not a string, for example a
			// database NULL; appending "" turns that null into an empty string.
			this._Barcode = _GetValue<string>("Barcode") + "";
			this._Confirmed = _GetValue<DateTime>("Confirmed");
			this._Delivered = _GetValue<DateTime>("Delivered");
			this._ProofOfDeliveryComments = _GetValue<string>("PodComments") + "";
			this._PickedUp = _GetValue<DateTime>("PickedUp");
			this._ProofOfDeliveryName = _GetValue<string>("Pod") + "";
			this._Received = _GetValue<DateTime>("Received");
			this._ReceivedAtDock = _GetValue<DateTime>("ReceivedAtDock");
			// Column names differ from property names here: RejectedByDriver fills Rejected,
			// ScannedAtDelivery and ScannedAtPickup fill the two scan flags, and Pod and
			// PodComments fill the proof-of-delivery pair.
			this._Rejected = _GetValue<DateTime>("RejectedByDriver");
			this._ScannedAtDestination = _GetValue<bool>("ScannedAtDelivery");
			this._ScannedAtOrigin = _GetValue<bool>("ScannedAtPickup");
			this._VerifiedForBilling = _GetValue<DateTime>("VerifiedForBilling");
		}

		/// <summary>
		/// Helper method to get field values of a certain type (and verify they exist)
		/// </summary>
		/// <typeparam name="T">Field type</typeparam>
		/// <param name="field">Field Name</param>
		/// <returns></returns>
		private T _GetValue<T>(string field) {
			// A missing column throws, but a value that is not of type T yields default(T):
			// DateTime.MinValue, false, 0 or null. The is-test checks the exact boxed type, so a
			// value boxed as a different numeric type also yields default rather than being
			// converted.
			if (ds.FieldExists(Data, field)) {
				if (Data.Fields[field].Value is T) {
					return (T)Data.Fields[field].Value;
				} else {
					return default(T);
				}
			} else {
				throw new SyradexException("Unable to retrieve OrderStatus " +
					field + " from the database");
			}
		}

		/// <summary>
		/// Save this object to the database
		/// </summary>
		/// <returns></returns>
		public bool Commit() {
			string sParams = "";
			SafeString s = new SafeString();

			try {
				// Every timestamp later than DateTime.MinValue is sent in MM/dd/yyyy HH:mm form,
				// so seconds are lost on save: a Delivered time of 14:05:37 is stored as 14:05.
				// Every other timestamp is sent as NULL. Strings pass through SqlSafe before being
				// quoted, booleans go as 1 or 0, and UpdatedBy is always ROWS with the current
				// local time.
				sParams = "@OrderID='" + this.OrderId.ToString() + "', " +
						"@AssignedFleet=" + this.AssignedFleet.ToString() + ", " +
						"@Barcode='" + s.SqlSafe(this.Barcode) + "', " +
						((this.Confirmed > DateTime.MinValue) ? "@Confirmed='" + this.Confirmed.ToString("MM/dd/yyyy HH:mm") + "', " :
							"@Confirmed=NULL, ") +
						((this.Rejected > DateTime.MinValue) ? "@RejectedByDriver='" + this.Rejected.ToString("MM/dd/yyyy HH:mm") + "', " :
							"@RejectedByDriver=NULL, ") +
						((this.Received > DateTime.MinValue) ? "@Received='" + this.Received.ToString("MM/dd/yyyy HH:mm") + "', " :
							"@Received=NULL, ") +
						((this.AtOrigin > DateTime.MinValue) ? "@AtOrigin='" + this.AtOrigin.ToString("MM/dd/yyyy HH:mm") + "', " :
							"@AtOrigin=NULL, ") +
						"@ScannedAtPickup=" + (this.ScannedAtOrigin ? "1" : "0") + ", " +
						((this.PickedUp > DateTime.MinValue) ? "@PickedUp='" + this.PickedUp.ToString("MM/dd/yyyy HH:mm") + "', " :
							"@PickedUp=NULL, ") +
						((this.AtDestination > DateTime.MinValue) ? "@AtDestination='" + this.AtDestination.ToString("MM/dd/yyyy HH:mm") + "', " :
							"@AtDestination=NULL, ") +
						"@ScannedAtDelivery=" + (this.ScannedAtDestination ? "1" : "0") + ", " +
						((this.Delivered > DateTime.MinValue) ? "@Delivered='" + this.Delivered.ToString("MM/dd/yyyy HH:mm") + "', " :
							"@Delivered=NULL, ") +
						((this.VerifiedForBilling > DateTime.MinValue) ?
							"@VerifiedForBilling='" + this.VerifiedForBilling.ToString("MM/dd/yyyy HH:mm") + "', " :
							"@VerifiedForBilling=NULL, ") +
						"@Pod='" + s.SqlSafe(this.ProofOfDeliveryName) + "', " +
						"@PodComments='" + s.SqlSafe(this.ProofOfDeliveryComments) + "', " +
						"@UpdatedBy='ROWS', @UpdatedWhen='" + System.DateTime.Now.ToString("MM/dd/yyyy HH:mm") + "', " +
						((this.ReceivedAtDock > DateTime.MinValue) ? "@ReceivedAtDock='" + this.ReceivedAtDock.ToString("MM/dd/yyyy HH:mm") + "'" :
							"@ReceivedAtDock=NULL");
				// The update runs through the recordset fetch helper with a read-only lock, and
				// the recordset it returns is not used.
				ds.DEPRECATED_FetchGenericRecordsetSP("spUpdateOrderStatus", sParams, LockTypeEnum.adLockReadOnly);

				// Email failures are logged but do not fail the commit, because the status row has
				// already been written by this point.
				try {
					// EmailStatus takes the order ID as a decimal, so the double ID is converted
					// once before the loop.
					decimal OrderIdDec = Convert.ToDecimal(this.OrderId);
					foreach (ConfirmationType type in _SendConfirmations) {
						ds.EmailStatus(OrderIdDec, "", type);
					}
				} catch (Exception noEmailAlert) {
					_ErrorLog.LogError("Unable to send order alerts.", noEmailAlert);
				} finally {
					_SendConfirmations = new GenericCollection<ConfirmationType>();
				}
				// Clearing the cache makes the next Data access reload the row from the database.
				_Data = null;
				return true;
			} catch (Exception ex) {
				// Any failure while building or running the update is logged with the full
				// parameter string and reported as false instead of being thrown.
				_ErrorLog.LogError("Unable to update order status: " + sParams, ex);
				return false;
			}
		}
	}
}
