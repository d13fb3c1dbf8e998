namespace com.lordevan.Rows
{
  /// <summary>
  /// A priced item of an order: a calculated charge, a surcharge or a tax.
  /// </summary>
  public class OrderItem
  {
    public string ItemID { get; set; }

    public double Price { get; set; }

    public long Quantity { get; set; }
  }

  public class OrderQuote
  {
  }

  /// <summary>
  /// What Order.PlaceOrderBase returns: the placed order, or the errors when it was refused.
  /// </summary>
  public struct OrderResponseRows
  {
    public Order OrderResponse;
    public ErrorMessage Errors;
  }

  /// <summary>
  /// The default rate charts of this server, used where a customer has none.
  /// </summary>
  public class DefaultRateCharts
  {
    public long ItemRateChart { get; set; }

    public long RateChart { get; set; }

    public long SurchargeRateChart { get; set; }
  }
}
