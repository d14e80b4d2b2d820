// Stand-in for the invoicing service's REST API that ConsoleAppInvoice.Data.Factura calls: HTTP on
// 127.0.0.1:5080. POST /v2/invoices makes and keeps an invoice; GET /v2/invoices/{id}/zip returns it zipped.
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs
{
    public class InvoiceServiceStub
    {
        readonly string key;

        public Dictionary<string, string> Invoices { get; } = new();

        public InvoiceServiceStub(string key)
        {
            this.key = key;
        }

        public void Start()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:5080/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                    Serve(await listener.GetContextAsync());
            });
        }

        void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var body = new StreamReader(request.InputStream).ReadToEnd();
            var status = 200;
            string type = "application/json", answer;
            byte[]? file = null;
            if (request.Headers["Authorization"] != "Bearer " + key)
            {
                status = 401;
                answer = "{\"message\":\"Invalid API key\"}";
            }
            else if (request.HttpMethod == "POST" && path is ["v2", "invoices"])
            {
                var sent = JsonNode.Parse(body)!;
                var id = Guid.NewGuid().ToString("N");
                // The answer carries only these fields, while the real service also returns the
                // invoice's status, items, dates and other fields.
                answer = new JsonObject
                {
                    ["id"] = id,
                    ["uuid"] = Guid.NewGuid().ToString().ToUpper(),
                    ["total"] = sent["items"]!.AsArray().Sum(i => (double)i!["product"]!["price"]! * ((double?)i["quantity"] ?? 1)),
                    ["type"] = sent["type"]?.DeepClone(),
                    ["series"] = sent["series"]?.DeepClone(),
                    ["customer"] = new JsonObject
                    {
                        ["legal_name"] = sent["customer"]?["legal_name"]?.DeepClone(),
                        ["tax_id"] = sent["customer"]?["tax_id"]?.DeepClone()
                    },
                    ["related_documents"] = sent["related_documents"]?.DeepClone()
                }.ToJsonString();
                Invoices[id] = answer;
            }
            else if (request.HttpMethod == "GET" && path is ["v2", "invoices", var id, "zip"] && Invoices.ContainsKey(id))
            {
                // The zip holds only the stored JSON answer, as id.json, while the real service's
                // zip holds the invoice's XML and PDF files.
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
                using (var entry = new StreamWriter(archive.CreateEntry(id + ".json").Open()))
                    entry.Write(Invoices[id]);
                file = zip.ToArray();
                type = "application/zip";
                answer = "zip of " + id;
            }
            else
            {
                status = 404;
                answer = "{\"message\":\"Not found\"}";
            }
            Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} {body} -> {status} {answer}");
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(file ?? Encoding.UTF8.GetBytes(answer));
            context.Response.Close();
        }
    }
}
