/*
 * A Solution bound to a Database that pushes its settings out to the web services it holds.
 * Setting the quote strings, connection string or name writes the value into every non-null
 * service. The quote strings also go into each service's DatabaseTable, and the connection string
 * also goes into the database. The getters read the value back from the first service and fall
 * back to a default when there are none. The lookup methods pick the first service of the
 * stored-procedure or SQL type and pass name lookups on to it.
 */
using System;
using FenraVio;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Solution
{
	[Serializable]
	public class DataLayer : Solution
	{
        #region Data Members

		/// <summary>
		/// Besides being exposed, this is written by the ConnectionString setter and supplies the
		/// base name in the Database constructor.
		/// </summary>
		private Database database;
		private object tag;

        /// <summary>
        /// Both flags start false and are only stored here, with no logic attached in this class.
        /// </summary>
        private bool executeStoredProcedures = false;
        private bool createSourceCode = false;

		#endregion

        #region Properties

        public bool CreateSourceCode
        {
            get
            {
                return createSourceCode;
            }

            set
            {
                createSourceCode = value;
            }
        }

        [Browsable(false)]
		public Database Database
		{
			get
			{
				return database;
			}
			set
			{
				this.database = value;
			}
		}

        [Browsable(false)]
		public bool ExecuteStoredProcedures
		{
			get
			{
				return executeStoredProcedures;
			}
			set
			{
				this.executeStoredProcedures = value;
			} 
        }

        public string OpenQuoteString
        {
            get
            {
                // The setter writes the same value to each service, so the first one tells it.
                if( webServices != null && webServices.Length > 0 )
                {
                    return webServices[ 0 ].OpenQuoteString;
                }
                // When no service exists, this literal yields the two characters backslash and
                // double quote.
                return "\\\"";
            }
            // Nothing is stored on the DataLayer itself, so a value set while webServices is null
            // or empty is dropped, and the getter then returns the default.
            set
            {
                if( webServices != null )
                {
                    foreach( WebService s in webServices )
                    {
                        if (s != null)
                        {
                            s.OpenQuoteString = value;
                            if (s.DatabaseTable != null)
                            {
                                s.DatabaseTable.OpenQuoteString = value;
                            }
                        }
                    }
                }
            }
        }

        public string ConnectionString
        {
            get
            {
                if (webServices != null && webServices.Length > 0)
                {
                    return webServices[0].ConnectionString;
                }
                // The getter reads only the first service, never the database, even though the
                // setter writes both.
                return "";
            }
            // The database is updated first and then each non-null service; unlike the quote
            // strings, no DatabaseTable is touched here.
            set
            {
                if (database != null)
                {
                    database.ConnectionString = value;
                }
                if (webServices != null)
                {
                    foreach (WebService s in webServices)
                    {
                        if (s != null)
                        {
                            s.ConnectionString = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OpenQuoteString: the getter reads from the first service and the setter fans out
        /// to each service and its DatabaseTable.
        /// </summary>
        public string CloseQuoteString
        {
            get
            {
                if( webServices != null && webServices.Length > 0 )
                {
                    return webServices[ 0 ].CloseQuoteString;
                }
                return "\\\"";
            }
            set
            {
                if( webServices != null )
                {
                    foreach( WebService s in webServices )
                    {
                        if( s != null )
                        {
                            s.CloseQuoteString = value;
                            if( s.DatabaseTable != null )
                            {
                                s.DatabaseTable.CloseQuoteString = value;
                            }
                        }
                    }
                }
            }
        }

        [Browsable(false)]
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

		/// <summary>
		/// Setting the name also copies it into DataLayerName on every non-null service, keeping
		/// Function-side names in step with the data layer.
		/// </summary>
		public override string Name
		{
			get
			{
				return name;
			}
			set
			{
                this.name = value;
                if (webServices != null)
                {
                    foreach (WebService ws in webServices)
                    {
                        if (ws != null)
                        {
                            ws.DataLayerName = value;
                        }
                    }
                }
			}
        }
        #endregion

        #region Constructors

        public DataLayer()
		{
		}

		/// <summary>
		/// The base name comes from database.Name, so passing null throws NullReferenceException
		/// before the field is assigned.
		/// </summary>
		public DataLayer(Database database)
            : base(database.Name)
		{
			this.database = database;
		}
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the first service, in array order, whose type is StoredProcedure, or null when
        /// none matches.
        /// </summary>
        public WebService GetStoredProcedureWebService()
		{
			foreach(WebService ws in this.webServices)
			{
				if(ws.WebServiceType==WebService.Types.StoredProcedure)
				{
					return ws;
				}
			}
			return null;
		}

		public WebService GetQueriesWebService()
		{
			foreach(WebService ws in this.webServices)
			{
				if(ws.WebServiceType==WebService.Types.Sql)
				{
					return ws;
				}
			}
			return null;
		}

		/// <summary>
		/// Gives null when there is no stored-procedure service; otherwise the result is whatever
		/// that service's own lookup returns.
		/// </summary>
		public StoredProcedure GetStoredProcedure(string storedProcedureName)
		{
			WebService ws = this.GetStoredProcedureWebService();
            if (ws != null)
            {
                return ws.GetStoredProcedure(storedProcedureName);
            }
            return null;
        }

		/// <summary>
		/// Same shape as GetStoredProcedure, but it uses the first Sql-type service.
		/// </summary>
		public Query GetQuery(string queryName)
		{
			WebService ws = this.GetQueriesWebService();
            if (ws != null)
            {
                return ws.GetQuery(queryName);
            }
            return null;
        }
        #endregion 
    }
}
