/*
 * Tests the table web services against the Shop products; ordered by ID, the rows are Apples,
 * Bananas and Cherries, with IDs 1 to 3 stored as doubles. The tests cover cursor moves, writing
 * and deleting rows, string conversion and file round trips, and column addition. They also cover
 * the older stream protocol, web-method listing, row mapping and template output. Tests that
 * change the database or write files undo it in finally.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Text.RegularExpressions;
using DataTableAccess;
using Xunit;

namespace Tests
{
    public class DataTableAccessTests
    {
        static TableWebService NewProductsService()
        {
            // Ordering by ID fixes row positions, so GetLastRow lands on the highest ID, such as
            // an inserted 98.
            return new TableWebService(Shop.ConnectionString, Shop.SelectCommand + " ORDER BY ID", "session");
        }

        [Fact]
        public void TableWebService_moves_through_the_rows()
        {
            TableWebService products = NewProductsService();
            products.InitializeState();

            Assert.Equal("Apples", products.GetFirstRow()["Product Name"]);
            Assert.True(products.HasMoreRows());
            Assert.Equal("Bananas", products.GetNextRow()["Product Name"]);
            // GetRowAt counts from zero: 2 is the third row.
            Assert.Equal("Cherries", products.GetRowAt(2)["Product Name"]);
            Assert.Equal("Cherries", products.GetLastRow()["Product Name"]);
            // After GetLastRow there is no following row, so GetNextRow throws.
            Assert.False(products.HasMoreRows());
            Assert.Equal("No more rows in table.", Assert.Throws<Exception>(() => products.GetNextRow()).Message);
            Assert.Equal(3, products.GetAllRows().Length);
            // Apples has 10 and Cherries 25 in stock, so only IDs 1 and 3 pass the filter.
            Assert.Equal(new object[] { 1.0, 3.0 }, Array.ConvertAll(products.FilterSearch("[Stock Quantity] > 5"), r => r["ID"]));
        }

        [Fact]
        public void TableWebService_writes_changes_and_deletes_the_current_row()
        {
            // A fresh service has no current row until a move such as GetLastRow.
            Assert.Equal("There is no current row.", Assert.Throws<Exception>(() => NewProductsService().DeleteCurrentRow()).Message);
            Shop.Execute("INSERT INTO Products VALUES (98, 'Figs', 1)");
            try
            {
                TableWebService products = NewProductsService();
                // Figs has ID 98, the last by ID, so this edits it and also makes it current for
                // the delete below.
                products.GetLastRow()["Stock Quantity"] = 6.0;
                products.UpdateDataSource();
                Assert.Equal(6.0, Shop.Products().Select("ID = 98")[0]["Stock Quantity"]);

                Assert.True(products.DeleteCurrentRow());
                Assert.Empty(Shop.Products().Select("ID = 98"));
            }
            finally
            {
                // Removes row 98 even when an assertion fails midway, so reruns start from the
                // same data.
                Shop.Execute("DELETE FROM Products WHERE ID = 98");
            }
        }

        [Fact]
        public void DataTableWebService_converts_and_serializes_its_table()
        {
            DataTableWebService service = new DataTableWebService(Shop.ConnectionString, "", "session");
            service.dataTable = Shop.Products();
            service.currentRecordIndex = 2;

            // Expected to turn every column, ID included, into strings and to reset the cursor
            // from 2 to 0.
            service.ConvertAllDataToStrings();
            Assert.Equal(typeof(string), service.dataTable.Columns["ID"].DataType);
            Assert.Equal("10", service.dataTable.Rows[0]["Stock Quantity"]);
            Assert.Equal(0, service.currentRecordIndex);

            string path = Path.GetTempFileName();
            try
            {
                service.SerializeDataTable(path);
                DataTableWebService read = new DataTableWebService(Shop.ConnectionString, "", "session");
                read.DeserializeDataTable(path);
                Assert.Equal("Cherries", read.dataTable.Rows[2]["Product Name"]);

                using (FileStream file = File.Create(path))
                {
                    new BinaryFormatter().Serialize(file, new Hashtable());
                }
                // A file holding any other type must be rejected with SerializationException
                // rather than read as a table.
                Assert.Throws<SerializationException>(() => read.DeserializeDataTable(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DataTableWebService_adds_its_columns_of_a_type_to_a_table()
        {
            Shop.Execute("CREATE TABLE [Product Notes] (ID DOUBLE PRIMARY KEY)");
            try
            {
                DataTableWebService service = new DataTableWebService(Shop.ConnectionString, "", "session");
                service.dataTable = new DataTable();
                service.dataTable.Columns.Add("Note", typeof(string));
                service.dataTable.Columns.Add("Count", typeof(int));

                // Only columns of the named type are added: Note is a string and Count an int, so
                // the table gains Note and keeps its ID.
                service.AddDataTableColumns("Product Notes", "String", "VARCHAR(20)");

                Solution.Table notes = Array.Find(new Solution.Database("shop", Shop.ConnectionString).GetTables(), t => t.Name == "Product Notes");
                Assert.Equal(new[] { "ID", "Note" }, Array.ConvertAll(notes.Columns, c => c.Name));
            }
            finally
            {
                Shop.Execute("DROP TABLE [Product Notes]");
            }
        }

        [Fact]
        public void Older_DataSourceAccess_reads_only_the_objects_of_its_protocol()
        {
            MemoryStream table = new MemoryStream(), other = new MemoryStream();
            DataSourceAccess.WriteObjectToStream(table, Shop.Products());
            DataSourceAccess.WriteObjectToStream(other, new Hashtable());
            // Both streams are rewound so each read starts at the written line.
            table.Position = other.Position = 0;
            Assert.Equal("Cherries", ((DataTable)DataSourceAccess.GetObjectFromStream(table)).Rows[2]["Product Name"]);
            Assert.Throws<SerializationException>(() => DataSourceAccess.GetObjectFromStream(other));
        }

        [Fact]
        public void GetWebMethods_lists_the_web_methods_only()
        {
            string[] names = Array.ConvertAll(PeldadorReflection.GetWebMethods(typeof(TableWebService)), m => m.Name);

            Assert.Contains("GetRowAt", names);
            Assert.Contains("FilterSearch", names);
            // Listing leaves out methods that are not web methods, returns none for a type without
            // them and returns null for a null type.
            Assert.DoesNotContain("IsCurrentRowIndexValid", names);
            Assert.Empty(PeldadorReflection.GetWebMethods(typeof(DataTableWebService)));
            Assert.Null(PeldadorReflection.GetWebMethods(null));
        }

        [Fact]
        public void TableRow_maps_rows_to_objects()
        {
            // Column names with spaces map to properties without them: Product Name becomes
            // ProductName and Stock Quantity becomes StockQuantity.
            TableRow[] rows = TableRow.GetArray(Shop.Products());

            Assert.Equal(3, rows.Length);
            Assert.Equal("Cherries", rows[2].ProductName);
            Assert.Equal(25.0, rows[2].StockQuantity);
            Assert.Equal(3.0, rows[2].ID);
        }

        static string TempPath()
        {
            // A GUID name makes clashes unlikely and, unlike GetTempFileName, creates no file, so
            // the first Write creates it.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        }

        [Fact]
        public void Template_substitutes_writes_appends_and_embeds()
        {
            Solution.WebService webService = new Solution.WebService { Name = "Products" };
            Template template = new Template("WsdlPortTypeSoapOperations", webService);
            // The lazy group captures the token name inside $( ): "$(Name)" yields Name, and
            // "$(A)x$(B)" yields two tokens rather than one spanning both.
            template.SubstitutionRegex = new Regex(@"\$\((.+?)\)");
            string path = TempPath(), embedded = TempPath();
            try
            {
                template.Write(path);
                Assert.Equal("<wsdl:operation name=\"\">\n</file>", File.ReadAllText(path));
                // Append adds a second copy after the first instead of replacing the file.
                template.Append(path);
                Assert.Equal("<wsdl:operation name=\"\">\n</file><wsdl:operation name=\"\">\n</file>", File.ReadAllText(path));

                File.WriteAllText(embedded, "$(Name)");
                template.WriteEmbedded("</file>", embedded, path);
                Assert.Equal("<wsdl:operation name=\"\">\nProducts", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
                File.Delete(embedded);
            }
        }

        [Fact]
        public void Template_fails_on_a_token_that_names_no_property()
        {
            Template template = new Template("WsdlBindingSoapOperations", new Solution.WebService());
            template.SubstitutionRegex = new Regex(@"\$\((.+?)\)");
            string path = TempPath();
            try
            {
                // The token in this template names no property of WebService, so Write must throw.
                Assert.ThrowsAny<Exception>(() => template.Write(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
