/*
 * Keeps a process-wide list of tracking-number strings so callers can claim a number, check it and
 * release it. Every access takes the same lock, so an add's check and insert happen as one step
 * across threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace com.lordevan.Rows
{
    public static class CaltevexOrdersMemory
    {
        /// <summary>
        /// Created lazily by the first add; remove and exists treat a null list as empty and do not
        /// create it.
        /// </summary>
        private static ArrayList OrdersList;
        private static readonly object OrdersLock = new object();

        // Returns false when the number is already held, true when this call added it.
        public static bool AddToList(string strTrackingNumber)
        {
            lock (OrdersLock)
            {
                if (OrdersList == null)
                {
                    OrdersList = new ArrayList();
                }

                if (!OrdersList.Contains(strTrackingNumber))
                {
                    OrdersList.Add(strTrackingNumber);
                    return true;
                }
                return false;
            }
        }

        public static void RemoveFromList(string strTrackingNumber)
        {
            lock (OrdersLock)
            {
                // Matching uses the strings' own equality, so a differently cased number counts as
                // a separate entry.
                if (OrdersList != null && OrdersList.Contains(strTrackingNumber))
                {
                    OrdersList.Remove(strTrackingNumber);
                }
            }
        }

        public static bool ExistsInList(string strTrackingNumber)
        {
            lock (OrdersLock)
            {
                if (OrdersList != null && OrdersList.Contains(strTrackingNumber))
                {
                    return true;
                }
                return false;
            }
        }

    }
}
