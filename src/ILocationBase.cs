namespace com.lordevan.Rows
{
  /// <summary>
  /// What locationBase&lt;T&gt; sets on an origin or a destination it reads.
  /// </summary>
  public interface ILocationBase
  {
    party Party { get; set; }

    string Remarks { get; set; }
  }
}
