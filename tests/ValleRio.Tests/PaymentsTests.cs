/*
 * Checks ElriRiaPayments.Configure on the fixture order: a refund with known tender IDs updates
 * the order and its XML, and an unknown ID is reported on standard error with false returned.
 */
using System.Collections.Generic;
using Xunit;

namespace ValleRio.Tests
{
    /// <summary>
    /// The collection keeps these tests from running alongside others that swap Console.Error.
    /// </summary>
    [Collection("standard error")]
    public class PaymentsTests
    {
        static ElriRiaPayments Assigned()
        {
            ElriRiaPayments payments = new ElriRiaPayments();
            Assert.True(payments.Assign(OrderFixture.Xml(), false));
            return payments;
        }

        [Fact]
        public void Configure_SetsTheRefundShippingAndTenderAmounts()
        {
            ElriRiaPayments payments = Assigned();
            // GC-1 is listed first but is the order's second tender, so the amounts land by ID,
            // not by position.
            Dictionary<string, decimal> tenders = new Dictionary<string, decimal> { { "GC-1", 2.50m }, { "CC-1", 10.00m } };

            Assert.True(payments.Configure(6.00m, TXNType.Refund, "DAMAGED", tenders, TenderMatchMethod.ByID));

            ElriRiaWebOrder order = payments.weborder;
            Assert.Equal((TXNType.Refund, "DAMAGED", 6.00m), (order.TransactionType, order.RefundReasonCode, order.TotalShipping));
            // Setting TotalShipping also rewrites the Shipping line in the order XML.
            Assert.Equal("6.00", order.OrderNode.SelectSingleNode("Total/Line[@type='Shipping']").InnerText);
            Assert.Equal((10.00m, 2.50m), (order.Tenders[0].Amount, order.Tenders[1].Amount));
        }

        [Fact]
        public void Configure_WithAnIdNoTenderHas_ReportsItAndReturnsFalse()
        {
            ElriRiaPayments payments = Assigned();
            bool configured = true;
            // The error comes through GWOGlobal.error, so it appears on the captured standard
            // error.
            string error = OrderFixture.StandardError(() => configured = payments.Configure(
                6.00m, TXNType.Refund, "DAMAGED", new Dictionary<string, decimal> { { "XX-9", 1.00m } }, TenderMatchMethod.ByID));

            Assert.False(configured);
            Assert.Contains("GWO Error", error);
            Assert.Contains("XX-9", error);
        }
    }
}
