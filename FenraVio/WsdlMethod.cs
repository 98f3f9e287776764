/*
 * Serializable records naming a method and its parameters, by name only.
 */
using System;

namespace FenraVio
{
    [Serializable]
    public class WsdlMethod
    {
        public string Name;
        public WsdlParameter[] Parameters;
    }

    [Serializable]
    public class WsdlParameter
    {
        public string Name;
    }
}
