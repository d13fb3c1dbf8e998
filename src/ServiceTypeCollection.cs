/*
 * Searches the inherited List linearly, matching a string key against each item's Id converted
 * with ToString, so "7" finds Id 7 but "07" does not.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.EnterpriseServices;

namespace com.lordevan.Rows
{
    public class ServiceTypeCollection : GenericCollection<ServiceType2>
    {
        public bool Contains(string searchItem)
        {
            foreach (ServiceType2 item in List)
            {
                if (item.Id.ToString() == searchItem)
                {
                    return true;
                }
            }

            return false;
        }

        public ServiceType2 this[string searchItem]
        {
            get
            {
                foreach (ServiceType2 serviceType in List)
                {
                    if (serviceType.Id.ToString() == searchItem)
                    {
                        return serviceType;
                    }
                }

                // A miss throws InvalidPermissionException, whereas Contains returns false, so
                // callers can test Contains first.
                throw new InvalidPermissionException("Selected service type is unavailable");
            }
        }
    }
}
