/*
 * Holds one column's name together with two type names as plain strings. Function reads Name and
 * SystemType from each Column in its output table's Columns to generate field declarations and
 * typed assignments.
 */
using System;

namespace Solution
{
    [Serializable]
    public class Column
    {
        public Column()
        {
        }


        #region Data Members

        private string name;
        private string oleDbType;
        private string systemType;

        #endregion

        #region Properties

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
            }
        }

        public string OleDbType
        {
            get
            {
                return oleDbType;
            }
            set
            {
                this.oleDbType = value;
            }
        }

        public string SystemType
        {
            get
            {
                return systemType;
            }
            set
            {
                this.systemType = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The arguments run name, systemType, oleDbType, which is not the order the fields are
        /// declared in, so positional callers must follow this signature.
        /// </summary>
        public Column(string name, string systemType, string oleDbType)
        {
            this.name = name;
            this.systemType = systemType;
            this.oleDbType = oleDbType;
        }

        #endregion
    }
}
