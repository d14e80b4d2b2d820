// Stand-in for the SQL Server database that ConsoleAppInvoice.Data.Datos calls: a TDS ([MS-TDS]) server on
// 127.0.0.1:1433 that answers PRELOGIN, LOGIN7 and the RPC calls of the three stored procedures over
// tables held in memory.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs
{
    public record Order(string SaleOrder, string? InvoiceId, string? Uuid, double? Total)
    {
        public bool Done { get; set; }
    }

    public class SqlServerStub
    {
        // SQL_Latin1_General_CP1_CI_AS: VarChar values travel in code page 1252.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Encoding Ansi = CodePagesEncodingProvider.Instance.GetEncoding(1252)!;

        public List<Order> Orders { get; }
        public List<Dictionary<string, object?>> Invoices { get; } = new();

        public SqlServerStub(List<Order> orders)
        {
            Orders = orders;
        }

        public void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        void Serve(TcpClient client)
        {
            using var stream = client.GetStream();
            try
            {
                while (true)
                {
                    var (type, data) = Receive(stream);
                    var reply = new MemoryStream();
                    var w = new BinaryWriter(reply);
                    if (type == 0x12) // PRELOGIN: VERSION, ENCRYPTION = not supported
                        w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                    else if (type == 0x10)
                        Login(w);
                    else if (type == 0x03)
                        lock (this) Rpc(new BinaryReader(new MemoryStream(data)), w);
                    // Any other packet type, such as a SQL batch (0x01), gets an empty reply with
                    // no DONE token, while SQL Server runs the batch and answers with its results.
                    var h = new byte[] { 4, 1, (byte)((reply.Length + 8) >> 8), (byte)(reply.Length + 8), 0, 0, 1, 0 };
                    stream.Write(h);
                    stream.Write(reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
        }

        static (byte, byte[]) Receive(Stream stream)
        {
            var data = new MemoryStream();
            var h = new byte[8];
            do
            {
                stream.ReadExactly(h);
                var body = new byte[(h[2] << 8 | h[3]) - 8];
                stream.ReadExactly(body);
                data.Write(body);
            } while ((h[1] & 1) == 0);
            return (h[0], data.ToArray());
        }

        /// <summary>
        /// Accepts any login: the LOGIN7 body is ignored and a LOGINACK always follows, while SQL
        /// Server checks the credentials and answers a failed login with an ERROR token.
        /// </summary>
        static void Login(BinaryWriter w)
        {
            w.Write((byte)0xE3); // ENVCHANGE: SQL collation
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            w.Write((byte)0xAD); // LOGINACK: T-SQL, TDS 7.4
            w.Write((ushort)18);
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            Text(w, "stub", 1);
            w.Write(new byte[] { 16, 0, 0, 0 });
            Done(w, 0xFD);
        }

        void Rpc(BinaryReader r, BinaryWriter w)
        {
            r.BaseStream.Position = r.ReadInt32(); // past ALL_HEADERS
            var proc = Encoding.Unicode.GetString(r.ReadBytes(r.ReadUInt16() * 2));
            r.ReadUInt16(); // option flags
            var args = new Dictionary<string, object?>();
            // Only VARCHAR, FLTN and DATETIMN parameters are read correctly, while SQL Server also
            // takes NVARCHAR, INT and the other parameter types.
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte(); // status flags
                var type = r.ReadByte();
                if (type == 0xA7) // VARCHAR: max length, collation, then the value
                {
                    r.ReadBytes(7);
                    var length = r.ReadUInt16();
                    args[name] = length == 0xFFFF ? null : Ansi.GetString(r.ReadBytes(length));
                }
                else // FLTN or DATETIMN: max length, then the value
                {
                    r.ReadByte();
                    var v = r.ReadBytes(r.ReadByte());
                    args[name] = v.Length == 0 ? null : type == 0x6D ? BitConverter.ToDouble(v)
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v)).AddSeconds(BitConverter.ToUInt32(v, 4) / 300.0);
                }
            }
            Console.WriteLine(proc + " " + string.Join(", ", args.Select(a => a.Key + "=" + a.Value)));
            if (proc == "SP_MKP_SELECT_SO_SELFINV")
                Select(w);
            else if (proc == "SP_MKP_INSERT_INVOICE")
                Invoices.Add(args);
            else if (proc == "SP_MKP_UPDATE_WEBHOOK_SELFINV")
                Orders.Where(o => o.SaleOrder == (string?)args["@SaleOrder"]).ToList().ForEach(o => o.Done = true);
            // Any procedure name, including one not matched above, gets return status 0, while SQL
            // Server raises an error for a procedure that does not exist.
            w.Write((byte)0x79); // RETURNSTATUS 0
            w.Write(0);
            Done(w, 0xFE);
        }

        void Select(BinaryWriter w)
        {
            w.Write((byte)0x81); // COLMETADATA: three nullable NVARCHAR(100) and a FLOAT
            w.Write((ushort)4);
            foreach (var column in new[] { "SaleOrder", "InvoiceId", "Uuid" })
            {
                w.Write(0);
                w.Write((ushort)1);
                w.Write((byte)0xE7);
                w.Write((ushort)200);
                w.Write(Collation);
                Text(w, column, 1);
            }
            w.Write(0);
            w.Write((ushort)1);
            w.Write((byte)0x6D);
            w.Write((byte)8);
            Text(w, "Total", 1);
            foreach (var o in Orders.Where(o => !o.Done))
            {
                w.Write((byte)0xD1); // ROW
                foreach (var v in new[] { o.SaleOrder, o.InvoiceId, o.Uuid })
                    if (v == null) w.Write((ushort)0xFFFF); else Text(w, v, 2);
                if (o.Total == null) w.Write((byte)0); else { w.Write((byte)8); w.Write(o.Total.Value); }
            }
        }

        // A UTF-16 string behind its length: in characters for a one-byte length, in bytes for a two-byte one.
        static void Text(BinaryWriter w, string s, int lengthSize)
        {
            if (lengthSize == 1) w.Write((byte)s.Length); else w.Write((ushort)(s.Length * 2));
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        static void Done(BinaryWriter w, byte token)
        {
            w.Write(token);
            w.Write((ushort)0); // status: final
            w.Write((ushort)0);
            w.Write(0L);
        }
    }
}
