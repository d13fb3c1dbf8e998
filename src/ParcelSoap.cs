/*
 * Serializable data carrier for one parcel in an order request: customer identifiers, references,
 * a comment, dimensions and weight, with no behaviour.
 */
using System;
using ADODB;

namespace com.lordevan.Rows {
	[Serializable()]
	public class ParcelSoap {
		public string customerMasterParcelId;
		public string customerParcelId;
		public string customerReference1;
		public string customerReference2;
		public string comment;
		public int height;
		public int width;
		public int length;
		public int weight;
		public string reference;
	}
}
