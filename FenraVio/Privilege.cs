/*
 * Access kinds checked by the service: reads, writes, execution.
 */
using System;

namespace FenraVio
{
    [Serializable]
    public class Privilege
    {
        public enum AccessType
        {
            Read,
            Write,
            Execute
        }
    }
}
