/*
 * Holds one invoice record: order number, invoice type, identifier, UUID and an optional date.
 */
namespace ConsoleAppCreditNote.Models
{
    public class Invoice
    {
        public string? NoOrden { get; set; }
        public string? TipoFactura { get; set; }
        public string? FacturaId { get; set; }
        public string? FacturaUuid { get; set; }
        public DateTime? FacturaFecha { get; set; }
    }

}
