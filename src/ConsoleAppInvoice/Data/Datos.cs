/*
 * Wraps three stored-procedure calls on a SQL Server database, and each call opens its own
 * connection from the connection string it is given. GetSaleOrdersSelfInv reads one pending
 * self-invoice record. UpdateDatosCfdi stores the issued credit note's data against a sale order,
 * and UpdateWebHookSelfInv then marks that sale order. No method rethrows, so failures come back
 * as false or as an empty SelfInvoice.
 */
using ConsoleAppCreditNote.Models;
using Microsoft.Extensions.Configuration;
using System;
using System.Data;
using System.Data.SqlClient;

namespace ConsoleAppInvoice.Data
{
    /// <summary>
    /// Holds no state, so one instance can serve any number of calls.
    /// </summary>
    internal class Datos
    {
        public Datos()
        { 
        }


        /// <summary>
        /// Returns false when the insert fails; any exception inside the try is caught and dropped.
        /// </summary>
        public bool UpdateDatosCfdi(string connectionStr, string saleOrder,string invoiceId ,string invoiceUuid, DateTime dateTime, double total, string taxId, string legalName)
        {
            using (SqlConnection conexion = new SqlConnection(connectionStr))
            {
                using (SqlCommand command = new SqlCommand("SP_MKP_INSERT_INVOICE", conexion))
                {
                    try
                    {
                        // Parameters are bound by name, so their order here does not matter, but
                        // each name must match the procedure's.
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Add("@MkpNumber", SqlDbType.VarChar).Value = saleOrder;
                        // The type is fixed to "NC", so every row this method writes carries that
                        // type whatever the caller passes.
                        command.Parameters.Add("@TypeInvoice", SqlDbType.VarChar).Value = "NC";
                        command.Parameters.Add("@InvoiceId", SqlDbType.VarChar).Value = invoiceId;
                        command.Parameters.Add("@Uuid", SqlDbType.VarChar).Value = invoiceUuid;
                        command.Parameters.Add("@InvoiceDate", SqlDbType.DateTime).Value = dateTime;
                        command.Parameters.Add("@Total", SqlDbType.Float).Value = total;
                        command.Parameters.Add("@TaxId", SqlDbType.VarChar).Value = taxId;
                        command.Parameters.Add("@LegalName", SqlDbType.VarChar).Value = legalName;
                        // The connection opens only after all parameters are set. An exception
                        // from Open or ExecuteNonQuery lands in the catch, and the using blocks
                        // still dispose the command and connection on that early return.
                        conexion.Open();
                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        ex.Message.ToString();
                        return false;
                    }
                    
                }
                // Reached only on success; disposal at the end of the using block would also close
                // the connection.
                conexion.Close();
            }
            return true;
        }


        public SelfInvoice GetSaleOrdersSelfInv(string connectionStr)
        {
            // Starts from an empty SelfInvoice, which is also what comes back when no rows match
            // or a read fails, so callers must check its fields to tell that case from a real
            // record.
            SelfInvoice so = new SelfInvoice();
            using (SqlConnection conexion = new SqlConnection(connectionStr))
            {
                using (SqlCommand command = new SqlCommand("SP_MKP_SELECT_SO_SELFINV", conexion))
                {
                    try
                    {
                        
                        command.CommandType = CommandType.StoredProcedure;
                        conexion.Open();
                       
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                                                       
                            // Each row overwrites the same object, so with several rows only the
                            // last one is returned, and with none the empty object is kept.
                            while (reader.Read())
                            {
                                // Columns 0 to 2 are read by position and must be non-null
                                // strings, or GetString throws and an empty object is returned.
                                so.SaleOrder = reader.GetString(0);
                                so.InvoiceId = reader.GetString(1);
                                so.Uuid = reader.GetString(2);
                                // Total is read by column name and passed through its text form in
                                // the current culture. A null column gives an empty string, Parse
                                // then throws, and the empty object is returned.
                                so.Total = double.Parse(reader["Total"].ToString());
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Message.ToString();
                        // Discards any fields set before the failure, so a partly read row is
                        // never returned.
                        so = new SelfInvoice();
                    }

                }
                conexion.Close();
            }
            return so;
        }
        public bool UpdateWebHookSelfInv(string connectionStr, string saleOrder)
        {
            // Unlike in the other two methods, the try also wraps the construction of the
            // connection, so a malformed connection string yields false rather than an exception.
            bool Result =false;
            try
            {
                using (SqlConnection conexion = new SqlConnection(connectionStr))
                {
                    using (SqlCommand command = new SqlCommand("SP_MKP_UPDATE_WEBHOOK_SELFINV", conexion))
                    {

                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.Add("@SaleOrder", SqlDbType.VarChar).Value = saleOrder;
                        conexion.Open();
                        command.ExecuteNonQuery();

                    }
                    conexion.Close();
                }
                // Set only after ExecuteNonQuery returns, and the number of affected rows is not
                // checked, so a sale order that matches nothing still gives true.
                Result = true;
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
                Result = false;
            }
           
            return Result;
        }
    }
}
