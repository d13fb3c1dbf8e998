/*
 * Plain serializable data carrier for one order request: credentials and customer, origin and
 * destination addresses, references, time windows, service and order type names, notification
 * flags and an array of parcels. It has no methods, so every rule about these values lives in
 * whatever code reads it. Every string field starts empty, counts start at zero and time windows
 * start at DateTime.MinValue, so an unset value shows up as one of those defaults.
 */
using System;
using ADODB;

namespace com.lordevan.Rows {
	[Serializable()]
	public class OrderSoap {
		public bool encryptedPassword;
		public int customerId;
		public string userId = "";
		public string password = "";
		public bool alwayschecktimewindows = false;
		public int pieces = 0;
		public int weight = 0;

		public string originName = "";
		public string originAddress = "";
		public string originSuite = "";
		public string originCity = "";
		public string originStateProvince = "";
		public string originZip = "";
		public string originZipExt = "";
		public string originCountry = "";
		public string originPhone = "";
		public string originComments = "";

		public string destinationName = "";
		public string destinationAddress = "";
		public string destinationSuite = "";
		public string destinationCity = "";
		public string destinationStateProvince = "";
		public string destinationZip = "";
		public string destinationZipExt = "";
		public string destinationCountry = "";
		public string destinationPhone = "";
		public string destinationComments = "";

		public string reference1 = "";
		public string reference2 = "";
		public string billOfLading = "";
		public string masterBillOfLading = "";
		public string manifest1 = "";
		public string manifest2 = "";
		public string manifest3 = "";

		/// <summary>
		/// Held as a double, the same type OrderStatus uses for order IDs.
		/// </summary>
		public double remoteOrderId = 0;
		/// <summary>
		/// DateTime.MinValue stands for no window given, the same convention OrderStatus.Commit
		/// turns into NULL.
		/// </summary>
		public DateTime readyTimeFrom = DateTime.MinValue;
		public DateTime readyTimeTo = DateTime.MinValue;
		public DateTime dueTimeFrom = DateTime.MinValue;
		public DateTime dueTimeTo = DateTime.MinValue;
		public int parcelType = 0;

		public string billingGroup = "";
		public string requestServiceType = "";
		public string requestOrderType = "";
		public string webServiceUri = "";
		public string emailAddress = "";
		public string caller = "";
		public string orderComments = "";

		public bool notifyOnConfirmation = false;
		public bool notifyOnPickUp = false;
		public bool notifyOnDelivery = false;

		/// <summary>
		/// Unlike the string fields this starts as null, so a request with no parcel list arrives
		/// with a null array rather than an empty one.
		/// </summary>
		public ParcelSoap[] parcels;
	}
}
