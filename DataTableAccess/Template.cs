/*
 * Loads a template from the embedded resources, lets callers replace literal tokens in it, and
 * writes or appends it to a file after filling each #...# placeholder. A placeholder is a dotted
 * property path read by reflection, starting from the web service or, if there is none, the stored
 * procedure. Optional Code: and Escape: prefixes choose how the value is formatted.
 * ReplaceTemplateText changes the stored text for all later writes, while WriteEmbedded's
 * replacement applies to its one write only.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Web.Services;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Principal;

namespace DataTableAccess
{
    // Template is used to read text from embedded resources. Perform text substitution and write template text to a file or several files.
    // This class is used in conjuction with Code Generation.
    public class Template
    {
        private string templateResourceText;
        private Solution.WebService webService;
        private Solution.StoredProcedure storedProcedure;
        // Text surrounding types for replacement
        public Regex substitutionRegx = new Regex(@"#(.+?)#");
        /// <summary>
        /// A replacement pattern must still capture the property path in group 1, because
        /// PerformSubstitution reads only that group.
        /// </summary>
        public Regex SubstitutionRegex { set { substitutionRegx = value; } }

        private bool includeUtfMarker = false;

        public Template()
        {
        }

        public Template(string templateResourceName, Solution.WebService webService, bool includeUtfMarker)
            : this(templateResourceName, webService)
        {
            // This flag affects full writes only; appends never write the marker.
            this.includeUtfMarker = includeUtfMarker;
        }

        public Template(string templateResourceName, Solution.WebService webService)
        {
            templateResourceText = ReadResourceText(templateResourceName);
            this.webService = webService;
        }

        public Template(string templateResourceName, Solution.StoredProcedure storedProcedure)
        {
            templateResourceText = ReadResourceText(templateResourceName);
            this.storedProcedure = storedProcedure;
        }

        // Read the text of an embedded text or byte resource.
        public string ReadResourceText(string resourceName)
        {
            // Byte resources are decoded as ASCII, so any byte above 0x7F becomes "?". A missing
            // resource gives null.
            object o = resourceManager.GetObject(resourceName);
            if ( o is byte[] )
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                return encoding.GetString((byte[])o);
            }
            return (string)o;
        }

        public void ReplaceTemplateText(string token, string replacement)
        {
            templateResourceText = templateResourceText.Replace(token, replacement);
        }

        public void WriteEmbedded(string token, string embeddedFilePath, string destinationFilePath)
        {
            // The file's text replaces every occurrence of the token. Placeholders inside that
            // text are filled as well, because substitution runs afterwards in Write.
            string embeddedText = File.ReadAllText(embeddedFilePath);
            string text = templateResourceText.Replace(token, embeddedText);
            Write(text, destinationFilePath, false);
        }

        public void Append(string destinationFilePath)
        {
            Write(templateResourceText, destinationFilePath, true);
        }

        public void Write( string destinationFilePath)
        {
            Write( templateResourceText, destinationFilePath, false );
        }

        private void Write(string text, string destinationFilePath, bool append)
        {
            // Placeholders are filled from the current property values on each write, so writing
            // the same template twice can give different text.
            string processedText = substitutionRegx.Replace(
                text, new MatchEvaluator(this.PerformSubstitution));
            if ( append )
                AppendTextToFile(destinationFilePath, processedText, includeUtfMarker);
            else WriteTextToFile(destinationFilePath, processedText, includeUtfMarker);
        }

        static private ResourceManager resourceManager = 
        new ResourceManager(typeof(global::DataTableAccess.Properties.Resources));

        private void WriteTextToFile(string filePath, string text, bool includeUtfMarker)
        {
            StreamWriter writer = new StreamWriter(filePath);
            try
            {
                if (includeUtfMarker)
                {
                    // These three bytes are the UTF-8 byte order mark. They reach the base stream
                    // before the writer flushes any text, so they come first in the file.
                    writer.BaseStream.WriteByte(0xef);
                    writer.BaseStream.WriteByte(0xbb);
                    writer.BaseStream.WriteByte(0xbf);
                }
                writer.Write(text);
            }
            finally
            {
                writer.Close();
            }
        }

        private void AppendTextToFile(string filePath, string text, bool includeUtfMarker)
        {
            // Opens the file in append mode and writes no marker, so an appended section never
            // puts one in the middle of the file.
            StreamWriter writer = new StreamWriter(filePath, true);
            try
            {
                writer.Write(text);
            }
            finally
            {
                writer.Close();
            }
        }

        // Called for each match of variable names to perform the text substitution
        public string PerformSubstitution(Match m)
        {
            if (m.Groups.Count > 0)
            {
                string methodName = m.Groups[1].Value;
                // For a match #Escape:X.Y# the group is "Escape:X.Y". The prefix is dropped,
                // property X is read from the starting object and Y from that value, and the
                // result is escaped.
                if (methodName.StartsWith("Code:"))
                    methodName = methodName.Replace("Code:", "");
                else if (methodName.StartsWith("Escape:"))
                    methodName = methodName.Replace("Escape:", "");

                string[] split = methodName.Split('.');

                object methodObject = null;
                if (webService != null)
                    methodObject = webService;
                else methodObject = storedProcedure;

                foreach (string method in split)
                {
                    string methodDescription = "none";
                    // If the property does not exist, pi is null and pi.Name throws, so the
                    // message shows "none". If the getter throws, the message shows the property
                    // name. In both cases the error is then rethrown.
                    try
                    {
                        PropertyInfo pi = methodObject.GetType().GetProperty(method);
                        methodDescription = pi.Name;
                        methodObject = pi.GetValue(methodObject, null);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Error invoking property: " + methodDescription);
                        throw e;
                    }
                }

                if (m.Groups[1].Value.StartsWith("Code:"))
                    return Solution.WebService.FormatCode(methodObject.ToString());
                else if (m.Groups[1].Value.StartsWith("Escape:"))
                    return Escape(methodObject.ToString());
                else
                    return methodObject.ToString();
            }
            return "";
        }

        private string Escape(string unformattedCode)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added before a
            // quote is not doubled again: a"b\ becomes a\"b\\.
            return unformattedCode.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
