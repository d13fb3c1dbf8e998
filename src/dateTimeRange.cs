using System;
using System.Xml;

namespace com.lordevan.Rows
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class dateTimeRange
    {

        private System.DateTime dateTimeFromField;

        private System.DateTime dateTimeToField;

        /// <summary>
        /// The timestamp the range starts on
        /// </summary>
        public System.DateTime DateTimeFrom
        {
            get
            {
                return this.dateTimeFromField;
            }
            set
            {
                this.dateTimeFromField = value;
            }
        }

        /// <summary>
        /// The timestamp the range ends on
        /// </summary>
        public System.DateTime DateTimeTo
        {
            get
            {
                return this.dateTimeToField;
            }
            set
            {
                this.dateTimeToField = value;
            }
        }

        #region "Methods"


        public dateTimeRange Deserialize(string xml, XmlNamespaceManager namespaceManager, CaltevexUtilities ensUtil)
        {
            XmlDocument doc = null;
            string basePath = "/";

            try
            {
                doc = ensUtil.GetXmlDocument(xml);

                basePath = "/" + doc.DocumentElement.Name;
            }
            catch (Exception)
            {

                throw;
            }

            dateTimeRange newDateTimeRange = new dateTimeRange();

            XmlNode dateTimeFromNode = doc.SelectSingleNode(basePath + "/DateTimeFrom", namespaceManager);
            XmlNode dateTimeToNode = doc.SelectSingleNode(basePath + "/DateTimeTo", namespaceManager);

            DataAccess da = new DataAccess();
            var bias = int.Parse(da.DEPRECATED_FetchGenericRecordsetSP("spGetTZBias", null, ADODB.LockTypeEnum.adLockBatchOptimistic).Fields["TZBias"].Value.ToString());

            if (dateTimeFromNode != null)
            {
                newDateTimeRange.DateTimeFrom = DateTime.Parse(dateTimeFromNode.InnerText).ToUniversalTime().AddMinutes(bias);
            }

            if (dateTimeToNode != null)
            {
                newDateTimeRange.DateTimeTo = DateTime.Parse(dateTimeToNode.InnerText).ToUniversalTime().AddMinutes(bias);
            }

            return newDateTimeRange;
        }
        #endregion
    }
}
