/*
 * One invoice line that carries only a product, with no quantity field.
 */
using System.Text.Json.Serialization;

namespace ConsoleAppInvoice.Models
{
    public class Item
    {
        [JsonPropertyName("product")]
        public Product? Product { get; set; }
    }
}
