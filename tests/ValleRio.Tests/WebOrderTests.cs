/*
 * Checks what ElriRiaWebOrder.Assign reads from the fixture order and how it handles malformed
 * XML, a second order assigned to the same object, and a tagged value that is not base64. It also
 * covers writing totals back, comparing ship-to with bill-to, phone matching and tender
 * decryption. Most tests start from Assigned, which fails at once if the fixture does not parse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace ValleRio.Tests
{
    /// <summary>
    /// Sharing a collection with PaymentsTests keeps tests that swap Console.Error or trace
    /// listeners from running at the same time.
    /// </summary>
    [Collection("standard error")]
    public class WebOrderTests
    {
        static ElriRiaWebOrder Assigned()
        {
            ElriRiaWebOrder order = new ElriRiaWebOrder();
            Assert.True(order.Assign(OrderFixture.Xml()));
            return order;
        }

        [Fact]
        public void Assign_ReadsHeaderOptionsAddressesCommentsItemsAndTotals()
        {
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            // The listener collects every trace line written during Assign, and finally removes it
            // so that it does not pick up output from other tests.
            Trace.Listeners.Add(listener);
            ElriRiaWebOrder order;
            try { order = Assigned(); }
            finally { Trace.Listeners.Remove(listener); }
            Assert.DoesNotContain("A1B2C3", log.ToString()); // the debug lines hold no payment data

            Assert.Equal("2026121000042", order.ReferenceNumber);
            Assert.Equal(42, order.orderNumber);
            // Converting to UTC makes the check independent of the machine's time zone.
            Assert.Equal(new DateTime(2026, 12, 8, 12, 0, 0, DateTimeKind.Utc), order.Date.ToUniversalTime());
            Assert.Equal(TaxationSystem.ManualSalesTax, order.TaxSystem);
            Assert.Equal("shop.example.com", order.SourceDomain);
            Assert.Equal("114-1", order.MarketPlaceOrderNo);
            Assert.Equal("NSCByProvider", order.taxModule);
            Assert.True(order.usingTaxCalculationService);
            Assert.True(order.isHQEdition);
            Assert.Equal("Ada Moreno", order.FullName);
            Assert.Equal("ada@example.com", order.EmailAddress);
            Assert.Equal("503 555 0142", order.PhoneNumber);
            Assert.Equal("Salem", order.ShippingAddress["City"]);
            // The test expects titles in upper case, so WindowTitle 'Gift' comes back as GIFT.
            Assert.Collection(order.Comments,
                c => Assert.Equal(("GIFT", "Happy birthday!"), (c.Title, c.Text)),
                c => Assert.Equal(("DELIVERY", "Back door."), (c.Title, c.Text)));
            Assert.Equal(new[] { "2 x SKU-1 @ 7.50", "1 x SKU-2 @ 12.50" }, order.Items.Select(i => i.ToString()));
            Assert.Equal("Grout", order.Items[1].Description);
            Assert.Equal(27.50m, order.OrderTotals["subtotal"]);
            Assert.Equal((34.65m, 2.20m, 4.95m, "UPS Ground"), (order.Total, order.TotalTax, order.TotalShipping, order.ShippingMethodName));
        }

        [Fact]
        public void Assign_OnMalformedXml_ReportsGwoErrorAndReturnsFalse()
        {
            bool assigned = true;
            string error = OrderFixture.StandardError(() => assigned = new ElriRiaWebOrder().Assign("not <xml"));

            Assert.False(assigned);
            // GWOGlobal.error writes "title: message", so the output starts with the GWO Error
            // title.
            Assert.StartsWith("GWO Error: Error processing WebOrder XML!", error);
        }

        [Fact]
        public void Assign_OfAnOrderWithoutShipToAndTotals_KeepsNoneOfThePreviousOrder()
        {
            ElriRiaWebOrder order = Assigned();
            XmlDocument next = new XmlDocument();
            next.LoadXml(OrderFixture.Xml());
            foreach (string path in new[] { "AddressInfo[@type='SHIP']", "Total" })
                next.DocumentElement.RemoveChild(next.DocumentElement.SelectSingleNode(path));
            Assert.True(order.Assign(next.OuterXml));

            // Reassigning the same object must clear the previous ship-to and totals, so the test
            // expects an empty city, no ship-to, and a Total getter that throws instead of
            // returning 34.65.
            Assert.Equal("", order.ShippingAddress["City"]);
            Assert.False(order.hasShippingAddress()); // no ship-to block: it ships to the billing address
            Assert.Throws<FormatException>(() => order.Total);
        }

        [Fact]
        public void SettingTotals_WritesThemBackIntoTheOrderXml()
        {
            ElriRiaWebOrder order = Assigned();
            order.Total = 40.10m;
            order.TotalTax = 3.15m;
            order.TotalShipping = 0m;

            string Line(string type) => order.OrderNode.SelectSingleNode("Total/Line[@type='" + type + "']").InnerText;
            // Decimals print with their scale, so 40.10m is written as "40.10" and 0m as "0"; the
            // untouched Subtotal line keeps "27.50".
            Assert.Equal(("40.10", "3.15", "0"), (Line("Total"), Line("Tax"), Line("Shipping")));
            Assert.Equal("27.50", Line("Subtotal"));
        }

        [Fact]
        public void HasShippingAddress_ComparesShipToWithBillTo_AndShipToTextEndsWithItsEmail()
        {
            ElriRiaWebOrder order = Assigned();

            Assert.True(order.hasShippingAddress());
            // The exact layout is pinned: CRLF line ends, and an empty line before the email.
            Assert.Equal("Leo Moreno\r\n88 Cedar Lane\r\nSalem\r\nOR 97301\r\n\r\nleo@example.com\r\n", order.formatAddressAsText(order.ShippingAddress));

            // The copy is a new dictionary, so false here shows that the addresses are compared by
            // content.
            order.ShippingAddress = new Dictionary<string, string>(order.BillingAddress);
            Assert.False(order.hasShippingAddress());
        }

        [Theory]
        [InlineData("555-123", "NONE AT ALL!")] // fewer than seven digits
        [InlineData("0555 1234", "%5%5%5%1%2%3%4")] // a leading 0 is dropped
        [InlineData("0044 20 7946 0958", "%0%7%9%4%6%0%9%5%8")] // a long number keeps its last nine digits
        public void PhoneNumberToFuzzyLikeMatch_Rules(string phoneNumber, string expected)
        {
            // No order is assigned, so the result depends only on the number passed in.
            Assert.Equal(expected, new ElriRiaWebOrder().PhoneNumberToFuzzyLikeMatch(phoneNumber));
        }

        [Fact]
        public void Assign_DecryptsTenderValuesWithTheReferenceNumber()
        {
            ElriRiaWebOrder order = Assigned();

            Tender card = order.Tenders[0];
            Assert.Equal(("CC-1", 29.65m), (card.ID, card.Amount));
            Assert.Equal(OrderFixture.CardNumber, card.Attributes["number"]);
            // The lower-case attribute is found under "Expiration" through the ignore-case map. An
            // exact match with the 5-character value also shows that the zero padding was
            // stripped.
            Assert.Equal(OrderFixture.Expiration, card.Attributes["Expiration"]);
            // The auth code sits on the TransactionData element, so the test expects Assign to
            // attach that node to the card tender.
            Assert.Equal("A1B2C3", card.Attributes["authcode"]);
            Assert.Equal(("GC-1", 5.00m), (order.Tenders[1].ID, order.Tenders[1].Amount));
        }

        [Fact]
        public void Assign_OnTaggedValueThatIsNotBase64_Throws()
        {
            // xUnit's Throws needs the exact type, so Assign must throw a plain Exception here,
            // not return false as it does for malformed XML.
            Exception e = Assert.Throws<Exception>(() => new ElriRiaWebOrder().Assign(OrderFixture.Xml(Consts.TAG_ENCRYPTED + "not base64!")));
            Assert.Contains("not base64 encoded", e.Message);
        }
    }
}
