/*
 * Drives the running site over HTTP at Shop.SiteUrl, checking the generated links, method lists
 * and input boxes, the friendly .asmx URLs, and the event log entry each request writes. Plain
 * requests use a new WebClient each time and so carry no session. The Browser class keeps cookies,
 * so one client stays in one ASP.NET session. The Invoke helper needs that: it fetches the test
 * page, copies its hidden form fields, fills in the parameter box and posts the form back as if
 * the Invoke button had been pressed.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The web interface as a browser uses it, over HTTP.
    /// </summary>
    public class WebTests
    {
        static string Get(string path)
        {
            // Each call builds a new WebClient, so no cookie is sent and each request starts a new
            // session.
            return new WebClient().DownloadString(Shop.SiteUrl + path);
        }

        [Fact]
        public void Default_lists_the_solutions()
        {
            Assert.Contains("<a href=\"/WebServices.aspx?SolutionName=Shop&WebServiceName=Shop&Type=Table\">Shop</a>", Get("Default.aspx"));
        }

        [Fact]
        public void WebServices_lists_the_services_with_type_and_wsdl_link()
        {
            string page = Get("WebServices.aspx?SolutionName=Shop");

            Assert.Contains("Products</a></td><td>Table</td><td><a href=\"/Shop/Products.asmx?WSDL\">", page);
            Assert.Contains("StoredProcedures</a></td><td>Stored_Procedure</td><td><a href=\"/Shop/StoredProcedures.asmx?WSDL\">", page);
            Assert.Contains("Queries</a></td><td>Query</td><td><a href=\"/Shop/Queries.asmx?WSDL\">", page);
        }

        [Fact]
        public void WebMethods_lists_the_methods_of_each_service()
        {
            Assert.Contains("WebMethodName=GetRowAt&Type=Table\">GetRowAt</a>", Get("WebMethods.aspx?SolutionName=Shop&WebServiceName=Products&Type=Table"));
            Assert.Contains(">ProductsInStock</a>", Get("WebMethods.aspx?SolutionName=Shop&WebServiceName=StoredProcedures&Type=Stored_Procedure"));
            Assert.Contains(">ProductStock</a>", Get("WebMethods.aspx?SolutionName=Shop&WebServiceName=Queries&Type=Query"));
        }

        const string GetRowAtTest = "WebMethodTest.aspx?SolutionName=Shop&WebServiceName=Products&WebMethodName=GetRowAt&Type=Table";

        [Fact]
        public void WebMethodTest_shows_a_text_box_per_parameter()
        {
            string procedure = Get("WebMethodTest.aspx?SolutionName=Shop&WebServiceName=StoredProcedures&WebMethodName=ProductsInStock&Type=Stored_Procedure");
            Assert.Contains("MinimumQuantity", procedure);
            // Both methods take exactly one parameter, so each page must hold exactly one text
            // box.
            Assert.Single(Regex.Matches(procedure, "type=\"text\""));
            Assert.Single(Regex.Matches(Get(GetRowAtTest), "type=\"text\""));
        }

        /// <summary>
        /// A client that keeps its cookies, and so its session, as a browser does.
        /// </summary>
        class Browser : WebClient
        {
            /// <summary>
            /// One container shared by all requests of this client, so the session cookie set by
            /// the first response is sent with the later ones.
            /// </summary>
            readonly CookieContainer cookies = new CookieContainer();

            protected override WebRequest GetWebRequest(Uri address)
            {
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
                request.CookieContainer = cookies;
                return request;
            }
        }

        static string Invoke(Browser browser, string value)
        {
            // The page is fetched first because the postback needs the hidden fields the page
            // carries, and the control names the page generates.
            string page = browser.DownloadString(Shop.SiteUrl + GetRowAtTest);
            NameValueCollection form = new NameValueCollection();
            // The pattern only matches hidden inputs whose attributes are written in the order
            // type, name, id, value.
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = hidden.Groups[2].Value;
            }
            // The first input whose name ends in parameterValue gets the value; GetRowAt has only
            // one.
            form[Regex.Match(page, "name=\"([^\"]+parameterValue)\"").Groups[1].Value] = value;
            // Posting the submit button's name with the value "Invoke" is what makes the server
            // treat the post as a click on that button.
            form[Regex.Match(page, "type=\"submit\" name=\"([^\"]+)\"").Groups[1].Value] = "Invoke";
            return Encoding.UTF8.GetString(browser.UploadValues(Shop.SiteUrl + GetRowAtTest, form));
        }

        [Fact]
        public void Invoke_button_shows_the_result_or_the_error()
        {
            Browser one = new Browser(), two = new Browser();
            // The two clients are separate sessions. Client two's failure must not replace client
            // one's result, which WebMethodResults.aspx still shows afterwards.
            Assert.Contains("<Product_x0020_Name>Bananas</Product_x0020_Name>", Invoke(one, "1"));
            // The text "first" cannot be converted to GetRowAt's int index, so the page shows a
            // wrapped FormatException.
            Assert.StartsWith("<ErrorMessage>System.FormatException", Invoke(two, "first"));
            Assert.Contains("<Product_x0020_Name>Bananas</Product_x0020_Name>", one.DownloadString(Shop.SiteUrl + "WebMethodResults.aspx"));
        }

        [Fact]
        public void Friendly_urls_reach_the_services()
        {
            Assert.Contains("<wsdl:operation name=\"GetRowAt\">", Get("Shop/Products.asmx?WSDL"));
            // The soap address must be the site URL plus the friendly path that was requested.
            Assert.Contains("<soap:address location=\"" + Shop.SiteUrl + "Shop/Products.asmx\"/>", Get("Shop/Products.asmx?WSDL"));
            Assert.Contains("<wsdl:operation name=\"ProductsInStock\">", Get("Shop/StoredProcedures.asmx?WSDL"));
            Assert.Contains("<wsdl:operation name=\"ProductStock\">", Get("Shop/Queries.asmx?WSDL"));
            Assert.Contains(">FilterSearch</a>", Get("Shop/Products.asmx"));
            Assert.Contains(">ProductsInStock</a>", Get("Shop/StoredProcedures.asmx"));
            string page = Get("Shop/");
            Assert.Contains("Stored_Procedure</td>", page);

            WebClient client = new WebClient();
            // The href is resolved against the "Shop/" URL, as a browser would resolve it, so the
            // link must also work from the friendly URL's folder. The WSDL must then be served as
            // text/xml.
            Uri wsdlLink = new Uri(new Uri(Shop.SiteUrl + "Shop/"), Regex.Match(page, "href=\"([^\"]*StoredProcedures.asmx\\?WSDL)\"").Groups[1].Value);
            Assert.Contains("<wsdl:operation name=\"ProductsInStock\">", client.DownloadString(wsdlLink));
            Assert.StartsWith("text/xml", client.ResponseHeaders[HttpResponseHeader.ContentType]);
        }

        [Fact]
        public void Each_request_leaves_an_event_log_entry()
        {
            // MONO_EVENTLOG_TYPE must be set and start with "local:". The rest is a folder in
            // which each log entry is one file under the log's name, so counting files counts
            // entries.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length), "Application");
            int before = Directory.GetFiles(folder).Length;

            Get("Shop/");

            string[] after = Directory.GetFiles(folder);
            Assert.Equal(before + 1, after.Length);
            // One of the files must hold the entry the Shop/ request wrote, with its solution name
            // and path part count.
            Assert.Contains(after, f => File.ReadAllText(f).Contains("solutionName=Shop, parts.Length=3"));
        }
    }
}
