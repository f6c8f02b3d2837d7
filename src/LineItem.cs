/*
 * Holds one order item read from the Code, Description, Quantity and Unit-Price children of an
 * Item element, and renders it as "quantity x code @ price".
 */
using System;
using System.Xml;

namespace ValleRio
{
    public class LineItem
    {
        public string Code;
        public string Description;
        public double Quantity;
        public decimal Price;

        public void AssignFromXML(XmlNode itemNode)
        {
            Code = XMLUtils.getElementContent(XMLUtils.getFirstChildByName(itemNode, "Code"));
            Description = XMLUtils.getElementContent(XMLUtils.getFirstChildByName(itemNode, "Description"));
            Quantity = Convert.ToDouble(XMLUtils.getElementContent(XMLUtils.getFirstChildByName(itemNode, "Quantity")));
            // Price is a decimal and keeps its scale, so a Unit-Price of 7.50 with a Quantity of 2
            // renders as "2 x SKU-1 @ 7.50".
            Price = Convert.ToDecimal(XMLUtils.getElementContent(XMLUtils.getFirstChildByName(itemNode, "Unit-Price")));
        }

        public override string ToString()
        {
            return string.Format("{0} x {1} @ {2}", Quantity, Code, Price);
        }
    }
}
