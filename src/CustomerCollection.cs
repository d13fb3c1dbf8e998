/*
 * Collection of Customer items with lookup by customer ID, scanning the list in order and
 * comparing IDs with ordinal string equality.
 */
using System;

namespace com.lordevan.Rows
{
	public class CustomerCollection : GenericCollection<Customer>
	{
		public bool Contains( string customerId )
		{
            // A null customerId matches only a customer whose CustomerId is also null.
            foreach (Customer customer in List)
            {
                if (customer.CustomerId == customerId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first customer with this ID, so duplicates after it are never reached; a
        /// missing ID throws IndexOutOfRangeException instead of returning null.
        /// </summary>
        public Customer this[string customerId]
        {
            get
            {
                foreach (Customer customer in List)
                {
                    if (customer.CustomerId == customerId)
                        return customer;
                }
                throw new IndexOutOfRangeException();
            }
        }
	}
}
