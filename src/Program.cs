/*
 * Reads database and invoicing settings from appsettings.json, then loads a self-invoice record
 * through Datos. When that record has a UUID, it passes the record and those settings to
 * Factura.AddCreditNote.
 */
using ConsoleAppInvoice.Data;
using Microsoft.Extensions.Configuration;
using ConsoleAppCreditNote.Models;
using System.Text.Json;

internal class Program
{
    private static void Main(string[] args)
    {
        // Because optional is false, Build throws if appsettings.json is missing.
        var configuration = new ConfigurationBuilder()
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: false)
            .Build();

        string connectionString = configuration.GetSection("ConnectionString:WebAppDorretixContextConnection").Value;
        string InvoiceUrl = configuration.GetSection("Invoice:Url").Value;
        string Invoicelocation = configuration.GetSection("Invoice:Location").Value;
        string InvoiceToken = configuration.GetSection("Invoice:Token").Value;
        string InvoiceEmail = configuration.GetSection("Invoice:Email").Value;

        Console.WriteLine("Hello, World!");

        ConsoleAppInvoice.Data.Factura factura = new ConsoleAppInvoice.Data.Factura();
        ConsoleAppInvoice.Data.Datos databaseout = new ConsoleAppInvoice.Data.Datos();

        ConsoleAppCreditNote.Models.SelfInvoice selfInvoice = databaseout.GetSaleOrdersSelfInv(connectionString);

        // With no UUID, the program ends without requesting a credit note.
        if (selfInvoice.Uuid != null)
        {
            factura.AddCreditNote(selfInvoice, connectionString, Invoicelocation, InvoiceToken, InvoiceEmail, InvoiceUrl);
        }
    }
}
