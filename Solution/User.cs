/*
 * Holds a login name, a password and a privileges array for one user. The constructors set only
 * the login name and the password, and the single-argument form uses an empty password. Name and
 * Privileges only expose their fields, and nothing in this class assigns either field.
 */
using System;
using FenraVio;
using System.Xml.Serialization;

namespace Solution
{
	[Serializable]
	public class User
	{
		#region Data Members

		private string name;
		private string userName;
		private string password;
		private Privilege[] privileges;

		#endregion

        #region Constructors

        public User(string userName)
		{
            this.userName = userName;
            password = "";
        }

		/// <summary>
		/// The password is stored exactly as given, and no property in this class exposes it or the
		/// login name.
		/// </summary>
		public User(string userName, string password)
		{
            this.userName = userName;
            this.password = password;
        }
		
		#endregion

		#region Properties

		public string Name
		{
			get
			{
				return name;
			}
		}

		public Privilege[] Privileges
		{
			get
			{
				return privileges;
			}
		}

		#endregion
	}
}
