using System;
using System.Xml;
using System.Xml.Serialization;

namespace com.lordevan.Rows
{
    [Serializable()]
    [XmlType(AnonymousType = true, Namespace = "http://www.caltevex.com/schema/delivery/V1", TypeName = "ns2")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlRoot(Namespace = "http://www.caltevex.com/schema/delivery/V1", IsNullable = false)]
    public class Delivery
    {
        private string caltevexIdentifierField;

        private string deliveryTypeField;

        private string specialOrderField;

        private string caltevexTrackingNumberField;

        private string serviceTypeIdField;

        private string deliveryInstructionsField;

        private System.DateTime shipDateField;

        private party[] senderPartyField;

        private string senderTrackingNumberField;

        private string packageCountField;

        private measurement totalWeightField;

        private measurement totalVolumeField;

        private decimal quotedPriceField;

        private decimal settledPriceField;

        private System.Xml.XmlElement[] anyField;

        private DeliveryLeg[] deliveryLegField;

        public string CaltevexIdentifier
        {
            get
            {
                return this.caltevexIdentifierField;
            }
            set
            {
                this.caltevexIdentifierField = value;
            }
        }

        public string DeliveryType
        {
            get
            {
                return this.deliveryTypeField;
            }
            set
            {
                this.deliveryTypeField = value;
            }
        }

        public string SpecialOrder
        {
            get
            {
                return this.specialOrderField;
            }
            set
            {
                this.specialOrderField = value;
            }
        }

        public string CaltevexTrackingNumber
        {
            get
            {
                return this.caltevexTrackingNumberField;
            }
            set
            {
                this.caltevexTrackingNumberField = value;
            }
        }

        public string ServiceTypeId
        {
            get
            {
                return this.serviceTypeIdField;
            }
            set
            {
                this.serviceTypeIdField = value;
            }
        }

        public string DeliveryInstructions
        {
            get
            {
                return this.deliveryInstructionsField;
            }
            set
            {
                this.deliveryInstructionsField = value;
            }
        }

        public System.DateTime ShipDate
        {
            get
            {
                return this.shipDateField;
            }
            set
            {
                this.shipDateField = value;
            }
        }

        [XmlElement("SenderParty")]
        public party[] SenderParty
        {
            get
            {
                return this.senderPartyField;
            }
            set
            {
                this.senderPartyField = value;
            }
        }

        public string SenderTrackingNumber
        {
            get
            {
                return this.senderTrackingNumberField;
            }
            set
            {
                this.senderTrackingNumberField = value;
            }
        }

        [XmlElement(DataType = "integer")]
        public string PackageCount
        {
            get
            {
                return this.packageCountField;
            }
            set
            {
                this.packageCountField = value;
            }
        }

        public measurement TotalWeight
        {
            get
            {
                return this.totalWeightField;
            }
            set
            {
                this.totalWeightField = value;
            }
        }

        public measurement TotalVolume
        {
            get
            {
                return this.totalVolumeField;
            }
            set
            {
                this.totalVolumeField = value;
            }
        }

        public decimal QuotedPrice
        {
            get
            {
                return this.quotedPriceField;
            }
            set
            {
                this.quotedPriceField = value;
            }
        }

        public decimal SettledPrice
        {
            get
            {
                return this.settledPriceField;
            }
            set
            {
                this.settledPriceField = value;
            }
        }

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        [XmlElement("DeliveryLeg")]
        public DeliveryLeg[] DeliveryLeg
        {
            get
            {
                return this.deliveryLegField;
            }
            set
            {
                this.deliveryLegField = value;
            }
        }

