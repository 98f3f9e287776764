/*
 * Checks that solution lookup, web-method parameter lists, invocation, error wrapping and WSDL
 * text all come back through the remoting calls with the values of the sample Shop solution. The
 * Service helper resets the Solutions singleton before every lookup, so each test reads the store
 * again. The last argument of Invoke is a session id, and calls that share one also share a table
 * cursor, so the order of GetFirstRow and GetNextRow calls within a session decides which row
 * comes back.
 */
using System;
using FenraVio;
using Solution;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The web interface's App_Code classes against the background-service stand-in and its
    /// sample store.
    /// </summary>
    public class ServiceTests
    {
        static WebService Service(string name)
        {
            // The reset comes first so that this lookup reads the solutions anew and does not
            // reuse an instance built by another test.
            Solutions.ResetInstance();
            return Solutions.Instance.GetDataLayerFromName("Shop").GetWebService(name);
        }

        static string[] Names(WsdlParameter[] parameters)
        {
            return Array.ConvertAll(parameters, p => p.Name);
        }

        [Fact]
        public void Solutions_are_read_from_the_service()
        {
            Solutions.ResetInstance();

            Assert.Equal(1, Solutions.Instance.Count);
            Assert.Equal("Shop", Solutions.Instance[0].Name);
            // An unknown solution name gives null rather than an exception.
            Assert.Null(Solutions.Instance.GetDataLayerFromName("Nowhere"));
        }

        [Fact]
        public void Web_method_parameters_come_from_the_service()
        {
            // Each parameter list is asked for by method name. GetFirstRow takes no arguments, so
            // its array is empty rather than null.
            Assert.Equal(new[] { "index" }, Names(WebInterfaceRemoting.GetTableParameters(Service("Products"), "GetRowAt")));
            Assert.Equal(new[] { "filterExpression" }, Names(WebInterfaceRemoting.GetTableParameters(Service("Products"), "FilterSearch")));
            Assert.Empty(WebInterfaceRemoting.GetTableParameters(Service("Products"), "GetFirstRow"));
            Assert.Equal(new[] { "MinimumQuantity" }, Names(WebInterfaceRemoting.GetFunctionParameters(Service("StoredProcedures"), "ProductsInStock")));
        }

        [Fact]
        public void Invoke_returns_the_rows_as_xml()
        {
            Assert.Contains("<Product_x0020_Name>Cherries</Product_x0020_Name>", WebInterfaceRemoting.Invoke("Shop", "Products", "Table", "GetRowAt", new[] { "2" }, "one"));

            // Session two's cursor advances one row per call: GetFirstRow gives ID 1, and the next
            // two GetNextRow calls give 2 and then 3.
            Assert.Contains("<ID>1</ID>", WebInterfaceRemoting.Invoke("Shop", "Products", "Table", "GetFirstRow", new string[0], "two"));
            Assert.Contains("<ID>2</ID>", WebInterfaceRemoting.Invoke("Shop", "Products", "Table", "GetNextRow", new string[0], "two"));
            Assert.Contains("<ID>3</ID>", WebInterfaceRemoting.Invoke("Shop", "Products", "Table", "GetNextRow", new string[0], "two"));
            // Session three has its own cursor, so its first GetNextRow gives ID 2, whatever row
            // session two has reached.
            Assert.Contains("<ID>2</ID>", WebInterfaceRemoting.Invoke("Shop", "Products", "Table", "GetNextRow", new string[0], "three"));

            // The argument 20 is passed as MinimumQuantity, and the result element is named after
            // the procedure.
            string inStock = WebInterfaceRemoting.Invoke("Shop", "StoredProcedures", "Stored_Procedure", "ProductsInStock", new[] { "20" }, "one");
            Assert.Contains("<ProductsInStock>", inStock);
            Assert.Contains("Cherries", inStock);
            Assert.DoesNotContain("Apples", inStock);

            string stock = WebInterfaceRemoting.Invoke("Shop", "Queries", "Query", "ProductStock", new string[0], "one");
            Assert.Contains("<Product_x0020_Name>Bananas</Product_x0020_Name>", stock);
            // WebMethodResults holds the text of the most recent Invoke.
            Assert.Equal(stock, WebInterfaceRemoting.WebMethodResults);

            // The table call must still return the first row when it runs through
            // Shop.WhileAnotherCallIsConnected.
            Assert.Contains("<ID>1</ID>", Shop.WhileAnotherCallIsConnected(() => WebInterfaceRemoting.Invoke("Shop", "Products", "Table", "GetFirstRow", new string[0], "four")));
        }

        [Fact]
        public void Invoke_turns_a_failure_into_an_error_message()
        {
            string error = WebInterfaceRemoting.Invoke("Shop", "Products", "Table", "DropTable", new string[0], "one");

            // An unknown table method does not throw to the caller; the exception's full text,
            // type name first, comes back wrapped in an ErrorMessage element.
            Assert.StartsWith("<ErrorMessage>System.Exception: No web method DropTable", error);
            Assert.EndsWith("</ErrorMessage>", error);
        }

        [Fact]
        public void GetWsdl_describes_the_operations()
        {
            string table = WebInterfaceRemoting.GetWsdl("Shop", "Products", "http://localhost/Shop/Products.asmx", "Table");
            Assert.Contains("<wsdl:operation name=\"GetRowAt\">", table);
            // The table method's int parameter is typed s:int in the schema, while the stored
            // procedure's parameter below is typed s:double.
            Assert.Contains("name=\"index\" type=\"s:int\"", table);
            // The soap address is the URL passed in, unchanged.
            Assert.Contains("<soap:address location=\"http://localhost/Shop/Products.asmx\"/>", table);

            string procedures = WebInterfaceRemoting.GetWsdl("Shop", "StoredProcedures", "http://localhost/Shop/StoredProcedures.asmx", "Stored_Procedure");
            Assert.Contains("<wsdl:operation name=\"ProductsInStock\">", procedures);
            Assert.Contains("name=\"MinimumQuantity\" type=\"s:double\"", procedures);

            Assert.Contains("<wsdl:operation name=\"ProductStock\">", WebInterfaceRemoting.GetWsdl("Shop", "Queries", "http://localhost/Shop/Queries.asmx", "Query"));
        }
    }
}
