/*
 * An empty internal serializable class with only a parameterless constructor.
 */
using System;
using FenraVio;
using System.Xml.Serialization;

namespace Solution
{
    [Serializable]
    class Group
    {
        public Group()
        {
        }
    }
}
