// Starts the stand-ins for the database and the invoicing service, with the pending orders of the JSON
// file named on the command line, and serves until stopped.
using System.Text.Json;
using Stubs;

var orders = JsonSerializer.Deserialize<List<Order>>(File.ReadAllText(args[0]))!;
new SqlServerStub(orders).Start();
new InvoiceServiceStub("sk_test_stub").Start();
Console.WriteLine($"Serving {orders.Count} pending orders: database on 127.0.0.1:1433, invoicing service on 127.0.0.1:5080");
Thread.Sleep(Timeout.Infinite);
