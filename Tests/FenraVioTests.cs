/*
 * Tests the FenraVio data access against the Shop database. The tests cover a stored procedure
 * with a parameter, the Modify path writing added, changed and deleted rows, and a failing
 * statement. They also cover the service's refusals and the one-line Base64 framing. The Modify
 * test removes its row in finally so reruns start clean.
 */
using System;
using System.Data;
using System.IO;
using FenraVio;
using Xunit;

namespace Tests
{
    public class FenraVioTests
    {
        [Fact]
        public void ExecutePeldadorCommand_selects_and_runs_a_stored_procedure()
        {
            DataTable products = Shop.Products();
            Assert.Equal(new object[] { 1.0, "Apples", 10.0 }, products.Rows[0].ItemArray);
            Assert.Equal(3, products.Rows.Count);

            PeldadorDatabaseCommand edc = new PeldadorDatabaseCommand(Shop.ConnectionString, "ProductsInStock", "StoredProcedure");
            // With a minimum of 5, Apples (10) and Cherries (25) come back and Bananas does not.
            edc.AddParameter("MinimumQuantity", 5);
            DataTable inStock = new DataTable();
            Assert.True(DataSourceAccess.ExecutePeldadorCommand(inStock, edc));
            Assert.Equal(new object[] { "Apples", "Cherries" }, new object[] { inStock.Rows[0]["Product Name"], inStock.Rows[1]["Product Name"] });
        }

        [Fact]
        public void ExecutePeldadorCommand_modify_writes_added_changed_and_deleted_rows()
        {
            // Modify never reads the statement text, so null is allowed; the brackets let the
            // builder quote Product Name and Stock Quantity.
            PeldadorDatabaseCommand modify = new PeldadorDatabaseCommand(Shop.ConnectionString, null, "Modify");
            modify.SelectCommand = Shop.SelectCommand;
            modify.QuotePrefix = "[";
            modify.QuoteSuffix = "]";
            try
            {
                // Each step reloads the products so that only one change is pending: the added row
                // becomes an INSERT, the edit an UPDATE and the deletion a DELETE.
                DataTable products = Shop.Products();
                products.Rows.Add(99.0, "Dates", 4.0);
                DataSourceAccess.ExecutePeldadorCommand(products, modify);
                Assert.Equal("Dates", Shop.Products().Select("ID = 99")[0]["Product Name"]);

                products = Shop.Products();
                products.Select("ID = 99")[0]["Stock Quantity"] = 7.0;
                DataSourceAccess.ExecutePeldadorCommand(products, modify);
                Assert.Equal(7.0, Shop.Products().Select("ID = 99")[0]["Stock Quantity"]);

                products = Shop.Products();
                products.Select("ID = 99")[0].Delete();
                DataSourceAccess.ExecutePeldadorCommand(products, modify);
                Assert.Empty(Shop.Products().Select("ID = 99"));
            }
            finally
            {
                Shop.Execute("DELETE FROM Products WHERE ID = 99");
            }
        }

        [Fact]
        public void ExecutePeldadorCommand_fails_on_a_bad_statement()
        {
            // Select falls to the fill path, whose error on a missing table propagates instead of
            // a false result.
            Assert.ThrowsAny<Exception>(() => DataSourceAccess.ExecutePeldadorCommand(new DataTable(),
                new PeldadorDatabaseCommand(Shop.ConnectionString, "SELECT * FROM NoSuchTable", "Select")));
        }

        [Fact]
        public void Service_session_and_access_decisions_refuse()
        {
            PeldadorDatabaseCommand edc = new PeldadorDatabaseCommand(Shop.ConnectionString, Shop.SelectCommand, "Select");

            Assert.False(DataSourceAccess.Login("session", "user", "password"));
            // A Table request asks for Read access and is refused with the access-denied message.
            Exception denied = Assert.Throws<Exception>(() => Shop.WhileAnotherCallIsConnected<DataTable>(() => DataSourceAccess.GetDataTable(edc, "session", "Shop", "Products", DataSourceAccess.WebServiceTypes.Table)));
            Assert.StartsWith("Access denied.", denied.Message);
            // A refused Write check on update uses the concurrent-access message, not the
            // access-denied one.
            Exception limit = Assert.Throws<Exception>(() => DataSourceAccess.UpdateDataSource(new DataTable(), edc, "session", "Shop", "Products", false));
            Assert.StartsWith("Concurrent access limit exceeded.", limit.Message);
        }

        [Fact]
        public void Objects_travel_as_one_base64_line()
        {
            MemoryStream stream = new MemoryStream();
            PeldadorDatabaseCommand edc = new PeldadorDatabaseCommand("connection", "ProductsInStock", "StoredProcedure");
            edc.AddParameter("MinimumQuantity", 5.0);

            DataSourceAccess.WriteObjectToStream(stream, edc);
            DataSourceAccess.WriteObjectToStream(stream, "second");

            // WriteLine ends each object with Environment.NewLine, so two objects make exactly two
            // lines.
            string[] lines = System.Text.Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            stream.Position = 0;
            PeldadorDatabaseCommand read = (PeldadorDatabaseCommand)DataSourceAccess.GetObjectFromStream(stream);
            Assert.Equal("ProductsInStock", read.SqlStatement);
            // The boxed double in the parameter survives the round trip as 5.0.
            Assert.Equal(5.0, ((PeldadorDatabaseCommand.Parameter)read.Parameters[0]).Value);

            stream = new MemoryStream();
            DataSourceAccess.WriteObjectToStream(stream, new System.Collections.Hashtable());
            stream.Position = 0;
            // Types outside the protocol, here a Hashtable, are rejected on reading.
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => DataSourceAccess.GetObjectFromStream(stream));
        }
    }
}
