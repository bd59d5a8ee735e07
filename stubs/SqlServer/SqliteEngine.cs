// Stand-in for SQL Server: the database side. It is not SQL Server; it turns the T-SQL that the
// project sends into SQLite's dialect (SELECT TOP n, INFORMATION_SCHEMA.TABLES, SYSOBJECTS,
// CREATE PROCEDURE) and runs it on one SQLite file per database name. See README.md.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	/// <summary>
	/// A column of a result, with what SQLite tells of its declared type and base table.
	/// </summary>
	public class ColumnInfo
	{
		public string Name;
		public string DeclType;
		public string BaseTable;
		public string BaseColumn;
		public bool IsKey;
	}

	/// <summary>
	/// The outcome of one statement: a result set (Columns and Rows), or a count of rows changed.
	/// </summary>
	public class StatementResult
	{
		public ColumnInfo[] Columns;
		public ArrayList Rows = new ArrayList();
		public int RecordsAffected = -1;
		public bool Browse;
	}

	/// <summary>
	/// One session's connection to a database file, with the session's SET options.
	/// </summary>
	public class SqliteEngine
	{
		private SqliteConnection connection;
		public bool FmtOnly;
		public bool Browse;
		public bool InTransaction;

		public SqliteEngine(string folder, string database)
		{
			connection = new SqliteConnection("Data Source=" + FileOf(folder, database) + ";Journal Mode=WAL;Default Timeout=30");
			connection.Open();
			Run("CREATE TABLE IF NOT EXISTS __proc (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)");
		}

		public static string FileOf(string folder, string database)
		{
			return Path.Combine(folder, database.ToLowerInvariant() + ".db");
		}

		/// <summary>
		/// The batches of a script, split at lines that hold only GO.
		/// </summary>
		public static string[] SplitScript(string script)
		{
			return Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
		}

		public void Close()
		{
			if (InTransaction)
				Rollback();
			connection.Close();
		}

		public void Begin()
		{
			if (!InTransaction)
				Run("BEGIN");
			InTransaction = true;
		}

		public void Commit()
		{
			if (InTransaction)
				Run("COMMIT");
			InTransaction = false;
		}

		public void Rollback()
		{
			if (InTransaction)
				Run("ROLLBACK");
			InTransaction = false;
		}

		/// <summary>
		/// What sp_reset_connection does: an open transaction is rolled back and the options reset.
		/// </summary>
		public void Reset()
		{
			Rollback();
			FmtOnly = false;
			Browse = false;
		}

		private void Run(string sql)
		{
			SqliteCommand cmd = connection.CreateCommand();
			cmd.CommandText = sql;
			cmd.ExecuteNonQuery();
			cmd.Dispose();
		}

		/// <summary>
		/// Runs a batch of T-SQL with the named parameter values; each statement adds its result
		/// to results. SET @x = expression and SELECT @x = expression FROM ... give the parameter
		/// a value; RETURN n ends the batch and gives n as its return status.
		/// </summary>
		public int Execute(string batch, Hashtable parameters, ArrayList results)
		{
			if (results == null)
				results = new ArrayList();
			if (parameters == null)
				parameters = new Hashtable(StringComparer.OrdinalIgnoreCase);
			int status = 0;
			if (Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") != null)
				Console.Error.WriteLine("SQL: " + batch);
			Match proc = Regex.Match(batch, @"^\s*create\s+proc(?:edure)?\s+([\w\.\[\]]+)(.*?)\bas\b(.*)$",
				RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (proc.Success)
			{
				CreateProcedure(proc.Groups[1].Value.Trim('[', ']'), proc.Groups[2].Value, proc.Groups[3].Value);
				return status;
			}
			// SqlClient appends the SET that ends browse or format-only mode without a semicolon.
			batch = Regex.Replace(batch, @"\bSET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\b", ";$0;", RegexOptions.IgnoreCase);
			bool executed = false;
			foreach (string statement in SplitStatements(batch))
			{
				Match set = Regex.Match(statement, @"^\s*set\s+(\w+)\s+(\w+)\s*$", RegexOptions.IgnoreCase);
				if (set.Success)
				{
					bool on = set.Groups[2].Value.ToUpperInvariant() == "ON";
					string option = set.Groups[1].Value.ToUpperInvariant();
					if (option == "FMTONLY")
						FmtOnly = on;
					else if (option == "NO_BROWSETABLE")
						Browse = on;
					continue;
				}
				executed = true;
				Match assign = Regex.Match(statement, @"^\s*(?:set|select)\s+(@\w+)\s*=\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				if (assign.Success)
				{
					parameters[assign.Groups[1].Value] = FirstValue(assign.Groups[2].Value, parameters);
					continue;
				}
				Match exit = Regex.Match(statement, @"^\s*return\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				if (exit.Success)
				{
					if (exit.Groups[1].Value.Trim().Length > 0)
						status = Convert.ToInt32(FirstValue(exit.Groups[1].Value, parameters));
					break;
				}
				results.Add(ExecuteStatement(Translate(statement), parameters));
			}
			// SqlClient sends the options of a parameterized command in a batch of their own
			// before it, and need not send the batch that turns them off: they hold until a
			// request has run statements.
			if (executed)
			{
				FmtOnly = false;
				Browse = false;
			}
			return status;
		}

		/// <summary>
		/// The first value that SELECT gives for an expression, or NULL where it gives no row.
		/// </summary>
		private object FirstValue(string expression, Hashtable parameters)
		{
			StatementResult result = ExecuteStatement(Translate("SELECT " + expression), parameters);
			return result.Rows.Count > 0 ? ((object[])result.Rows[0])[0] : DBNull.Value;
		}

		/// <summary>
		/// Runs a procedure kept by CREATE PROCEDURE, its parameters bound by name; parameters
		/// gets the values that the body gives them, and the return status is returned. In the
		/// body, a line that begins with SET @, SELECT @ or RETURN begins a statement.
		/// </summary>
		public int CallProcedure(string name, Hashtable parameters, ArrayList results)
		{
			SqliteCommand cmd = connection.CreateCommand();
			cmd.CommandText = "SELECT params, body FROM __proc WHERE name = @name";
			cmd.Parameters.Add(new SqliteParameter("@name", name.Trim('[', ']')));
			string declared = null;
			string body = null;
			using (SqliteDataReader reader = cmd.ExecuteReader())
			{
				if (reader.Read())
				{
					declared = reader.GetString(0);
					body = reader.GetString(1);
				}
			}
			if (body == null)
				throw new SqliteException("Could not find stored procedure '" + name + "'.");
			Hashtable values = new Hashtable(StringComparer.OrdinalIgnoreCase);
			foreach (string p in declared.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				values[p] = DBNull.Value;
			foreach (DictionaryEntry entry in parameters)
				values[entry.Key] = entry.Value;
			body = Regex.Replace(body, @"^\s*(?=(?:set|select)\s+@|return\b)", ";", RegexOptions.IgnoreCase | RegexOptions.Multiline);
			int status = Execute(body, values, results);
			foreach (object key in new ArrayList(parameters.Keys))
				parameters[key] = values[key];
			return status;
		}

		private void CreateProcedure(string name, string declaration, string body)
		{
			StringBuilder names = new StringBuilder();
			foreach (Match m in Regex.Matches(declaration, @"@\w+"))
				names.Append(m.Value).Append(',');
			SqliteCommand cmd = connection.CreateCommand();
			cmd.CommandText = "INSERT OR REPLACE INTO __proc (name, params, body) VALUES (@name, @params, @body)";
			cmd.Parameters.Add(new SqliteParameter("@name", name));
			cmd.Parameters.Add(new SqliteParameter("@params", names.ToString()));
			cmd.Parameters.Add(new SqliteParameter("@body", body));
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// The T-SQL that SQLite lacks, in SQLite's words.
		/// </summary>
		public static string Translate(string sql)
		{
			Match top = Regex.Match(sql, @"^(\s*select\s+(?:distinct\s+)?)top\s+\(?(\d+)\)?\s+", RegexOptions.IgnoreCase);
			if (top.Success)
				sql = top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
			sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLES\b",
				"(SELECT 'main' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, "
				+ "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master "
				+ "WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name NOT LIKE '\\_\\_%' ESCAPE '\\')",
				RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bSYSOBJECTS\b", "(SELECT name AS NAME, 'P' AS XTYPE FROM __proc)", RegexOptions.IgnoreCase);
			return sql;
		}

		/// <summary>
		/// Splits a batch at the semicolons that stand outside quotes, brackets and comments.
		/// </summary>
		public static ArrayList SplitStatements(string batch)
		{
			ArrayList statements = new ArrayList();
			StringBuilder current = new StringBuilder();
			char quote = '\0';
			for (int i = 0; i < batch.Length; i++)
			{
				char c = batch[i];
				if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if (c == '\'' || c == '"')
					quote = c;
				else if (c == '[')
					quote = ']';
				else if (c == '-' && i + 1 < batch.Length && batch[i + 1] == '-')
				{
					while (i < batch.Length && batch[i] != '\n')
						i++;
					continue;
				}
				else if (c == ';')
				{
					AddStatement(statements, current);
					continue;
				}
				current.Append(c);
			}
			AddStatement(statements, current);
			return statements;
		}

		private static void AddStatement(ArrayList statements, StringBuilder current)
		{
			string statement = current.ToString().Trim();
			if (statement.Length > 0)
				statements.Add(statement);
			current.Length = 0;
		}

		private StatementResult ExecuteStatement(string sql, Hashtable parameters)
		{
			StatementResult result = new StatementResult();
			result.Browse = Browse;
			bool query = Regex.IsMatch(sql, @"^\s*\(?\s*(select|with|pragma|values)\b", RegexOptions.IgnoreCase);
			if (FmtOnly && !query)
				return result;
			SqliteCommand cmd = connection.CreateCommand();
			cmd.CommandText = sql;
			foreach (DictionaryEntry entry in parameters)
			{
				string name = (string)entry.Key;
				if (Regex.IsMatch(sql, Regex.Escape(name) + @"\b", RegexOptions.IgnoreCase))
					cmd.Parameters.Add(new SqliteParameter(name, entry.Value));
			}
			try
			{
				if (!query)
				{
					result.RecordsAffected = cmd.ExecuteNonQuery();
					return result;
				}
				using (SqliteDataReader reader = cmd.ExecuteReader())
				{
					DataTable schema = reader.GetSchemaTable();
					result.Columns = new ColumnInfo[reader.FieldCount];
					for (int i = 0; i < reader.FieldCount; i++)
					{
						ColumnInfo column = new ColumnInfo();
						column.Name = reader.GetName(i);
						column.DeclType = reader.GetDataTypeName(i);
						DataRow row = schema.Rows[i];
						column.BaseTable = row["BaseTableName"] as string;
						column.BaseColumn = row["BaseColumnName"] as string;
						column.IsKey = row["IsKey"] is bool && (bool)row["IsKey"];
						result.Columns[i] = column;
					}
					while (!FmtOnly && reader.Read())
					{
						object[] values = new object[reader.FieldCount];
						for (int i = 0; i < values.Length; i++)
						{
							try
							{
								values[i] = reader.GetValue(i);
							}
							catch (Exception)
							{
								values[i] = reader.IsDBNull(i) ? (object)DBNull.Value : reader.GetString(i);
							}
						}
						result.Rows.Add(values);
					}
				}
				return result;
			}
			finally
			{
				cmd.Dispose();
			}
		}
	}
}
