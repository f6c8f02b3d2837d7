/*
 * Wraps a tender's XML element. ID and Amount are read from its attributes on every access, and
 * setting Amount writes back into the element, so the change shows up in the order document.
 * loadAttributesFromXML flattens the element's attributes, plus those of an attached
 * TransactionData node, into one decrypted map.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace ValleRio
{
    public class Tender
    {
        public XmlNode element;
        public XmlNode TransactionDataNode = null;
        /// <summary>
        /// Keys ignore case, so a lookup of "Expiration" finds the expiration attribute.
        /// </summary>
        public Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Tender(XmlNode element)
        {
            this.element = element;
        }

        public string ID
        {
            get { return XMLUtils.XMLAttribAsStringLiteral(element, "id"); }
        }

        public decimal Amount
        {
            get { return Convert.ToDecimal(XMLUtils.XMLAttribAsStringLiteral(element, "amount")); }
            set { XMLUtils.setAttribute(element, "amount", value.ToString()); }
        }

        // the tender's attributes and those of its TransactionData, with the store's encrypted values decrypted
        public void loadAttributesFromXML(GWOBase weborder)
        {
            // The tender element is read before TransactionData, so when both carry an attribute
            // of the same name, the TransactionData value wins.
            foreach (XmlNode node in new XmlNode[] { element, TransactionDataNode })
            {
                // TransactionDataNode stays null unless one has been attached, and then only the
                // tender's own attributes are read.
                if (node == null) continue;
                foreach (XmlAttribute attribute in node.Attributes)
                    Attributes[attribute.Name] = weborder.decryptString(attribute.Value);
            }
        }

        public override string ToString()
        {
            return ID;
        }
    }
}
