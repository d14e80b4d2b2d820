using System.Reflection;
using System.Text.Json.Nodes;
using ConsoleAppInvoice.Data;
using Stubs;
using Xunit;

// The stand-ins listen on the fixed addresses of the shipped appsettings.json, so all tests share them
// and run one after another in this class.
public class CreditNoteJobTests
{
    /// <summary>
    /// Points at the database stub's port, and Encrypt=False matches the stub's PRELOGIN answer
    /// that it does not support encryption.
    /// </summary>
    const string Connection = "Data Source=127.0.0.1,1433;User ID=sa;Password=stub;Encrypt=False";
    static readonly SqlServerStub Database = new(new List<Order>());
    static readonly InvoiceServiceStub Service = new("sk_test_stub");

    /// <summary>
    /// The listeners are started once per test run, because a second Start on the same fixed ports
    /// would fail to bind.
    /// </summary>
    static CreditNoteJobTests()
    {
        Database.Start();
        Service.Start();
    }

    /// <summary>
    /// The stubs' lists are cleared in place because the stubs keep these same instances. Old NC_
    /// zip files are deleted so the File.Exists checks see only this run's output.
    /// </summary>
    static void Load(params Order[] orders)
    {
        Database.Orders.Clear();
        Database.Orders.AddRange(orders);
        Database.Invoices.Clear();
        Service.Invoices.Clear();
        foreach (var order in orders)
            File.Delete("NC_" + order.SaleOrder + ".zip");
    }

    /// <summary>
    /// Main is found as a non-public static method and invoked with an empty argument array. An
    /// exception thrown inside Main arrives wrapped in a TargetInvocationException.
    /// </summary>
    static void RunProgram() =>
        typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { Array.Empty<string>() });

    [Fact]
    public void RunIssuesCreditNoteForLastPendingOrder()
    {
        // With two pending orders, only SO-2 is expected to get a credit note, and its total of
        // 250.5 must reach the recorded row unchanged.
        Load(new Order("SO-1", "INV-1", "UUID-1", 100), new Order("SO-2", "INV-2", "UUID-2", 250.5));

        RunProgram();

        Assert.True(File.Exists("NC_SO-2.zip"));
        // Assert.Single requires exactly one invoice posted to the service, and that invoice's
        // uuid is what the database row must carry.
        var note = JsonNode.Parse(Assert.Single(Service.Invoices).Value)!;
        var row = Assert.Single(Database.Invoices);
        Assert.Equal("SO-2", row["@MkpNumber"]);
        Assert.Equal("NC", row["@TypeInvoice"]);
        Assert.Equal((string?)note["uuid"], row["@Uuid"]);
        Assert.Equal(250.5, row["@Total"]);
        // Order has no tax id or legal name, so these two values come from the program, not from
        // the database stub.
        Assert.Equal("XAXX010101000", row["@TaxId"]);
        Assert.Equal("Público en General", row["@LegalName"]);
        // Orders[1] is SO-2, marked done when the update procedure's @SaleOrder matches it. SO-1
        // stays pending.
        Assert.True(Database.Orders[1].Done);
        Assert.False(Database.Orders[0].Done);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RunWithoutUuidSendsNoRequest(bool orderWithoutUuid)
    {
        // Covers both an empty order list and an order whose Uuid is null. In neither case may
        // anything be posted or recorded.
        if (orderWithoutUuid) Load(new Order("SO-3", "INV-3", null, 10)); else Load();

        RunProgram();

        Assert.Empty(Service.Invoices);
        Assert.Empty(Database.Invoices);
    }

    [Fact]
    public void RunWithUnreadableTotalSendsNoRequest()
    {
        // The stub sends a null Total as a zero-length FLOAT, which is SQL NULL.
        Load(new Order("SO-6", "INV-6", "UUID-6", null));

        RunProgram();

        Assert.Empty(Service.Invoices);
        Assert.Empty(Database.Invoices);
    }

    [Fact]
    public async Task RejectedTokenRecordsNothing()
    {
        Load(new Order("SO-4", "INV-4", "UUID-4", 40));
        // Reads the pending order through the database stub so that AddCreditNote can be called
        // directly with a bad token.
        var order = new Datos().GetSaleOrdersSelfInv(Connection);

        // The service stub answers 401 to any Authorization header other than "Bearer
        // sk_test_stub", so no invoice is created and no zip, row or done flag may follow.
        await new Factura().AddCreditNote(order, Connection, "./", "Bearer wrong", "a@example.com", "http://127.0.0.1:5080/v2/invoices");

        Assert.False(File.Exists("NC_SO-4.zip"));
        Assert.Empty(Database.Invoices);
        Assert.False(Database.Orders[0].Done);
    }

    [Fact]
    public void UnreachableDatabaseGivesNoOrderAndNoUpdate()
    {
        var datos = new Datos();
        // Nothing listens on port 1, and the 2-second connect timeout makes the failure quick.
        // Each Datos method is expected to absorb it, returning an order with no Uuid or false.
        var unreachable = "Data Source=127.0.0.1,1;User ID=sa;Password=stub;Connect Timeout=2";

        Assert.Null(datos.GetSaleOrdersSelfInv(unreachable).Uuid);
        Assert.False(datos.UpdateDatosCfdi(unreachable, "SO-5", "INV-5", "UUID-5", DateTime.Now, 5, "XAXX010101000", "Público en General"));
        Assert.False(datos.UpdateWebHookSelfInv(unreachable, "SO-5"));
    }
}
