using System.Text.RegularExpressions;

namespace FenraVio
{
    public class Template
    {
        /// <summary>
        /// Turns a name into a C# identifier: "Product Name" becomes ProductName.
        /// </summary>
        public static string FormatCode(string unformattedCode)
        {
            string code = Regex.Replace(unformattedCode, @"[^\w]", "");
            if (code.Length > 0 && char.IsDigit(code[0]))
            {
                code = "_" + code;
            }
            return code;
        }
    }
}
