using System;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;

namespace Node.DEAdapter.DB
{
	/// <summary>
	/// A named value for a parameterized command, turned into the parameter of each provider. The
	/// name is given without its marker ("@" for SQL Server, ":" for Oracle); a null value goes as
	/// DBNull.
	/// </summary>
	public class Parameter
	{
		private string name;
		private object value;

		public Parameter(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public SqlParameter ConvertToSqlParameter()
		{
			return new SqlParameter(name.StartsWith("@") ? name : "@" + name, value ?? DBNull.Value);
		}

		public OleDbParameter ConvertToOleDbParameter()
		{
			return new OleDbParameter(name, value ?? DBNull.Value);
		}

		public OracleParameter ConvertToOracleParameter()
		{
			return new OracleParameter(name.TrimStart('@', ':'), value ?? DBNull.Value);
		}
	}
}
