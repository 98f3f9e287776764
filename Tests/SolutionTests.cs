/*
 * Tests the model classes that describe a solution, without any web layer. A live scan reads the
 * Shop database's tables, columns and stored procedures. Static and private maps convert type
 * names in both directions, and one private overload is reached by reflection. NewShop builds a
 * data layer in memory with three services: one stored-procedure service, one table service and
 * one query service. Tests on it check that settings made on the data layer spread to its
 * services, that the XmlSerializer round trip keeps them, how functions and services are added,
 * found and removed, and the code and WSDL text the model generates.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Solution;
using Xunit;

namespace Tests
{
    public class SolutionTests
    {
        [Fact]
        public void Database_scans_its_tables_and_stored_procedures()
        {
            // This scan uses the real connection string, so the Shop database must be reachable
            // and its Products table must hold exactly these three columns in this order.
            Database database = new Database("shop", Shop.ConnectionString);

            Table products = Array.Find(database.GetTables(), t => t.Name == "Products");
            Assert.Equal(new[] { "ID", "Product Name", "Stock Quantity" }, Array.ConvertAll(products.Columns, c => c.Name));
            Assert.Equal(new[] { "Double", "String", "Double" }, Array.ConvertAll(products.Columns, c => c.SystemType));
            // OleDbType is kept as text with its enum prefix, ready to be pasted into generated
            // code.
            Assert.Equal("OleDbType.Double", products.Columns[0].OleDbType);
            Assert.Equal(new[] { "ProductsInStock" }, Array.ConvertAll(database.GetStoredProcedures(), p => p.Name));
        }

        [Fact]
        public void Type_maps_turn_names_into_types()
        {
            Assert.Equal(typeof(int), Database.GetFriendlyType("Int32"));
            Assert.Equal(typeof(short), Database.GetFriendlyType("Int16"));
            Assert.Equal(typeof(float), Database.GetFriendlyType("Single"));
            Assert.Equal(typeof(long), Database.GetFriendlyType("Int64"));
            // GetFriendlyType maps Decimal to string, while GetSystemType below maps "decimal" to
            // decimal, so the two maps are not inverses.
            Assert.Equal(typeof(string), Database.GetFriendlyType("Decimal"));

            Assert.Equal(typeof(short), Database.GetSystemType("short"));
            Assert.Equal(typeof(float), Database.GetSystemType("float"));
            Assert.Equal(typeof(long), Database.GetSystemType("long"));
            Assert.Equal(typeof(bool), Database.GetSystemType("bool"));
            Assert.Equal(typeof(decimal), Database.GetSystemType("decimal"));

            Database database = new Database();
            Assert.Equal(typeof(double), database.GetSystemType(OleDbType.Double));
            Assert.Equal(typeof(DateTime), database.GetSystemType(OleDbType.DBTimeStamp));
            Assert.Equal(typeof(byte[]), database.GetSystemType(OleDbType.VarBinary));
            // An OleDb type with no mapping throws a plain Exception, not an ArgumentException.
            Assert.Throws<Exception>(() => database.GetSystemType(OleDbType.IDispatch));

            Assert.Equal(OleDbType.Integer, Database.GetOleDbType(typeof(int)));
            Assert.Equal(OleDbType.VarChar, Database.GetOleDbType(typeof(string)));
            // The overload that takes a provider type name such as DBTYPE_DATE is private, so it
            // is reached by reflection. Any exception it throws therefore arrives wrapped in a
            // TargetInvocationException.
            MethodInfo byProviderName = typeof(Database).GetMethod("GetOleDbType", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(OleDbType.Date, byProviderName.Invoke(database, new object[] { "DBTYPE_DATE" }));
            Assert.IsType<Exception>(Assert.Throws<TargetInvocationException>(() => byProviderName.Invoke(database, new object[] { "DBTYPE_X" })).InnerException);
        }

        /// <summary>
        /// The connection string starts as "old" so that a later change to "new" can be seen. The
        /// services are added in the order StoredProcedures, Products, Queries, and only Products
        /// has a table.
        /// </summary>
        static DataLayer NewShop()
        {
            DataLayer dataLayer = new DataLayer(new Database("Shop", "old"));
            Table table = new Table("Products", new[] { new Column("ID", "Double", "OleDbType.Double"), new Column("Product Name", "String", "OleDbType.VarWChar") }, "Shop");
            WebService procedures = new WebService("StoredProcedures", null, dataLayer);
            procedures.WebServiceType = WebService.Types.StoredProcedure;
            dataLayer.AddWebService(procedures);
            dataLayer.AddWebService(new WebService("Products", table, dataLayer));
            WebService queries = new WebService("Queries", null, dataLayer);
            queries.WebServiceType = WebService.Types.Sql;
            dataLayer.AddWebService(queries);
            return dataLayer;
        }

        [Fact]
        public void DataLayer_settings_reach_every_service()
        {
            DataLayer dataLayer = NewShop();
            dataLayer.Name = "Store";
            dataLayer.OpenQuoteString = "[";
            dataLayer.CloseQuoteString = "]";
            // Each setter on the data layer must reach every service already added, plus the
            // database and the table. The loop and the checks below rely on that.
            dataLayer.ConnectionString = "new";

            foreach (WebService ws in dataLayer.WebServices)
            {
                Assert.Equal("Store", ws.DataLayerName);
                Assert.Equal("[", ws.OpenQuoteString);
                Assert.Equal("]", ws.CloseQuoteString);
                Assert.Equal("new", ws.ConnectionString);
            }
            Assert.Equal("new", dataLayer.Database.ConnectionString);
            Assert.Equal("[", dataLayer.OpenQuoteString);
            Assert.Equal("]", dataLayer.CloseQuoteString);
            Assert.Equal("[", dataLayer.GetWebService("Products").DatabaseTable.OpenQuoteString);
            // Only a name with a space gets the quote strings: ID stays bare, while Product Name
            // and the table name are bracketed.
            Assert.Equal("SELECT ID, [Product Name] FROM [Products]", dataLayer.GetWebService("Products").SelectCommand);
        }

        [Fact]
        public void DataLayer_is_written_and_read_as_the_store_keeps_it()
        {
            DataLayer dataLayer = NewShop();
            dataLayer.OpenQuoteString = "[";
            dataLayer.CloseQuoteString = "]";
            StoredProcedure procedure = new StoredProcedure("ProductsInStock");
            procedure.AddParameter(new Parameter("MinimumQuantity", "double"));
            dataLayer.GetStoredProcedureWebService().AddStoredProcedure(procedure);

            // The XmlSerializer works on a DataLayer array, the same shape as the solutions store,
            // so this round trip matches what the store keeps.
            XmlSerializer serializer = new XmlSerializer(typeof(DataLayer[]));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, new[] { dataLayer });
            DataLayer read = ((DataLayer[])serializer.Deserialize(new StringReader(writer.ToString())))[0];

            Assert.Equal("Shop", read.Name);
            // A service's quote strings must survive serialization, not only the data layer's own.
            Assert.Equal("[", read.GetWebService("Products").OpenQuoteString);
            Assert.Equal("MinimumQuantity", read.GetStoredProcedure("ProductsInStock").Parameters[0].Name);
        }

        [Fact]
        public void WebService_adds_finds_and_removes_its_functions()
        {
            WebService ws = NewShop().GetStoredProcedureWebService();
            StoredProcedure first = new StoredProcedure("First");
            StoredProcedure second = new StoredProcedure("Second");
            Query query = new Query();
            query.Name = "All";

            ws.AddStoredProcedure(first);
            ws.AddStoredProcedure(second);
            ws.AddQuery(query);
            // Containment matches a new instance that has the same name, so it compares by name.
            Assert.True(ws.ContainsStoredProcedure(new StoredProcedure("Second")));
            Assert.Same(query, ws.GetQuery("All"));

            ws.RemoveStoredProcedure(first);
            ws.RemoveQuery(query);
            // Removing the first procedure keeps the rest in their order, and the removed query
            // can no longer be found.
            Assert.Equal(new[] { second }, ws.StoredProcedures);
            Assert.Null(ws.GetQuery("All"));
            Assert.False(ws.ContainsStoredProcedure(first));
        }

        [Fact]
        public void Solution_finds_services_by_type_and_removes_them_in_order()
        {
            DataLayer dataLayer = NewShop();
            WebService procedures = dataLayer.GetStoredProcedureWebService();
            Assert.Equal("StoredProcedures", procedures.Name);
            Assert.Equal("Queries", dataLayer.GetQueriesWebService().Name);
            Assert.True(dataLayer.ContainsWebService(new WebService { Name = "Products" }));
            // A new instance with the same name is found by ContainsWebService but is not removed,
            // so RemoveWebService only removes the very instance it is given.
            Assert.False(dataLayer.RemoveWebService(new WebService { Name = "Products" }));

            // Index 5 is past the three services; the call must neither throw nor remove anything.
            dataLayer.RemoveWebServiceAt(5);
            Assert.True(dataLayer.RemoveWebService(dataLayer.GetWebService("Products")));
            Assert.Equal(new[] { "StoredProcedures", "Queries" }, Array.ConvertAll(dataLayer.WebServices, w => w.Name));
            Assert.Null(dataLayer.GetQuery("none"));
        }

        [Fact]
        public void Database_adds_and_finds_stored_procedures()
        {
            Database database = new Database("Shop", Shop.ConnectionString);
            StoredProcedure procedure = new StoredProcedure("ProductsInStock", null, database);

            database.AddStoredProcedure(procedure);

            Assert.Same(procedure, database.GetStoredProcedure("ProductsInStock"));
            // Lookup by procedure name is case-sensitive.
            Assert.Null(database.GetStoredProcedure("productsinstock"));
            // A procedure created with a database takes its DataLayerName from that database's
            // name.
            Assert.Equal("Shop", procedure.DataLayerName);
        }

        [Fact]
        public void Model_writes_code_and_wsdl_text()
        {
            Assert.Equal("ProductName", WebService.FormatCode("Product Name"));
            // FormatCode drops spaces and hyphens. A name that starts with a digit gets a leading
            // underscore, so "2nd-Column" becomes "_2ndColumn".
            Assert.Equal("_2ndColumn", WebService.FormatCode("2nd-Column"));

            Table table = new Table("Products", new[] { new Column("ID", "Double", "OleDbType.Double"), new Column("Stock Qty", "Double", "OleDbType.Double") }, "Shop");
            WebService ws = new WebService { Name = "Products", DatabaseTable = table };
            // Members are tab-indented and joined by CRLF, with no separator after the last one.
            Assert.Equal("\tpublic Double ID;\r\n\tpublic Double StockQty;", ws.MemberVariablesCode);
            Assert.Equal("Double ID,Double StockQty", ws.ModifyArgumentsCode);
            Assert.Equal("(ID.Length==0||dr[\"ID\"].ToString()==ID)&&\r\n\t\t\t\t(StockQty.Length==0||dr[\"Stock Qty\"].ToString()==StockQty)", ws.SearchFilterCode);
            // A column name with a space is wrapped in backslash-escaped double quotes, ready for
            // a C# string literal, while ID stays bare.
            Assert.Equal("ID, \\\"Stock Qty\\\"", table.ColumnNames);
            // Only Stock Qty gets a parameter line, not ID, and each line ends in CRLF.
            Assert.Equal("\t\todc.Parameters.Add(\"Stock Qty\", OleDbType.Double).Value=0;\r\n", table.ParametersCode);

            StoredProcedure procedure = new StoredProcedure("Low Stock", table, null);
            procedure.AddParameter(new Parameter("Stock Qty", "double"));
            // The second parameter shares its name with the first, so it is ignored: only "double
            // StockQty" appears below.
            procedure.AddParameter(new Parameter("Stock Qty", "int"));
            Assert.Equal("double StockQty", procedure.MethodParameters);
            Assert.Equal("edc.AddParameter(@\"Stock Qty\", StockQty);", procedure.CommandParameters);
            Assert.Equal("    <wsdl:part name=\"StockQty\" type=\"s:double\"/>", procedure.WsdlPartArguments);
            Assert.Equal("LowStock", procedure.FormattedName);
            // The output columns use the column's SystemType, "Double", not the input parameter's
            // lower-case "double".
            Assert.Contains("name=\"StockQty\" type=\"s:Double\"", procedure.WsdlOutputColumnList);
        }
    }
}
