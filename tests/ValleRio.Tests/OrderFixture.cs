/*
 * Builds the order XML the tests parse, with the card number and expiration encrypted so that the
 * library has values to decrypt. Xml() splices Encrypt's output into the CreditCard attributes.
 * StandardError lets a test read what a call reports on standard error.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ValleRio.Tests
{
    // A small order, its card values encrypted the way the store does it (key: the reference number).
    static class OrderFixture
    {
        public const string CardNumber = "4111111111111111";
        public const string Expiration = "12/28"; // shorter than one block

        /// <summary>
        /// A non-null cardNumber goes into the number attribute exactly as given, unencrypted,
        /// which lets a test supply a tagged value that fails to decode.
        /// </summary>
        public static string Xml(string cardNumber = null)
        {
            return @"<Order id='Web2026121000042' taxsystem='1' domain='shop.example.com' amazonorderid='114-1'>
  <NumericTime>1796731200</NumericTime>
  <Options><Option name='taxmodule'>NSCByProvider</Option><Option name='edition'>HQ</Option></Options>
  <AddressInfo type='BILL'><Name><First>Ada</First><Last>Moreno</Last></Name><Address1>12 Harbour Road</Address1>
    <City>Portland</City><State>OR</State><Zip>97201</Zip><Phone>503 555 0142</Phone><Email>ada@example.com</Email></AddressInfo>
  <AddressInfo type='SHIP'><Name><First>Leo</First><Last>Moreno</Last></Name><Address1>88 Cedar Lane</Address1>
    <City>Salem</City><State>OR</State><Zip>97301</Zip><Phone>503 555 0199</Phone><Email>leo@example.com</Email></AddressInfo>
  <Comments WindowTitle='Gift'>Happy birthday!</Comments>
  <Comments WindowTitle='Delivery'>Back door.</Comments>
  <Item><Code>SKU-1</Code><Description>Tile</Description><Quantity>2</Quantity><Unit-Price>7.50</Unit-Price></Item>
  <Item><Code>SKU-2</Code><Description>Grout</Description><Quantity>1</Quantity><Unit-Price>12.50</Unit-Price></Item>
  <CreditCard id='CC-1' itemfiltervalue='7' amount='29.65' number='" + (cardNumber ?? Encrypt(CardNumber)) + @"' expiration='" + Encrypt(Expiration) + @"'/>
  <TransactionData itemfiltervalue='7' authcode='A1B2C3'/>
  <Tender id='GC-1' amount='5.00'/>
  <Total><Line type='Subtotal'>27.50</Line><Line type='Shipping'>4.95</Line><Line type='Tax'>2.20</Line><Line type='Total'>34.65</Line></Total>
  <Shipping>UPS Ground</Shipping>
</Order>";
        }

        static string Encrypt(string plain)
        {
            using (Aes aes = Aes.Create())
            {
                // The 13-character reference number, padded with zero bytes to 24, gives a 24-byte
                // key, so the cipher is AES-192.
                aes.Key = Encoding.ASCII.GetBytes("2026121000042".PadRight(24, '\0'));
                aes.IV = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");
                // Zero padding fills only a partial last block: the 5-byte expiration grows to 16
                // bytes, while the 16-byte card number gets no extra block.
                aes.Padding = PaddingMode.Zeros;
                byte[] bytes = Encoding.ASCII.GetBytes(plain);
                // Each 16-byte cipher block comes out as 24 base64 characters after the tag.
                return Consts.TAG_ENCRYPTED + Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        // runs the action with standard error captured, and returns what it wrote there
        public static string StandardError(Action action)
        {
            TextWriter standardError = Console.Error;
            StringWriter captured = new StringWriter();
            // Console.Error is process-wide, so the previous writer is restored in finally even if
            // the action throws.
            Console.SetError(captured);
            try { action(); }
            finally { Console.SetError(standardError); }
            return captured.ToString();
        }
    }
}
