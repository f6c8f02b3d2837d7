/*
 * Binds the order parser to payments: ElriRiaWebOrder is GWOBase with nothing added, and
 * ElriRiaPayments hides base members with new. Its Assign and Configure both work on its own
 * weborder instance, so Configure acts on the order that Assign parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq; // IEnumerable.Count()

namespace ValleRio
{
    public class ElriRiaWebOrder : GWOBase
    {
        public ElriRiaWebOrder() { }
    }

    public class ElriRiaPayments: GWOPaymentBase
    {
        internal new ElriRiaWebOrder weborder = new ElriRiaWebOrder();

        /// <summary>
        /// These read the parsed billing address, so they throw until Assign has parsed an order.
        /// </summary>
        public new string EmailAddress { get { return weborder.EmailAddress; } }
        public new string FullName { get { return weborder.FullName; } }
        public new string PhoneNumber { get { return weborder.PhoneNumber; } }

        public new bool Assign(string sOrderXML, bool bMatchCustomer)
        {
            return weborder.Assign(sOrderXML, bMatchCustomer);
        }

        public new bool Configure(decimal shippingCharge, TXNType transactionType, string refundReasonCode)
        {
            // Defaults to no tender data and matching by ID.
            return Configure(weborder, shippingCharge, transactionType, refundReasonCode, null, TenderMatchMethod.ByID);
        }
        public new bool Configure(decimal shippingCharge, TXNType transactionType, string refundReasonCode, Dictionary<string, decimal> tenderData, TenderMatchMethod matchMethod)
        {
            return Configure(weborder, shippingCharge, transactionType, refundReasonCode, tenderData, matchMethod);
        }

    }




}
