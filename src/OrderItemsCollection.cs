/*
 * Gives OrderItem values a typed list through GenericCollection, adding nothing.
 */
namespace com.lordevan.Rows {
	public class OrderItemsCollection : GenericCollection<OrderItem> {
		#region Public Methods
		public OrderItemsCollection() {
		}
		#endregion
	}
}
