using System;
using System.Collections;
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

		/// <summary>
		/// Puts value in place of the placeholder that stands from start to end in command, for an
		/// adapter of dbType: as a parameter added to parameters where the placeholder stands bare or
		/// as a whole quoted literal, else as text with its quotes doubled inside the literal that
		/// holds it. end is moved to the last character put in.
		/// </summary>
		public static string Replace(string command, int start, ref int end, string value, byte dbType, ArrayList parameters)
		{
			bool quoted = command.Substring(0, start).Split('\'').Length % 2 == 0;
			string text = value.Replace("'", "''");
			if(!quoted || (command[start - 1] == '\'' && end + 1 < command.Length && command[end + 1] == '\''))
			{
				string name = "p" + parameters.Count;
				parameters.Add(new Parameter(name, value));
				text = dbType == Phrase.ValueMSSql ? "@" + name : dbType == Phrase.ValueOracle ? ":" + name : "?";
				if(quoted)
				{
					start--;
					end++;
				}
			}
			command = command.Remove(start, end - start + 1).Insert(start, text);
			end = start + text.Length - 1;
			return command;
		}
	}
}
