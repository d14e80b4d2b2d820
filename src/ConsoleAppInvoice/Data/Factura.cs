/*
 * Builds a credit-note request from a SelfInvoice, posts it as JSON to a REST endpoint, and on
 * success downloads the resulting document as a zip into a folder. It then records the returned
 * id, UUID, total and customer details through Datos.UpdateDatosCfdi. Only if that succeeds does
 * it mark the sale order through Datos.UpdateWebHookSelfInv. Errors are written to the console and
 * never reach the caller.
 */
using ConsoleAppInvoice.Models;
using ConsoleAppInvoice.Models.CfdiResponse;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace ConsoleAppInvoice.Data
{
    internal class Factura
    {

        /// <summary>
        /// Returns an empty string on every path, so success shows only in the zip file and the
        /// database rows. The method is marked async but awaits nothing, so it runs synchronously.
        /// </summary>
        public async Task<string> AddCreditNote( ConsoleAppCreditNote.Models.SelfInvoice selfInv, string connectionString, string location, string token, string email, string url)
        {
            try
            {
                ConsoleAppInvoice.Models.Invoices invoices = new ConsoleAppInvoice.Models.Invoices();
                // The customer block uses fixed values, and only the email comes from the caller.
                Customer customer = new Customer();
                customer.Email = email;
                customer.LegalName = "Público en General";
                customer.TaxId = "XAXX010101000";
                customer.TaxSystem = "616";
                Address address = new Address();
                address.Zip = "45010";
                customer.Address = address;
                invoices.Customer = customer;
                invoices.Use = "S01";                
                List<Item> items = new List<Item>();
                // A single item carries the whole order total as its price, so the credit-note
                // amount equals selfInv.Total as read from the database.
                Item i = new Item();
                Product p = new Product();
                p.Description = "Venta (ACT) Actividad Operación: "+ selfInv.SaleOrder;
                p.ProductKey = "01010101";
                p.Price = selfInv.Total;  
                i.Product = p;                
                items.Add(i);
                invoices.Items = items;
                invoices.PaymentForm = "06";
                invoices.PaymentMethod = "PUE";
                invoices.Series = "FE";
                invoices.Type = "E";
                // The UUID read from the database is the only related document.
                List<string> uuids = new List<string>();
                uuids.Add(selfInv.Uuid);
                List<RelatedDocument> ListRelatedDocuments = new List<RelatedDocument>();
                ListRelatedDocuments.Add(new RelatedDocument() { Relationship="01", Documents = uuids});
                invoices.RelatedDocuments = ListRelatedDocuments;

                var client = new RestClient(url);
                var request = new RestRequest();
                request.AddHeader("accept", "application/json");
                request.AddHeader("content-type", "application/json");
                request.AddHeader("Authorization", token);                
                string saveInv = JsonSerializer.Serialize(invoices);
                request.AddJsonBody(saveInv);
                // This is a synchronous POST. A non-success status skips everything below without
                // logging, so nothing is saved or marked.
                var response = client.ExecutePost(request);
                if (response.IsSuccessStatusCode)
                {
                    Cfdi cfdi = JsonSerializer.Deserialize<Cfdi>(response.Content);
                    // For example, location "C:\out\" and order "SO1" give "C:\out\NC_SO1.zip".
                    // The location must therefore end with a separator, and an existing file of
                    // that name is overwritten.
                    string loc = location + "NC_" + selfInv.SaleOrder + ".zip";
                    // The download goes to the same endpoint with the new document id and "/zip"
                    // appended, and it sends the same token.
                    client = new RestClient(url + "/" + cfdi.Id + "/zip");
                    request = new RestRequest();
                    request.AddHeader("accept", "application/json");
                    request.AddHeader("content-type", "application/json");
                    request.AddHeader("Authorization", token);                   
                    var fileData = client.DownloadData(request);
                    File.WriteAllBytes(loc, fileData);
                    Datos d = new Datos();
                    // The zip is written before the database records; if the write throws, no
                    // record is made, and if either fails the notification is not marked.
                    if (d.UpdateDatosCfdi(connectionString, selfInv.SaleOrder, cfdi.Id,cfdi.Uuid, DateTime.Now, cfdi.Total, cfdi.Customer.TaxIdCfdi, cfdi.Customer.LegalNameCfdi))
                        d.UpdateWebHookSelfInv(connectionString, selfInv.SaleOrder);

                }

            }
            catch (Exception ex)
            {
                // Any exception, including a null cfdi, a failed download or a failed file write,
                // ends here and only its message is printed.
                Console.WriteLine(ex.Message);
            }
            return "";
        }
    }
}
