/*
 * Reads the order XML file named by the first argument, prints what an ElriRiaWebOrder takes from
 * it, and exits with 1 if Assign fails. With at least three arguments, it parses the same XML
 * again into a separate ElriRiaPayments and configures it as a refund with the given shipping
 * charge and reason code. Any remaining arguments become tender amounts keyed by tender ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValleRio;

// Reads the order XML file named on the command line and prints what the library takes from it.
// With "shipping reason [id=amount ...]" after the file, it also sets the order up for a refund.
class Program
{
    static int Main(string[] args)
    {
        string xml = File.ReadAllText(args[0]);
        ElriRiaWebOrder order = new ElriRiaWebOrder();
        // A failed Assign ends the run before anything is printed, so no property is read from a
        // half-read order.
        if (!order.Assign(xml)) return 1;

        Console.WriteLine("ReferenceNumber: " + order.ReferenceNumber);
        Console.WriteLine("orderNumber: " + order.orderNumber);
        Console.WriteLine("Date: " + order.Date);
        Console.WriteLine("TaxSystem: " + order.TaxSystem);
        Console.WriteLine("SourceDomain: " + order.SourceDomain);
        Console.WriteLine("MarketPlaceOrderNo: " + order.MarketPlaceOrderNo);
        Console.WriteLine("taxModule: " + order.taxModule);
        Console.WriteLine("usingTaxCalculationService: " + order.usingTaxCalculationService);
        Console.WriteLine("isHQEdition: " + order.isHQEdition);
        Console.WriteLine("Billing: " + order.FullName + ", " + order.EmailAddress + ", " + order.PhoneNumber);
        Console.WriteLine("hasShippingAddress: " + order.hasShippingAddress());
        Console.WriteLine("Ship to:\n" + order.formatAddressAsText(order.ShippingAddress));
        foreach (LineItem item in order.Items)
            Console.WriteLine("Item: " + item + " (" + item.Description + ")");
        foreach (OrderComment comment in order.Comments)
            Console.WriteLine("Comment: " + comment.Title + ": " + comment.Text);
        Console.WriteLine("Total: " + order.Total + ", TotalTax: " + order.TotalTax + ", TotalShipping: " + order.TotalShipping + ", ShippingMethodName: " + order.ShippingMethodName);
        foreach (Tender tender in order.Tenders)
        {
            // Amount is parsed from the tender element's amount attribute each time it is read.
            Console.WriteLine("Tender: " + tender.ID + ", Amount: " + tender.Amount);
            foreach (KeyValuePair<string, string> attribute in tender.Attributes)
                Console.WriteLine("    " + attribute.Key + " = " + attribute.Value);
        }

        // With only the file, or only the file and a shipping charge, the program stops after the
        // listing.
        if (args.Length < 3) return 0;
        ElriRiaPayments payments = new ElriRiaPayments();
        // The payments object works on its own parse of the same XML, so the order printed above
        // is not changed by the configuration below.
        payments.Assign(xml, false);
        Dictionary<string, decimal> tenders = new Dictionary<string, decimal>();
        for (int i = 3; i < args.Length; i++)
        {
            // Each argument is split on '='; for example, "CC-1=10.00" gives the key CC-1 and
            // 10.00m. A repeated ID keeps the last amount given.
            string[] idAmount = args[i].Split('=');
            tenders[idAmount[0]] = Convert.ToDecimal(idAmount[1]);
        }
        decimal shipping = Convert.ToDecimal(args[1]);
        // With no id=amount arguments, the overload that takes no tender data is called.
        bool configured = tenders.Count > 0
            ? payments.Configure(shipping, TXNType.Refund, args[2], tenders, TenderMatchMethod.ByID)
            : payments.Configure(shipping, TXNType.Refund, args[2]);
        Console.WriteLine("Configure: " + configured + "; " + payments.FullName + ", " + payments.EmailAddress + ", " + payments.PhoneNumber);
        return 0;
    }
}
