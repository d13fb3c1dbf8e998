/*
 * Typed collection of Parcel items, adding nothing to GenericCollection.
 */
namespace com.lordevan.Rows {
	public class ParcelCollection : GenericCollection<Parcel> {
		public ParcelCollection() {
		}
	}
}
