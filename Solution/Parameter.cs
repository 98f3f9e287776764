/*
 * A serializable value type that pairs a parameter name with a type name and a test value.
 * Function reads Name and Type to build method signatures and command calls, and ToString shows
 * the name.
 */
using System;

namespace Solution
{
	[Serializable]
	public struct Parameter
	{
		#region Data Members

		private string name;
		private string type;
		private string testValue;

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

		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				this.type = value;
			}
		}

		public string TestValue
		{
			get
			{
				return testValue;
			}
			set
			{
				this.testValue = value;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The constructor sets TestValue to an empty string, whereas default(Parameter) leaves all
		/// three fields null.
		/// </summary>
		public Parameter( string name, string type)
		{
			this.name = name;
			this.type = type;
			this.testValue = "";
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			return name;
		}

		#endregion
	}
}
