/*
 * Typed collections of orders and order quotes, adding nothing to GenericCollection.
 */
namespace com.lordevan.Rows {
	public class OrderCollection : GenericCollection<Order> {
		public OrderCollection() {

		}
	}

	public class OrderQuoteCollection : GenericCollection<OrderQuote> {
		public OrderQuoteCollection() {
		}
	}
}
