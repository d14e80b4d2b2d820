/*
 * Carries one sale order's self-invoice data: invoice id, UUID, total, plus a global invoice's id
 * and UUID.
 */
namespace ConsoleAppCreditNote.Models
{
    internal class SelfInvoice
    {
        public string? SaleOrder { get; set; }
        public string? InvoiceId { get; set; }
        public string? Uuid { get; set; }
        public double Total { get; set; }
        public string? GlobalInvoiceId { get; set; }
        public string? GlobalInvoiceUuid { get; set; }
        
    }
}
