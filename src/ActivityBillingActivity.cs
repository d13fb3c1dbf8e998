using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ActivityBillingActivity
    {

        private string carrierCodeField;

        private artifactReference[] shipArtifactField;

        private string caltevexTrackingNumberField;

        private string participantTrackingNumberField;

        private string additionalTextField;

        private billingContext contextField;

        private string reasonField;

        private string valueField;

        private billingCode codeField;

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

        public billingContext Context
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

        public billingCode Code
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
    }
}
