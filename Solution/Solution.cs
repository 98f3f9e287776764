/*
 * An abstract base that owns a name, a destination folder and an array of web services, and
 * manages that array as a growable list. Adding resizes the array by one and appends the new
 * service. Removing shifts later entries down and shrinks the array, so the order of the remaining
 * services is kept. Index lookup compares with ==, while name lookup and ContainsWebService match
 * on Name and return the first hit. The link properties build localhost URLs from the name without
 * escaping it.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Solution
{
    [Serializable]
    public abstract class Solution
    {
        #region Data Members

        protected string name = "";
        /// <summary>
        /// Starts as an empty array. Add and remove replace it through Array.Resize, so an array
        /// obtained earlier from WebServices keeps its old contents.
        /// </summary>
        protected WebService[] webServices;
        protected string destinationFolder;

        #endregion

        #region Properties

        public abstract string Name
        {
            get; set;
        }

        public WebService[] WebServices
        {
            get
            {
                return webServices;
            }

            set
            {
                this.webServices = value;
            }
        }

        [Description("The HTTP link to the Web Service Description Language file hosted by the Peldador Web Interface. At the present the Peldador hosted WSDL only allows for the export of stored procedures.")]
        public string PeldadorWsdlLink
        {
            get
            {
                return "http://localhost/PeldadorWebInterface/WebService.aspx?SolutionName="
                    + this.name + "&RequestType=WSDL";
            }
        }

        [Description("The HTTP link to solutions that have been published and registered with IIS. Note that the solution must be published before this link will be available.")]
        public string BrowseSolutionLink
        {
            get
            {
                return "http://localhost/" + name;
            }
        }

        [Description("The HTTP link to the stored procedures web service that haa been published and registered with IIS. Note that the solution must be published before this link will be available.")]
        public string StoredProceduresWsdlLink
        {
            get
            {
                // The name appears twice: once as the folder and once as the file-name prefix
                // before "StoredProcedures.asmx?WSDL".
                return "http://localhost/" + name + "/" + this.name + "StoredProcedures.asmx?WSDL";
            }
        }

        public string DestinationFolder
        {
            get
            {
                return destinationFolder;
            }
            set
            {
                this.destinationFolder = value;
            }
        }

        #endregion

        #region Constructors

        public Solution()
        {
            webServices = new WebService[0];
        }

        public Solution(string name)
            : this()
        {
            this.name = name;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Matches with == rather than by Name and returns the first matching position, or -1.
        /// </summary>
        public int GetWebServiceIndex(WebService webService)
        {
            for (int i = 0; i < webServices.Length; ++i)
            {
                WebService ws = webServices[i];
                if (ws == webService)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Compares by Name, so this returns true even when a different object has the same name; a
        /// null argument throws on webService.Name.
        /// </summary>
        public bool ContainsWebService(WebService webService)
        {
            WebService ws = this.GetWebService(webService.Name);
            return ws != null;
        }

        /// <summary>
        /// An out-of-range index is ignored without an error. Example: [a,b,c] with index 1 shifts
        /// to [a,c,c] and is then resized to [a,c].
        /// </summary>
        public void RemoveWebServiceAt(int index)
        {
            if (index < 0 || index >= webServices.Length)
            {
                return;
            }
            for (int i = index; i < webServices.Length - 1; ++i)
            {
                webServices[i] = webServices[i + 1];
            }
            Array.Resize<WebService>(ref webServices, webServices.Length - 1);
        }

        /// <summary>
        /// Removes only the first position found by GetWebServiceIndex and reports whether anything
        /// was removed.
        /// </summary>
        public bool RemoveWebService(WebService webService)
        {
            int index = this.GetWebServiceIndex(webService);
            if (index != -1)
            {
                this.RemoveWebServiceAt(index);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void AddWebService(WebService webService)
        {
            // No duplicate or null check is made, so the same service can be appended more than
            // once.
            Array.Resize<WebService>(ref webServices, webServices.Length + 1);
            webServices[webServices.Length - 1] = webService;
        }

        /// <summary>
        /// Returns the first service whose Name equals the argument, or null when none does.
        /// </summary>
        public WebService GetWebService(string name)
        {
            foreach (WebService ws in webServices)
            {
                if (ws.Name == name)
                {
                    return ws;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return name;
        }

        #endregion
    }
}