        public Delivery Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
        {
            XmlDocument xdoc = null;
            string basePath = "/";
            try
            {
                xdoc = ensUtil.GetXmlDocument(xml);
                basePath = "/" + xdoc.DocumentElement.Name;
            }
            catch (Exception)
            {
                throw;
            }

            Delivery delivery = new Delivery();

            XmlNode ns_CaltevexIdentifier = xdoc.SelectSingleNode(basePath + "/CaltevexIdentifier", namespaceManager);
            XmlNode ns_DeliveryType = xdoc.SelectSingleNode(basePath + "/DeliveryType", namespaceManager);
            XmlNode ns_SpecialOrder = xdoc.SelectSingleNode(basePath + "/SpecialOrder", namespaceManager);
            XmlNode ns_CaltevexTrackingNumber = xdoc.SelectSingleNode(basePath + "/CaltevexTrackingNumber", namespaceManager);
            XmlNode ns_ServiceTypeId = xdoc.SelectSingleNode(basePath + "/ServiceTypeId", namespaceManager);
            XmlNode ns_DeliveryInstructions = xdoc.SelectSingleNode(basePath + "/DeliveryInstructions", namespaceManager);
            XmlNode ns_ShipDate = xdoc.SelectSingleNode(basePath + "/ShipDate", namespaceManager);
            XmlNodeList ns_SenderParty = xdoc.SelectNodes(basePath + "/SenderParty", namespaceManager);
            XmlNode ns_SenderTrackingNumber = xdoc.SelectSingleNode(basePath + "/SenderTrackingNumber", namespaceManager);
            XmlNode ns_PackageCount = xdoc.SelectSingleNode(basePath + "/PackageCount", namespaceManager);
            XmlNode ns_TotalWeight = xdoc.SelectSingleNode(basePath + "/TotalWeight", namespaceManager);
            XmlNode ns_TotalVolume = xdoc.SelectSingleNode(basePath + "/TotalVolume", namespaceManager);
            XmlNode ns_QuotedPrice = xdoc.SelectSingleNode(basePath + "/QuotedPrice", namespaceManager);
            XmlNode ns_SettledPrice = xdoc.SelectSingleNode(basePath + "/SettledPrice", namespaceManager);

            XmlNodeList ns_DeliveryLeg = xdoc.SelectNodes(basePath + string.Format("/{0}:DeliveryLeg", ensUtil.NAMESPACE_DELIVERY), namespaceManager);

            if (ns_CaltevexIdentifier != null)
            {
                delivery.caltevexIdentifierField = ns_CaltevexIdentifier.InnerText;
            }

            if (ns_DeliveryType != null)
            {
                delivery.deliveryTypeField = ns_DeliveryType.InnerText;
            }
            else
            {
                throw new ArgumentException("Delivery - DeliveryType not specified");
            }

            if (ns_SpecialOrder != null)
            {
                delivery.specialOrderField = ns_SpecialOrder.InnerText;
            }

            if (ns_CaltevexTrackingNumber != null)
            {
                delivery.caltevexTrackingNumberField = ns_CaltevexTrackingNumber.InnerText;
            }

            if (ns_ServiceTypeId != null)
            {
                delivery.serviceTypeIdField = ns_ServiceTypeId.InnerText;
            }

            if (ns_DeliveryInstructions != null)
            {
                delivery.deliveryInstructionsField = ns_DeliveryInstructions.InnerText;
            }

            if (ns_ShipDate != null)
            {
                delivery.shipDateField = DateTime.Parse(ns_ShipDate.InnerText);
            }

            if (ns_SenderParty != null && ns_SenderParty.Count > 0)
            {
                delivery.senderPartyField = new party[ns_SenderParty.Count];

                for (int i = 0; i < ns_SenderParty.Count; i++)
                {
                    delivery.senderPartyField[i] = new party().Deserialize(ns_SenderParty[i].OuterXml, namespaceManager, ensUtil);
                }
            }

            if (ns_SenderTrackingNumber != null)
            {
                delivery.senderTrackingNumberField = ns_SenderTrackingNumber.InnerText;
            }

            if (ns_PackageCount != null)
            {
                delivery.packageCountField = ns_PackageCount.InnerText;
            }

            if (ns_TotalWeight != null)
            {
                delivery.totalWeightField = new measurement().Deserialize(ns_TotalWeight.OuterXml, namespaceManager, ensUtil);
            }

            if (ns_TotalVolume != null)
            {
                delivery.totalVolumeField = new measurement().Deserialize(ns_TotalVolume.OuterXml, namespaceManager, ensUtil);
            }

            if (ns_QuotedPrice != null)
            {
                delivery.quotedPriceField = Convert.ToDecimal(ns_QuotedPrice.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }

            if (ns_SettledPrice != null)
            {
                delivery.settledPriceField = Convert.ToDecimal(ns_SettledPrice.InnerText, System.Globalization.CultureInfo.InvariantCulture);
            }

            if (ns_DeliveryLeg != null && ns_DeliveryLeg.Count > 0)
            {
                delivery.DeliveryLeg = new DeliveryLeg[ns_DeliveryLeg.Count];

                for (int i = 0; i < ns_DeliveryLeg.Count; i++)
                {
                    delivery.DeliveryLeg[i] = new DeliveryLeg().Deserialize(ns_DeliveryLeg[i].OuterXml, namespaceManager, ensUtil);
                }
            }

            return delivery;
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlRoot(Namespace = "http://www.caltevex.com/schema/delivery/V1", IsNullable = false)]
    public class DeliveryLeg
    {
        private string caltevexIdentifierField;

        private string deliveryCaltevexIdentifierField;

        private origin legOriginField;

        private destination legDestinationField;

        private party legCarrierField;

        private party legBillingPartyField;

        private legType legTypeField;

        private bool legTypeFieldSpecified;

        private string caltevexTrackingNumberField;

        private artifactReference[] shipArtifactField;

        private dateTimeWindow pickUpTimeField;

        private dateTimeWindow deliveryTimeField;

        private measurement distanceField;

        private string signatureRequiredField;

        private string deliveryInstructionsField;

        private transportCharacteristics transportCharacteristicsField;

        private serviceType[] serviceField;

        private System.Xml.XmlElement[] anyField;

        private Package[] packageField;

        public string CaltevexIdentifier
        {
            get
            {
                return this.caltevexIdentifierField;
            }
            set
            {
                this.caltevexIdentifierField = value;
            }
        }

        public string DeliveryCaltevexIdentifier
        {
            get
            {
                return this.deliveryCaltevexIdentifierField;
            }
            set
            {
                this.deliveryCaltevexIdentifierField = value;
            }
        }

        public origin LegOrigin
        {
            get
            {
                return this.legOriginField;
            }
            set
            {
                this.legOriginField = value;
            }
        }

        public destination LegDestination
        {
            get
            {
                return this.legDestinationField;
            }
            set
            {
                this.legDestinationField = value;
            }
        }

        public party LegCarrier
        {
            get
            {
                return this.legCarrierField;
            }
            set
            {
                this.legCarrierField = value;
            }
        }

        public party LegBillingParty
        {
            get
            {
                return this.legBillingPartyField;
            }
            set
            {
                this.legBillingPartyField = value;
            }
        }

        public legType LegType
        {
            get
            {
                return this.legTypeField;
            }
            set
            {
                this.legTypeField = value;
            }
        }

        [XmlIgnore()]
        public bool LegTypeSpecified
        {
            get
            {
                return this.legTypeFieldSpecified;
            }
            set
            {
                this.legTypeFieldSpecified = value;
            }
        }

        public string CaltevexTrackingNumber
        {
            get
            {
                return this.caltevexTrackingNumberField;
            }
            set
            {
                this.caltevexTrackingNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("ShipArtifact")]
        public artifactReference[] ShipArtifact
        {
            get
            {
                return this.shipArtifactField;
            }
            set
            {
                this.shipArtifactField = value;
            }
        }

        public dateTimeWindow PickUpTime
        {
            get
            {
                return this.pickUpTimeField;
            }
            set
            {
                this.pickUpTimeField = value;
            }
        }

        public dateTimeWindow DeliveryTime
        {
            get
            {
                return this.deliveryTimeField;
            }
            set
            {
                this.deliveryTimeField = value;
            }
        }

        public measurement Distance
        {
            get
            {
                return this.distanceField;
            }
            set
            {
                this.distanceField = value;
            }
        }

        public string SignatureRequired
        {
            get
            {
                return this.signatureRequiredField;
            }
            set
            {
                this.signatureRequiredField = value;
            }
        }

        public string DeliveryInstructions
        {
            get
            {
                return this.deliveryInstructionsField;
            }
            set
            {
                this.deliveryInstructionsField = value;
            }
        }

        public transportCharacteristics TransportCharacteristics
        {
            get
            {
                return this.transportCharacteristicsField;
            }
            set
            {
                this.transportCharacteristicsField = value;
            }
        }

        [XmlElement("Service")]
        public serviceType[] Service
        {
            get
            {
                return this.serviceField;
            }
            set
            {
                this.serviceField = value;
            }
        }

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        [XmlElement("Package")]
        public Package[] Package
        {
            get
            {
                return this.packageField;
            }
            set
            {
                this.packageField = value;
            }
        }

        public DeliveryLeg Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
        {
            XmlDocument xdoc = null;
            string basePath = "/";
            try
            {
                xdoc = ensUtil.GetXmlDocument(xml);
                basePath = "/" + xdoc.DocumentElement.Name;
            }
            catch (Exception)
            {
                throw;
            }

            DeliveryLeg deliveryLeg = new DeliveryLeg();

            XmlNode ns_CaltevexIdentifier = xdoc.SelectSingleNode(basePath + "/CaltevexIdentifier", namespaceManager);
            XmlNode ns_DeliveryCaltevexIdentifier = xdoc.SelectSingleNode(basePath + "/DeliveryCaltevexIdentifier", namespaceManager);
            XmlNode ns_LegOrigin = xdoc.SelectSingleNode(basePath + "/LegOrigin", namespaceManager);
            XmlNode ns_LegDestination = xdoc.SelectSingleNode(basePath + "/LegDestination", namespaceManager);
            XmlNode ns_LegCarrier = xdoc.SelectSingleNode(basePath + "/LegCarrier", namespaceManager);
            XmlNode ns_LegBillingParty = xdoc.SelectSingleNode(basePath + "/LegBillingParty", namespaceManager);
            XmlNode ns_LegType = xdoc.SelectSingleNode(basePath + "/LegType", namespaceManager);
            XmlNode ns_CaltevexTrackingNumber = xdoc.SelectSingleNode(basePath + "/CaltevexTrackingNumber", namespaceManager);
            XmlNodeList ns_ShipArtifact = xdoc.SelectNodes(basePath + "/ShipArtifact", namespaceManager);
            XmlNode ns_PickUpTime = xdoc.SelectSingleNode(basePath + "/PickUpTime", namespaceManager);
            XmlNode ns_DeliveryTime = xdoc.SelectSingleNode(basePath + "/DeliveryTime", namespaceManager);
            XmlNode ns_Distance = xdoc.SelectSingleNode(basePath + "/Distance", namespaceManager);
            XmlNode ns_SignatureRequired = xdoc.SelectSingleNode(basePath + "/SignatureRequired", namespaceManager);
            XmlNode ns_DeliveryInstructions = xdoc.SelectSingleNode(basePath + "/DeliveryInstructions", namespaceManager);
            XmlNode ns_TransportCharacteristics = xdoc.SelectSingleNode(basePath + "/TransportCharacteristics", namespaceManager);
            XmlNodeList ns_Service = xdoc.SelectNodes(basePath + "/Service", namespaceManager);

            XmlNodeList ns_Package = xdoc.SelectNodes(basePath + string.Format("/{0}:Package", ensUtil.NAMESPACE_DELIVERY), namespaceManager);

            if (ns_CaltevexIdentifier != null)
            {
                deliveryLeg.CaltevexIdentifier = ns_CaltevexIdentifier.InnerText;
            }

            if (ns_DeliveryCaltevexIdentifier != null)
            {
                deliveryLeg.DeliveryCaltevexIdentifier = ns_DeliveryCaltevexIdentifier.InnerText;
            }

            if (ns_LegOrigin != null)
            {
                deliveryLeg.LegOrigin = new origin().Deserialize(ns_LegOrigin.OuterXml, namespaceManager, ensUtil);
            }
            else
            {
                throw new ArgumentException("DeliveryLeg - LegOrigin not specified");
            }

            if (ns_LegDestination != null)
            {
                deliveryLeg.LegDestination = new destination().Deserialize(ns_LegDestination.OuterXml, namespaceManager, ensUtil);
            }
            else
            {
                throw new ArgumentException("DeliveryLeg - LegDestination not specified");
            }

            if (ns_LegCarrier != null)
            {
                deliveryLeg.LegCarrier = new party().Deserialize(ns_LegCarrier.OuterXml, namespaceManager, ensUtil);
            }
            else
            {
                throw new ArgumentException("DeliveryLeg - LegCarrier not specified");
            }

            if (ns_LegBillingParty != null)
            {
                deliveryLeg.LegBillingParty = new party().Deserialize(ns_LegBillingParty.OuterXml, namespaceManager, ensUtil);
            }

            if (ns_LegType != null)
            {
                deliveryLeg.LegType = ensUtil.GetLegTypeFromString(ns_LegType.InnerText);
                deliveryLeg.LegTypeSpecified = true;
            }

            if (ns_CaltevexTrackingNumber != null)
            {
                deliveryLeg.CaltevexTrackingNumber = ns_CaltevexTrackingNumber.InnerText;
            }

            if (ns_ShipArtifact != null && ns_ShipArtifact.Count > 0)
            {
                deliveryLeg.ShipArtifact = new artifactReference[ns_ShipArtifact.Count];

                for (int i = 0; i < ns_ShipArtifact.Count; i++)
                {
                    deliveryLeg.ShipArtifact[i] = new artifactReference().Deserialize(ns_ShipArtifact[i].OuterXml, namespaceManager, ensUtil);
                }
            }

            if (ns_PickUpTime != null)
            {
                deliveryLeg.PickUpTime = new dateTimeWindow().Deserialize(ns_PickUpTime.OuterXml, namespaceManager, ensUtil);
            }

            if (ns_DeliveryTime != null)
            {
                deliveryLeg.DeliveryTime = new dateTimeWindow().Deserialize(ns_DeliveryTime.OuterXml, namespaceManager, ensUtil);
            }

            if (ns_Distance != null)
            {
                deliveryLeg.Distance = new measurement().Deserialize(ns_Distance.OuterXml, namespaceManager, ensUtil);
            }

            if (ns_SignatureRequired != null)
            {
                deliveryLeg.SignatureRequired = ns_SignatureRequired.InnerText;
            }

            if (ns_DeliveryInstructions != null)
            {
                deliveryLeg.DeliveryInstructions = ns_DeliveryInstructions.InnerText;
            }

            if (ns_TransportCharacteristics != null)
            {
                deliveryLeg.TransportCharacteristics = new transportCharacteristics().Deserialize(ns_TransportCharacteristics.OuterXml, namespaceManager, ensUtil);
            }

            if (ns_Service != null && ns_Service.Count > 0)
            {
                deliveryLeg.Service = new serviceType[ns_Service.Count];

                for (int i = 0; i < ns_Service.Count; i++)
                {
                    deliveryLeg.Service[i] = new serviceType().Deserialize(ns_Service[i].OuterXml, namespaceManager, ensUtil);
                }
            }

            if (ns_Package != null && ns_Package.Count > 0)
            {
                deliveryLeg.Package = new Package[ns_Package.Count];

                for (int i = 0; i < ns_Package.Count; i++)
                {
                    deliveryLeg.Package[i] = new Package().Deserialize(ns_Package[i].OuterXml, namespaceManager, ensUtil);
                }
            }

            return deliveryLeg;
        }
    }

    [Serializable()]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlRoot(Namespace = "http://www.caltevex.com/schema/delivery/V1", IsNullable = false)]
    public class Package
    {

        private string caltevexIdentifierField;

        private string deliveryLegCaltevexIdentifierField;

        private packageIdentifier[] packageIdentifierField;

        private string productDescriptionField;

        private packageCharacteristics packageCharacteristicsField;

        private string quantityField;

        private string productNameField;

        private System.Xml.XmlElement[] anyField;

        public string CaltevexIdentifier
        {
            get
            {
                return this.caltevexIdentifierField;
            }
            set
            {
                this.caltevexIdentifierField = value;
            }
        }

        public string DeliveryLegCaltevexIdentifier
        {
            get
            {
                return this.deliveryLegCaltevexIdentifierField;
            }
            set
            {
                this.deliveryLegCaltevexIdentifierField = value;
            }
        }

        [XmlElement("PackageIdentifier")]
        public packageIdentifier[] PackageIdentifier
        {
            get
            {
                return this.packageIdentifierField;
            }
            set
            {
                this.packageIdentifierField = value;
            }
        }

        public string ProductDescription
        {
            get
            {
                return this.productDescriptionField;
            }
            set
            {
                this.productDescriptionField = value;
            }
        }

        public packageCharacteristics PackageCharacteristics
        {
            get
            {
                return this.packageCharacteristicsField;
            }
            set
            {
                this.packageCharacteristicsField = value;
            }
        }

        [XmlElement(DataType = "integer")]
        public string Quantity
        {
            get
            {
                return this.quantityField;
            }
            set
            {
                this.quantityField = value;
            }
        }

        public string ProductName
        {
            get
            {
                return this.productNameField;
            }
            set
            {
                this.productNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }

        public Package Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
        {
            XmlDocument xdoc = null;
            string basePath = "/";
            try
            {
                xdoc = ensUtil.GetXmlDocument(xml);
                basePath = "/" + xdoc.DocumentElement.Name;
            }
            catch (Exception)
            {
                throw;
            }

            Package package = new Package();

            XmlNode ns_CaltevexIdentifier = xdoc.SelectSingleNode(basePath + "/CaltevexIdentifier", namespaceManager);
            XmlNode ns_DeliveryLegCaltevexIdentifier = xdoc.SelectSingleNode(basePath + "/DeliveryLegCaltevexIdentifier", namespaceManager);
            XmlNodeList ns_PackageIdentifier = xdoc.SelectNodes(basePath + "/PackageIdentifier", namespaceManager);
            XmlNode ns_ProductDescription = xdoc.SelectSingleNode(basePath + "/ProductDescription", namespaceManager);
            XmlNode ns_PackageCharacteristics = xdoc.SelectSingleNode(basePath + "/PackageCharacteristics", namespaceManager);
            XmlNode ns_Quantity = xdoc.SelectSingleNode(basePath + "/Quantity", namespaceManager);
            XmlNode ns_ProductName = xdoc.SelectSingleNode(basePath + "/ProductName", namespaceManager);

            if (ns_CaltevexIdentifier != null)
            {
                package.CaltevexIdentifier = ns_CaltevexIdentifier.InnerText;
            }

            if (ns_DeliveryLegCaltevexIdentifier != null)
            {
                package.DeliveryLegCaltevexIdentifier = ns_DeliveryLegCaltevexIdentifier.InnerText;
            }

            if (ns_PackageIdentifier != null && ns_PackageIdentifier.Count > 0)
            {
                package.PackageIdentifier = new packageIdentifier[ns_PackageIdentifier.Count];

                for (int i = 0; i < ns_PackageIdentifier.Count; i++)
                {
                    package.PackageIdentifier[i] = new packageIdentifier().Deserialize(ns_PackageIdentifier[i].OuterXml, namespaceManager, ensUtil);
                }
            }

            if (ns_ProductDescription != null)
            {
                package.ProductDescription = ns_ProductDescription.InnerText;
            }

            if (ns_PackageCharacteristics != null)
            {
                package.PackageCharacteristics = new packageCharacteristics().Deserialize(ns_PackageCharacteristics.OuterXml, namespaceManager, ensUtil);
            }

            if (ns_Quantity != null)
            {
                package.Quantity = ns_Quantity.InnerText;
            }

            if (ns_ProductName != null)
            {
                package.ProductName = ns_ProductName.InnerText;
            }

            return package;
        }
    }

    [Serializable()]
    public class measurementValue : System.Xml.Serialization.IXmlSerializable
    {

        private unitOfMeasure uomField;

        private string valueField;

        private object rangeMinField;

        private object rangeMaxField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public unitOfMeasure UOM
        {
            get
            {
                return this.uomField;
            }
            set
            {
                this.uomField = value;
            }
        }

        [XmlElement(DataType = "integer")]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public object RangeMin
        {
            get
            {
                return this.rangeMinField;
            }
            set
            {
                this.rangeMinField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public object RangeMax
        {
            get
            {
                return this.rangeMaxField;
            }
            set
            {
                this.rangeMaxField = value;
            }
        }

        #region IXmlSerializable Members
        System.Xml.Schema.XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema()
        {
            return null;
        }

        void System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
        {
            this.uomField = new CaltevexUtilities().GetUnitOfMeasureFromString(reader.GetAttribute("UOM"));
            this.valueField = reader.ReadElementContentAsString();
        }

        void System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("UOM", this.uomField.ToString());
            writer.WriteString(this.valueField);
        }
        #endregion
    }
}
