using System;

namespace FenraVio
{
    /// <summary>
    /// Something the service grants access to (a web service, stored procedure or query), known by
    /// its SecurityEntityName.
    /// </summary>
    [Serializable]
    public abstract class SecurityEntity
    {
        public abstract string SecurityEntityName
        {
            get;
        }
    }
}
