namespace com.lordevan.Rows
{
  /// <summary>
  /// How far an address was validated, from none up to the Plus4 level. The values are the ones
  /// the middle tier returns and the Validated columns store.
  /// </summary>
  public enum AddressValidationCode
  {
    None = 0,
    Zip5 = 1,
    Zip5Verified = 2,
    Plus4 = 3
  }

  /// <summary>
  /// A status e-mail to send for an order (OrderStatus.Commit, DataAccess.EmailStatus).
  /// </summary>
  public enum ConfirmationType
  {
  }

  /// <summary>
  /// Method of delivery of an order type, read from its BusinessLineID.
  /// </summary>
  public enum Methods
  {
    OnDemand = 1,
    Scheduled = 2,
    Distribution = 3
  }

  /// <summary>
  /// Whether the business is open on a holiday, read from its OpenForBusiness column.
  /// </summary>
  public enum OpenForBusiness
  {
    NeverOpen = 0,
    FollowOrderType = 1
  }

  public enum UserType
  {
    Normal
  }

  /// <summary>
  /// The item ids of the calculated charges of an order.
  /// </summary>
  public enum CalculationItemType
  {
    BaseRate = 1,
    WeightCharge = 2,
    PieceCharge = 3,
    DistanceCharge = 4
  }
}

namespace CxtLibrary.Address
{
  /// <summary>
  /// The middle tier's address validation state: Valid is an address validated down to the Plus4
  /// level (com.lordevan.Rows.AddressValidationCode.Plus4).
  /// </summary>
  public enum CxtAddressValidationState
  {
    Valid = 3
  }
}
