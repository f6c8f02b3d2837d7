/*
 * Parses a web order XML document into an in-memory order: addresses, options, comments, line
 * items, totals and tenders. Assign drives the whole parse: it resets state, loads the XML into
 * the inherited document, then walks the root's children in a fixed order. It keeps references to
 * the totals XML nodes, so the Total, TotalTax and TotalShipping setters write back into the
 * document. Subclasses change item creation, customer matching and the address field map through
 * virtual methods. Encrypted values are decrypted with a key derived from ReferenceNumber, so
 * decryptString depends on Assign having set it. XMLUtils supplies the null-tolerant child lookups
 * and attribute reads used throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel; // ObservableCollection
using System.Linq; // IEnumerable.Count()
using System.Text;
using System.Security.Cryptography; // RijndaelManaged
using System.IO; // MemoryStream

using System.Xml;
using System.Text.RegularExpressions; // PhoneNumberToFuzzyLikeMatch(), for extracting nubmers only from phone number if matching doesn't find one

namespace ValleRio
{
    public class GWOBase : Foundation
    {
        static internal string CRLF = "\r\n";
        static internal string TAX_BY_ITEM = "RMSByItem";
        static internal string TAX_BY_PROVIDER = "NSCByProvider";

        public long orderNumber = 0;
        public string ReferenceNumber;
        public string SourceDomain { get; set; }
        public string MarketPlaceOrderNo { get; set; }
        public DateTime Date { get; set; }
        public TaxationSystem TaxSystem = TaxationSystem.Unknown;

        public ObservableCollection<Tender> Tenders = new ObservableCollection<Tender>();
        public ObservableCollection<OrderComment> Comments = new ObservableCollection<OrderComment>();
        public ObservableCollection<LineItem> Items = new ObservableCollection<LineItem>();
        protected XmlNode BillingAddressNode = null;
        protected XmlNode ShippingAddressNode = null;
        /// <summary>
        /// Assign replaces both address dictionaries with the case-sensitive ones that
        /// xmlAddressToDict builds, so key lookups after a parse must match the field names' case.
        /// </summary>
        public Dictionary<string, string> BillingAddress = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> ShippingAddress = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        protected string DBCustomerMatchingField = null;
        protected string MatchingFieldValue = null;
        protected XmlDocument TableXML = null;
        public Dictionary<string, string> tableXmlProperties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        protected Dictionary<string, Double> ItemQuantityHashTable = new Dictionary<string, double>();


        /// <summary>
        /// Reads and writes the TOTAL Line node found by Assign. The getter throws FormatException
        /// when no such line exists, because an empty string is not a decimal. The setter also
        /// updates OrderTotals, whose case-insensitive keys make "total" hit the "TOTAL" entry that
        /// Assign stored. TotalTax and TotalShipping work the same way with the TAX and SHIPPING
        /// lines.
        /// </summary>
        public decimal Total
        {
            get { return Convert.ToDecimal(XMLUtils.getElementContent(TotalLine)); }
            set { this.OrderTotals["total"] = value; TotalLine.InnerText = value.ToString(); }
        }
        public decimal TotalTax
        {
            get { return Convert.ToDecimal(XMLUtils.getElementContent(TaxLine)); }
            set { this.OrderTotals["tax"] = value; TaxLine.InnerText = value.ToString(); }
        }
        public decimal TotalShipping
        {
            get { return Convert.ToDecimal(XMLUtils.getElementContent(ShippingLine)); }
            set { this.OrderTotals["shipping"] = value; ShippingLine.InnerText = value.ToString(); }
        }
        /// <summary>
        /// Empty string when the order has no top-level Shipping element.
        /// </summary>
        public string ShippingMethodName { get { return XMLUtils.getElementContent(ShippingMethod); } }

        /// <summary>
        /// These hold references into the loaded document, not copies, so writing InnerText through
        /// the totals setters changes the order XML itself.
        /// </summary>
        protected XmlNode ShippingMethod;
        protected XmlNode ShippingLine;
        protected XmlNode TotalLine;
        protected XmlNode TaxLine;

        public TXNType TransactionType;
        public string RefundReasonCode;

        protected Dictionary<string, string> orderOptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> reasonCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by each total Line's uppercased type attribute, e.g. TOTAL, TAX, SHIPPING, plus
        /// any other types the order lists.
        /// </summary>
        public Dictionary<string, Decimal> OrderTotals = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        public string taxModule = null;
        public bool usingTaxCalculationService = true;

        public XmlNode CreditCardNode = null;
        public XmlNode TenderNode = null;

        public string AccountNumber;

        /// <summary>
        /// Root element of the document that Assign loads; all parsing and XPath searches start
        /// here.
        /// </summary>
        public XmlNode OrderNode
        {
            get { return document.DocumentElement; }
        }

        /// <summary>
        /// Returns true as soon as any shipping field differs from the billing field of the same
        /// name, compared ignoring case, so "Main St" and "MAIN ST" count as equal. With identical
        /// blocks, or with no SHIP block, it returns false.
        /// </summary>
        public bool hasShippingAddress()
        {

            this.debug("hasShippingAddress?");
            if (ShippingAddressNode == null) return false; // no ship-to block: the order ships to the billing address
            foreach (KeyValuePair<string, string> field in ShippingAddress)
            {
                if (BillingAddress.ContainsKey(field.Key))
                {
                    if (String.Compare(field.Value, BillingAddress[field.Key], true) != 0)
                    {
                        this.debug("Shipping Address {0} node ({1}) does not match BillingAddress {2} ({3}) so we are SHIPPING TO AN ALTERNATE ADDRESS",
                            field.Key, field.Value, BillingAddress[field.Key], field.Key);
                        return true;
                    }
                    this.debug("Shipping Address {0} node ({1}) matches BillingAddress {2} ({3})",
                        field.Key, field.Value, BillingAddress[field.Key], field.Key);
                }
            }
            this.debug("YES! We are shipping to the billing address!");
            return false;
        }

        /// <summary>
        /// These throw KeyNotFoundException until Assign has filled BillingAddress; after a parse
        /// each of these keys exists, possibly as an empty string.
        /// </summary>
        public string LastName { get { return BillingAddress["LastName"].ToString(); } }
        public string CompanyName { get { return BillingAddress["Company"].ToString(); } }
        public string FullName { get { return BillingAddress["Name"].ToString(); } }
        public string EmailAddress { get { return BillingAddress["EmailAddress"].ToString(); } }
        public string Zip { get { return BillingAddress["Zip"].ToString(); } }
        public string PhoneNumber { get { return BillingAddress["PhoneNumber"].ToString(); } }



        #region Internal Methods ^^^^^^^

        /// <summary>
        /// Checks shape only and does not decode: the trimmed length must be a multiple of four,
        /// and only base64 characters may appear, with up to three '=' at the end.
        /// </summary>
        bool IsBase64String(string base64String)
        {
            base64String = base64String.Trim();
            return (base64String.Length % 4 == 0) &&
                   Regex.IsMatch(base64String, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
        }

        /// <summary>
        /// Values that do not start with Consts.TAG_ENCRYPTED, or are no longer than the tag, pass
        /// through unchanged. Otherwise the rest must be base64 and is AES-decrypted with the
        /// per-order key from NewRijndaelManaged. ReferenceNumber must therefore already be parsed,
        /// or the key is built from the value that reset stores.
        /// </summary>
        internal string decryptString(string cipherText)
        {
            int iNumChars = Consts.TAG_ENCRYPTED.Length;
            if (cipherText.Length <= iNumChars || cipherText.Substring(0, iNumChars) != Consts.TAG_ENCRYPTED)
            {
                return cipherText; // quick escape for non tagged values / values which are too small to be encrypted
            }
            // otherwise.. first strip out the tag..
            cipherText = cipherText.Substring(iNumChars);
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentNullException("cipherText");
            }

            if (!IsBase64String(cipherText))
            {
                throw new Exception("The cipherText input parameter is not base64 encoded");
            }

            string plaintext;
            RijndaelManaged rijndaelManaged = NewRijndaelManaged();

            // Create a decrytor to perform the stream transform.
            ICryptoTransform decryptor = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV);

            // Convert the base64 encoded string to a byte array.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            // Create the streams used for decryption.
            using (MemoryStream msDecrypt = new MemoryStream(cipherBytes))
            {
                // Reading through the CryptoStream decrypts block by block, and the StreamReader
                // decodes the resulting bytes as text.
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // Read the decrypted bytes from the decrypting stream and place them in a string.
                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }
            return plaintext.TrimEnd('\0'); // drop the zero bytes that padded the value to a whole block
        }

        /// <summary>
        /// The key bytes are the ReferenceNumber's ASCII bytes right-padded with zeros to 24,
        /// giving a 192-bit AES key in the default CBC mode. PadRight never shortens, so a
        /// reference of 25 to 31 characters, or over 32, yields a key length that Rijndael rejects.
        /// </summary>
        RijndaelManaged NewRijndaelManaged()
        {
            string salt = this.ReferenceNumber;
            byte[] saltBytes = Encoding.ASCII.GetBytes(salt.PadRight(24, '\0'));
            byte[] ivBytes = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");
            RijndaelManaged encryptor = new RijndaelManaged();

            // The default Rijndael values are equivalent to this AES implementation: CipherMode=CBC,PaddingMode=PKCS7 BlockSize = 128; 
            encryptor.BlockSize = 128;

            // The decryptor does not strip zero padding, which is why decryptString trims trailing
            // nulls; a plaintext that genuinely ends in a null character loses it.
            encryptor.Padding = PaddingMode.Zeros;

            encryptor.Key = saltBytes;
            // The IV is the same for every order and must be 16 bytes to match the 128-bit block
            // size.
            encryptor.IV = ivBytes;
            return encryptor;
        }

        #endregion // Internal Methods ^^^^^^^  

        #region UX Utility bools

        /// <summary>
        /// True when the edition option contains "HQ" anywhere, matched case-sensitively; a missing
        /// option gives "" and so false.
        /// </summary>
        public bool isHQEdition
        {
            get { return OrderOption("edition", "").IndexOf("HQ") > -1; }
        }

        #endregion // UX Utility bools


        #region Utility Functions

        // Utility Functions
        internal string getAddressElement(string[,] arrAddress, string sAddressFieldName)
        {
            // Maps the XML-style names Email and Address1 to the field names the address arrays
            // use, matching the renames in XMLToDBDict.
            if (sAddressFieldName == "Email") sAddressFieldName = "EmailAddress";
            else if (sAddressFieldName == "Address1") sAddressFieldName = "Address";

            int iNumElements = arrAddress.Length / 2; // it's a two dimensional array with a 'pseudokey' in index 0 and a value in index 1.
            // Linear scan that returns the first row whose key matches exactly; an unknown field
            // gives an empty string. A 5 by 2 array has Length 10, so 5 rows are checked.
            for (int i = 0; i < iNumElements; i++)
            {
                if (arrAddress[i, 0] == sAddressFieldName) return arrAddress[i, 1];
            }
            return String.Empty;
        }

        /// <summary>
        /// Builds CRLF-separated lines from Name through Country, skipping empty fields, then adds
        /// a blank line and the email address. A missing key or a null value throws inside the try,
        /// and the text built up to that point is returned instead.
        /// </summary>
        public string formatAddressAsText(Dictionary<string, string> address)
        {
            debug("formatAddressAsText begins");
            string strField = string.Empty;
            string sAddr = "";
            string[] addrFields = { "Name", "Company", "Address", "Address2", "City", "State", "Country" };
            try
            {
                foreach (string fieldName in addrFields)
                {
                    strField = address[fieldName];
                    if (strField.Length < 1) { continue; }
                    // Zip rides on the State line: State "TX" and Zip "78701" give "TX 78701"
                    // followed by CRLF, while an empty State drops the Zip too.
                    if (fieldName == "State") sAddr = sAddr + strField + " " + address["Zip"] + CRLF;
                    else sAddr = sAddr + strField + CRLF;
                }
                sAddr = sAddr + CRLF + address["EmailAddress"] + CRLF;
            }
            catch (Exception e)
            {
                debug("ERROR! Hit Exception during formatAddressAsText! {0}", e.Message);
            }
            return sAddr;
        }


        /// <summary>
        /// Turns a phone number into a T-SQL LIKE pattern: it keeps the digits, puts % before each,
        /// drops one leading zero, keeps only the last nine digits when ten or more remain, and
        /// gives up below seven digits. Example: "(555) 555-0100" gives digits 5555550100 and the
        /// pattern %5%5%5%5%5%5%0%1%0%0. That is 20 characters, over 19, so the last 18 remain:
        /// %5%5%5%5%5%0%1%0%0.
        /// </summary>
        internal string PhoneNumberToFuzzyLikeMatch(string PhoneNumber) {
            string like_query = "";

            Regex rgx = new Regex("[^0-9]");
            like_query = rgx.Replace(PhoneNumber, "");
		
            // put a % wildcard in front of each digit for a LIKE query in T-SQL
            for (int i = 0; i < like_query.Length; i += 2) like_query = like_query.Insert(i, "%");
		
            // drop a leading 0 digit
            if (like_query.Length > 3 && like_query[1].ToString() == "0") like_query = like_query.Remove(1, 2);
		
            // sometimes they add an 00x at the beginning.
            if (like_query.Length > 19)
                like_query = like_query.Substring(like_query.Length - 18);
		
            if (like_query.Length < 13) // REQUIRE AT LEAST PHONE AND AREA CODE: If they gave us a crap # then this will never match. definitely do not allow even a simple NNN match! 
			    return "NONE AT ALL!";
		
            return like_query;
        }

        #endregion // Utility Functions

        /// <summary>
        /// Option names compare ignoring case; an absent option yields defaultValue.
        /// </summary>
        public string OrderOption(string keyName, string defaultValue = "")
        {
            if (orderOptions.ContainsKey(keyName))
                return orderOptions[keyName];
            else
                return defaultValue;
        }

        /// <summary>
        /// Needs the order XML loaded first. Rebuilds the options from the children of the first
        /// Options element, reading every sibling after the first Option whatever its name. A later
        /// option with the same name overwrites an earlier one, and a missing name attribute stores
        /// under the empty key.
        /// </summary>
        public void reloadOrderOptions() {
            orderOptions.Clear(); // I guess when we call this, we want to pick up new options..
            XmlNode Options = XMLUtils.getFirstChildByName(OrderNode, "Options");
            if (Options != null)  Options = XMLUtils.getFirstChildByName(Options, "Option");
            while (Options != null) {
                orderOptions[XMLUtils.XMLAttribAsString(Options, "name", "").ToLower()] = XMLUtils.getElementContent(Options);
                Options = Options.NextSibling;
            }
        }

        /// <summary>
        /// Turns an n by 2 array into a case-sensitive dictionary; a repeated key keeps its last
        /// value.
        /// </summary>
        protected Dictionary<string, string> getAddressAsDictionary(string[,] addr)
        {
            Dictionary<string, string> resultAddr = new Dictionary<string, string>();
            int iNumAddressFields = addr.Length / 2;
            for (int i = 0; i < iNumAddressFields; i++)
                resultAddr[addr[i, 0]] = addr[i, 1];

            return resultAddr;
        }


        /// <summary>
        /// Factory that Assign calls once per Item element, so a subclass can return its own
        /// LineItem type.
        /// </summary>
        internal virtual LineItem createNewWebOrderItem()
        {
            return new LineItem();
        }

        /// <summary>
        /// Clears per-order state before a parse. Tenders, options and the address dictionaries are
        /// not cleared here; Assign clears or rebuilds them once the XML loads.
        /// </summary>
        public void reset()
        {
            this.TransactionType = TXNType.Sale;
            this.RefundReasonCode = "";
            this.Items.Clear();
            this.Comments.Clear();
            this.ItemQuantityHashTable.Clear();
            this.OrderTotals.Clear();
            this.taxModule = null;
            this.orderNumber = 0;
            this.SourceDomain = null;
            this.BillingAddressNode = this.ShippingAddressNode = null;
            this.ShippingLine = this.TotalLine = this.TaxLine = null;
            this.ReferenceNumber = "need to parse from xML!!!!!!!!!!!!!!!!!!";
        }


        #region parsing website xML order

        // convert this Unix timestamp to a .NET friendly date time
        DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // NumericTime holds seconds since the Unix epoch: 3600 becomes one hour past the epoch
            // in UTC, then shifted to the machine's local time zone.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }


        /// <summary>
        /// Parses one order. A load failure is reported through GWOGlobal.error and returns false,
        /// while later problems such as a short id, a non-numeric NumericTime or total, or a
        /// missing BILL block throw instead. Elements of each kind (AddressInfo, Comments, Item,
        /// total Line) must be adjacent siblings, because each walk stops at the first node with a
        /// different name.
        /// </summary>
        public bool Assign(string sOrderXML, bool bMatchCustomer = false)
        {
            this.reset();
            this.debug("Starting ElriRiaWebOrder->Assign...");
            // Runs after reset but before the XML is loaded, so an override sees cleared state,
            // not the new order.
            this.PostParseHook();

            //parse main XML
            debug("Processing Order XML ({0} characters)", sOrderXML.Length); // not its content: it holds payment data
            XmlNode Account = null; // holder used in parsing loop
            string MatchingField;
            XmlNode MatchingNode;

            XmlNode TotalBreakdown;
            XmlNodeList CC;

            try {
                debug("loading order xml");
                document.LoadXml(sOrderXML);
                debug("loaded order xml");
            }
            catch (Exception e0) {
                GWOGlobal.error("Error processing WebOrder XML! " + e0.Message, "GWO Error");
                return false;
            }

            this.Date = UnixTimeStampToDateTime( Convert.ToDouble(XMLUtils.getElementContent(XMLUtils.getFirstChildByName(OrderNode, "NumericTime"))));
            // The id attribute keeps its original case; an id missing entirely gives an empty
            // string, and the Substring calls below throw.
            this.ReferenceNumber = XMLUtils.XMLAttribAsStringLiteral(OrderNode, "id");
            this.TaxSystem = (TaxationSystem)XMLUtils.XMLAttribAsInt(OrderNode, "taxsystem", (int)TaxationSystem.ManualSalesTax);// default to manualSalesTax maintained in counterpoint's own off line database

            if (this.ReferenceNumber.Substring(0, 3) == "Web")
                this.ReferenceNumber = this.ReferenceNumber.Substring(3);

            // After an optional "Web" prefix is removed, everything from index 7 on must parse as
            // a long: "Web1234567890" becomes "1234567890", and characters 7 onward give 890.
            this.orderNumber = Convert.ToInt64(this.ReferenceNumber.Substring(7));

            this.SourceDomain = XMLUtils.XMLAttribAsStringLiteral(OrderNode, "domain");
            this.MarketPlaceOrderNo = XMLUtils.XMLAttribAsStringLiteral(OrderNode, "amazonorderid");

            if (OrderNode == null)
                throw new Exception("parseWebOrderXML returned NULL.. aborting!");

            // Options must be loaded before taxModule is read from them.
            reloadOrderOptions();

            taxModule = OrderOption("taxmodule", TAX_BY_ITEM);
            // The comparison is exact, so an option value that differs only in case leaves the
            // service off.
            usingTaxCalculationService = (taxModule == TAX_BY_PROVIDER);

            //-- xml api v2.1 no longer uses 'AccountInfo' as its customer node.
            this.debugGroup = "customer";
            Account = XMLUtils.getFirstChildByName(OrderNode, "AddressInfo");
            // The last BILL block and the last SHIP block win; type is compared uppercased, so
            // "bill" also matches.
            while (Account != null && Account.Name == "AddressInfo") {
                if (XMLUtils.XMLAttribAsString(Account, "type") == "BILL")
                    BillingAddressNode = Account;
                else if (XMLUtils.XMLAttribAsString(Account, "type") == "SHIP") {
                    ShippingAddressNode = Account;
                }
                Account = Account.NextSibling;
            }

            // addr parse here..
            BillingAddress = xmlAddressToDict(BillingAddressNode);
            // With no SHIP block the shipping dictionary still gets every field, all empty except
            // Name, which is a single space; hasShippingAddress ignores it because it checks
            // ShippingAddressNode first.
            ShippingAddress = xmlAddressToDict(ShippingAddressNode);

            //-- customer should be CREATED/UPDATED/FETCHED using the matching field..
            debug("Starting configureCustomer...");
            // userlocalfield names the customer field to match on, and userremotefield names the
            // BILL child whose text supplies the value. Both attribute reads dereference
            // BillingAddressNode, so an order without a BILL block throws here.
            DBCustomerMatchingField = XMLUtils.XMLAttribAsStringLiteral(BillingAddressNode, "userlocalfield");
            MatchingField = XMLUtils.XMLAttribAsStringLiteral(BillingAddressNode, "userremotefield");
            MatchingFieldValue = getChildNodeContent(BillingAddressNode, MatchingField);
            AccountNumber = getChildNodeContent(BillingAddressNode, "Account");

            // looks for the account number using the matching field name taken from the xml
            MatchingNode = XMLUtils.getFirstChildByName(BillingAddressNode, MatchingField);
            // Receives null when the named child is absent; the base implementation does nothing.
            PerformCustomerMatching(MatchingNode);

            //
            // parse order comments
            //
            debug("Reading comments from order XML");
            string sComment = null;
            XmlNode commentNode = XMLUtils.getFirstChildByName(this.OrderNode, "Comments");
            while (commentNode != null && commentNode.Name == "Comments")
            {
                sComment = XMLUtils.getElementContent(commentNode);
                // Comments of zero or one character are skipped; the window title passes through
                // XMLAttribAsString and so arrives uppercased.
                if (sComment.Length > 1)
                    this.Comments.Add(new OrderComment(XMLUtils.XMLAttribAsString(commentNode, "WindowTitle"), sComment));
                commentNode = commentNode.NextSibling;
            }
            debug("Read Order comments, number of comments in total is: {0}", this.Comments.Count());

            //
            // parse Order Items
            //
            debug("Reading Order Items..");
            XmlNode orderItem = XMLUtils.getFirstChildByName(this.OrderNode, "Item");
            LineItem item = null;
            while (orderItem != null && orderItem.Name == "Item")
            {
                item = this.createNewWebOrderItem();
                item.AssignFromXML(orderItem);
                debug("Read Order Item: {0}", item.ToString());
                Items.Add(item);
                orderItem = orderItem.NextSibling;
            }

            // Only the first direct CreditCard and Tender children are kept here; the tender loops
            // below find every one at any depth.
            CreditCardNode = XMLUtils.getFirstChildByName(OrderNode, "CreditCard");
            TenderNode = XMLUtils.getFirstChildByName(OrderNode, "Tender"); // for gift cards and other prepay tender types
            

            // Starts at the first Line under Total; a missing Total element makes this null, so
            // the loop does nothing and the totals nodes stay null.
            TotalBreakdown = XMLUtils.getFirstChildByName(XMLUtils.getFirstChildByName(OrderNode, "Total"), "Line");
            ShippingMethod = XMLUtils.getFirstChildByName(OrderNode, "Shipping");
            while (TotalBreakdown != null && TotalBreakdown.Name == "Line")
            {
                // Each Line must hold a decimal, or Convert.ToDecimal throws; a repeated type
                // overwrites the earlier amount and node.
                this.OrderTotals[XMLUtils.XMLAttribAsString(TotalBreakdown, "type")] = Convert.ToDecimal(XMLUtils.getElementContent(TotalBreakdown));

                string lineType = XMLUtils.XMLAttribAsString(TotalBreakdown, "type");
                if (lineType == "SHIPPING")
                    this.ShippingLine = TotalBreakdown;
                else if (lineType == "TOTAL")
                    this.TotalLine = TotalBreakdown;
                else if (lineType == "TAX")
                    this.TaxLine = TotalBreakdown;

                TotalBreakdown = TotalBreakdown.NextSibling;
            }
            popDebugGroup(); // customer
            //
            // Handle tender parsing...
            //
            this.debugGroup = "tenders";
            // Cleared here because reset leaves the tender list alone.
            this.Tenders.Clear();
            //-- find all of the credit card transaction elements in the XML.
            CC = OrderNode.SelectNodes("//CreditCard");
            debug("Number of Creditcard Nodes is : {0}", CC.Count);

            foreach (XmlNode tender in CC) {
                Tender t = new Tender(tender);
                this.Tenders.Add(t);
                debugGroup = "Tender Element ID: " + t;
                // Each card keeps the first TransactionData whose itemfiltervalue attribute equals
                // its own. A missing attribute reads as "?", so a card and a TransactionData that
                // both lack it pair up.
                var xTXNs = OrderNode.SelectNodes("//TransactionData");
                foreach (XmlNode transactionData in xTXNs) {
                    if (t.TransactionDataNode == null) {
                        debug("Found TransactionData node.. checking to see if it's the one I want");
                        if(XMLUtils.XMLAttribAsStringLiteral(t.element, "itemfiltervalue", "?") == XMLUtils.XMLAttribAsStringLiteral(transactionData, "itemfiltervalue", "?")) {
                            debug("YES! SUCCESS! Found the related TransactionData node!");
                            t.TransactionDataNode = transactionData;
                        } else {
                            debug("Not related.. Looking for another TransactionData node..");
                        }
                    }
                }

                debug("loadAttributesFromXML: begins..");
                // Called after the TransactionData search, with t.TransactionDataNode still null
                // when nothing matched.
                t.loadAttributesFromXML(this);
                debug("loadAttributesFromXML: succeeded");
                popDebugGroup();
            }

            // parse tenderNode nodes
            CC = OrderNode.SelectNodes("//Tender"); // check for tender nodes too!
            foreach (XmlNode tender in CC) {

                // Tender elements get no TransactionData search and no loadAttributesFromXML call,
                // only their element.
                Tender t = new Tender(null);
                t.element = tender;
                this.Tenders.Add(t);
                debug("Got standard Tender without TransactionData: " + t);
            }

            popDebugGroup(); // tenders

            return true; // success
        }

        /// <summary>
        /// No-op hook for subclasses; Assign calls it right after reset.
        /// </summary>
        protected virtual void PostParseHook() { }

        protected virtual void PerformCustomerMatching(XmlNode xAccountNode)
        {

        }

        // maps the XML address element names to the customer field names
        protected virtual Dictionary<string, string> XMLToDBDict()
        {
            // Keys are child element names under an AddressInfo block, and values are the
            // dictionary keys xmlAddressToDict stores them under; a subclass override changes
            // which fields a parse fills.
            Dictionary<string, string> fieldMap = new Dictionary<string, string>();
            fieldMap["Title"] = "Title";
            fieldMap["FirstName"] = "FirstName";
            fieldMap["LastName"] = "LastName";
            fieldMap["Company"] = "Company";
            fieldMap["Address1"] = "Address";
            fieldMap["Address2"] = "Address2";
            fieldMap["City"] = "City";
            fieldMap["State"] = "State";
            fieldMap["Country"] = "Country";
            fieldMap["Zip"] = "Zip";
            fieldMap["Phone"] = "PhoneNumber";
            fieldMap["Fax"] = "FaxNumber";
            fieldMap["TaxExempt"] = "TaxExempt";
            fieldMap["Email"] = "EmailAddress";
            fieldMap["CustomText1"] = "CustomText1";
            fieldMap["CustomText2"] = "CustomText2";
            fieldMap["CustomText3"] = "CustomText3";
            fieldMap["CustomText4"] = "CustomText4";
            fieldMap["CustomText5"] = "CustomText5";
            return fieldMap;
        }

        string getChildNodeContent(XmlNode xNode, string sChildNodeName)
        {
            XmlNode rChildNode;
            rChildNode = XMLUtils.getFirstChildByName(xNode, sChildNodeName);
            // Null-tolerant: a missing parent or child yields an empty string, never null.
            if (rChildNode != null)
                return XMLUtils.getElementContent(rChildNode);
            else
                return string.Empty;
        }


        /// <summary>
        /// Builds a fresh case-sensitive dictionary. FirstName and LastName come from the First and
        /// Last children of Name, Name joins them with a space, and each XMLToDBDict rule fills its
        /// target from the matching child element. A null AddressNode still yields every key, with
        /// empty values and Name as a single space.
        /// </summary>
        Dictionary<String, String> xmlAddressToDict(XmlNode AddressNode)
        {
            Dictionary<String, String> outAddress = new Dictionary<String, string>();
            Dictionary<String, String> xmlToDBFields = this.XMLToDBDict();

            this.debugGroup = "xmlAddressToDict";
            XmlNode fieldNode = XMLUtils.getFirstChildByName(AddressNode, "Name");

            outAddress["FirstName"] = getChildNodeContent(fieldNode, "First");
            outAddress["LastName"] = getChildNodeContent(fieldNode, "Last");
            outAddress["Name"] = outAddress["FirstName"] + " " + outAddress["LastName"];

            string field_val;
            foreach(KeyValuePair<string, string> addrRule in xmlToDBFields) {
                field_val = getChildNodeContent(AddressNode, addrRule.Key);
                // FirstName and LastName are already set from the Name element, so their rules
                // leave them unchanged and same-named top-level elements are ignored; the first
                // rule to reach a target key wins.
                if (!outAddress.ContainsKey(addrRule.Value))
                {
                    outAddress[addrRule.Value] = field_val;
                    this.debug("{0} <-> {1}: '{2}'", addrRule.Key, addrRule.Value, field_val);
                }
                else
                {
                    debug("{0} <-> {1}: '{2}' !Empty! (but that's cool brutha)", addrRule.Key, addrRule.Value, field_val);
                }
            }
            popDebugGroup();
            return outAddress;
        }
        #endregion // parsing payments from website xML order
    }

    /// <summary>
    /// Static helpers that read XML without throwing on missing children, though attribute reads
    /// still require a non-null node.
    /// </summary>
    public static class XMLUtils
    {
        #region XML Parsing Helpers

        /// <summary>
        /// checks a string for 1 YES TRUE
        /// </summary>
        public static bool StringAsBool(string value)
        {
            // Case-insensitive YES, 1 or TRUE with no trimming, so " yes" is false, and a null
            // value throws.
            return (value.ToUpper() == "YES" || value.ToUpper() == "1" || value.ToUpper() == "TRUE");
        }

        public static string XMLAttribAsString(XmlNode xNode, string sAttributeName, string sDefaultValue)
        {
            // Uppercases the result, default included, so callers compare against uppercase
            // literals such as BILL and TOTAL.
            return XMLAttribAsStringLiteral(xNode, sAttributeName, sDefaultValue).ToUpper();
        }

        public static int XMLAttribAsInt(XmlNode xNode, string sAttributeName, int iDefaultValue)
        {
            // A missing attribute yields the default; a present but non-numeric value makes
            // Convert.ToInt32 throw FormatException.
            string sVal = XMLAttribAsStringLiteral(xNode, sAttributeName, iDefaultValue.ToString());
            return Convert.ToInt32(sVal);
        }

        public static string XMLAttribAsString(XmlNode xNode, string sAttributeName)
        {
            return XMLAttribAsStringLiteral(xNode, sAttributeName, string.Empty).ToUpper();
        }

        public static string XMLAttribAsStringLiteral(XmlNode xNode, string sAttributeName, string sDefaultValue)
        {
            // Non-element nodes have no attributes to read and get the default.
            if (xNode.NodeType == XmlNodeType.Element)
            {
                var rAttrib = xNode.Attributes.GetNamedItem(sAttributeName);
                if (rAttrib == null)
                    return sDefaultValue;
                else
                    return rAttrib.Value;
            }
            else
                return sDefaultValue;
        }

        public static string XMLAttribAsStringLiteral(XmlNode xNode, string sAttributeName)
        {
            return XMLAttribAsStringLiteral(xNode, sAttributeName, string.Empty);
        }



        /// <summary>
        /// utility function to look through child nodes by name, since indexing children of a parent node doesn't work
        /// </summary>
        public static XmlNode getFirstChildByName(XmlNode xNode, string sNodeName)
        {
            if (xNode == null) return null;
            // Only direct children are searched, and the first match by exact, case-sensitive name
            // wins.
            for (XmlNode child = xNode.FirstChild; child != null; child = child.NextSibling)
                if (child.Name == sNodeName) return child;
            return null;
        }

        public static string getElementContent(XmlNode xNode)
        {
            // InnerText joins the text of all descendants, not just the element's own text.
            if (xNode == null) return string.Empty;
            else return xNode.InnerText;
        }

        public static void setElementContent(XmlNode xNode, string s)
        {
            xNode.InnerText = s;
        }


        public static void setAttribute(XmlNode node, string name, string value)
        {
            // Created by the node's owning document; SetNamedItem replaces any existing attribute
            // of the same name.
            XmlAttribute attr = node.OwnerDocument.CreateAttribute(name);
            attr.Value = value;
            node.Attributes.SetNamedItem(attr);
        }

        #endregion // XML Helpers
    }

}
