using System;
using System.Xml;
using System.Xml.Serialization;

namespace com.lordevan.Rows
{
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ActivityPackageActivity
    {
        private string carrierCodeField;

        private artifactReference[] shipArtifactField;

        private string caltevexTrackingNumberField;

        private string participantTrackingNumberField;

        private string additionalTextField;

        private packageContext contextField;

        private string reasonField;

        private nameAddress contextAddressField;

        private packageType typeField;

        private packageCode codeField;

        private packageCondition conditionField;

        private string quantityField;

        public string CarrierCode
        {
            get
            {
                return this.carrierCodeField;
            }
            set
            {
                this.carrierCodeField = value;
            }
        }

        [XmlElement("ShipArtifact")]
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

        public string ParticipantTrackingNumber
        {
            get
            {
                return this.participantTrackingNumberField;
            }
            set
            {
                this.participantTrackingNumberField = value;
            }
        }

        public string AdditionalText
        {
            get
            {
                return this.additionalTextField;
            }
            set
            {
                this.additionalTextField = value;
            }
        }

        public packageContext Context
        {
            get
            {
                return this.contextField;
            }
            set
            {
                this.contextField = value;
            }
        }

        public string Reason
        {
            get
            {
                return this.reasonField;
            }
            set
            {
                this.reasonField = value;
            }
        }

        public nameAddress ContextAddress
        {
            get
            {
                return this.contextAddressField;
            }
            set
            {
                this.contextAddressField = value;
            }
        }

        public packageType Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        public packageCode Code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        public packageCondition Condition
        {
            get
            {
                return this.conditionField;
            }
            set
            {
                this.conditionField = value;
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
    }
}
