namespace com.lordevan.Rows
{
  // The Caltevex schema's enumerations, with the members the code names. Their text is read with
  // Enum.Parse, so each member is named as its value in the XML.

  public enum artifactType
  {
    BillOfLading,
    Manifest,
    MasterBillOfLading
  }

  public enum billingCode
  {
  }

  public enum billingContext
  {
  }

  public enum contactType
  {
  }

  public enum countryCode
  {
    US
  }

  /// <summary>
  /// CANCELLED is not 0, the value of an activity that carries no code, so that such an activity
  /// cancels nothing.
  /// </summary>
  public enum deliveryCode
  {
    CANCELLED = 1
  }

  public enum deliveryContext
  {
  }

  public enum deliveryReason
  {
  }

  public enum deliveryType
  {
  }

  public enum documentType
  {
  }

  public enum dropOffLocation
  {
  }

  public enum exceptionType
  {
  }

  public enum gpsSystem
  {
    MSL
  }

  public enum languageType
  {
  }

  public enum legType
  {
  }

  public enum messageStatus
  {
  }

  public enum operationType
  {
    CREATE,
    UPDATE,
    SHIP,
    TELL
  }

  public enum packageCode
  {
  }

  public enum packageCondition
  {
  }

  public enum packageContext
  {
  }

  public enum packageIdType
  {
    Barcode,
    MasterBarCode,
    PartNumber,
    SKU
  }

  public enum packageType
  {
  }

  public enum partyIdentifierType
  {
    CarrierAccountNumber,
    MerchantSiteAccountNumber
  }

  public enum priorityLevels
  {
  }

  public enum sensitivityLevels
  {
  }

  public enum transportType
  {
  }

  public enum unitOfMeasure
  {
    AirDryMetricTonne,
    Gram,
    HundredPound,
    Kilogram,
    MetricTon,
    Pound,
    Ton,
    BoardFoot,
    Centimeter,
    CubicFoot,
    CubicMeter,
    Decimeter,
    Foot,
    HundredBoardFeet,
    HundredLinealFeet,
    HundredSquareFeet,
    Inch,
    LinearFoot,
    Meter,
    SquareFeet,
    SquareInch,
    SquareMeter,
    ThousandBoardFeet,
    ThousandLinealFeet,
    ThousandSquareCentimeters,
    ThousandSquareFeet,
    ThousandSquareInch
  }
}
