/*
 * Typed collection of AddressEntry items, adding no members of its own.
 */
namespace com.lordevan.Rows
{
	public class AddressBookCollection : GenericCollection<AddressEntry>
	{
		public AddressBookCollection()
		{
		}
	}
}
