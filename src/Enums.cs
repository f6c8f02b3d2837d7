/*
 * Named values for an order's tax system, transaction kind and tender matching.
 */
namespace ValleRio
{
    public enum TaxationSystem
    {
        Unknown = 0,
        ManualSalesTax = 1
    }

    public enum TXNType
    {
        Sale,
        Refund
    }

    public enum TenderMatchMethod
    {
        ByID
    }
}
