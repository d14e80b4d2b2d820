/*
 * Ties an invoice to other documents: a relationship code and the documents it applies to, as
 * strings.
 */
using System.Text.Json.Serialization;

namespace ConsoleAppInvoice.Models
{
    public class RelatedDocument
    {
        [JsonPropertyName("relationship")]
        public string? Relationship { get; set; }
        [JsonPropertyName("documents")]
        public List<string>? Documents { get; set; }
    }
}
