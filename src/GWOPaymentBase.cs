/*
 * Sets up a web order for a payment transaction. It sets the type, refund reason and shipping
 * charge first, then assigns each requested amount to the order's tender with that ID. A null
 * tender map stops after those fields. An unknown ID is reported and gives false. The header
 * fields and any tenders already handled keep their new values. If two tenders share an ID, the
 * first one is used.
 */
using System.Collections.Generic;
using System.Linq; // FirstOrDefault()

namespace ValleRio
{
    public class GWOPaymentBase
    {
        public bool Configure(GWOBase weborder, decimal shippingCharge, TXNType transactionType, string refundReasonCode, Dictionary<string, decimal> tenderData, TenderMatchMethod matchMethod)
        {
            weborder.TransactionType = transactionType;
            weborder.RefundReasonCode = refundReasonCode;
            weborder.TotalShipping = shippingCharge;
            if (tenderData == null) return true;

            foreach (KeyValuePair<string, decimal> tenderAmount in tenderData)
            {
                Tender tender = weborder.Tenders.FirstOrDefault(t => t.ID == tenderAmount.Key); // TenderMatchMethod.ByID
                if (tender == null)
                {
                    GWOGlobal.error("No tender of the order has the ID " + tenderAmount.Key, "GWO Error");
                    return false;
                }
                tender.Amount = tenderAmount.Value;
            }
            return true;
        }
    }
}
