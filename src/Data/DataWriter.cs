/*
 * Writes changes from ADO.NET DataTables, or from XML describing rows, back to a database through
 * one shared OleDbConnection. The public save methods build insert, update and delete commands
 * with positional "?" placeholders from a table's columns and key list. They then walk the rows
 * and dispatch each one by RowState to the row helpers, which fill parameters in the same column
 * order the builders used. Columns flagged AutoIncrement are left out of both the SQL text and the
 * parameters, and SetAutoIncrementColumns can first flag identity columns read from SQL Server's
 * catalog. Public methods report failure by returning false with the exception message in ErrDesc,
 * while the row helpers throw instead.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Xml;
using System.Data.SqlClient;
using System.Text;

namespace altaTec.Data
{
	/// <summary>
	/// 数据库数据更新、插入、删除操作类。使用OleDb.
	/// </summary>
	public class DataWriter
	{
		/// <summary>
		/// Kept so GetAutoIncrementColumns can run its catalog query through its own adapter
		/// connection rather than the shared one.
		/// </summary>
		string _connString;

		/// <summary>
		/// Holds the last error message captured by a catch block; only Save(XmlDocument) clears
		/// it, so after a true result it may still hold an older message.
		/// </summary>
		string _errDesc;
		XmlDocument xmlDoc = new XmlDocument();
		
		/// <summary>
		/// Every command built here is bound to this one connection, so methods open it on demand
		/// and close it in finally blocks; the constructor replaces this initial instance.
		/// </summary>
		OleDbConnection cn = new OleDbConnection();
		/// <summary>
		/// Its DBType decides which catalog query GetAutoIncrementColumns runs.
		/// </summary>
		DatabaseConnectionInfo _dbInfo = new DatabaseConnectionInfo();

		#region 构造函数

		/// <summary>
		/// Parses the connection string for its database type and rebuilds the shared connection
		/// from it; nothing is opened until a write method runs.
		/// </summary>
		public DataWriter(string connectionString)
		{
			this._connString = connectionString;
			this._dbInfo.SetConnectionString(_connString);
			this.cn = new OleDbConnection(_connString);
		}
		#endregion

		#region 属性
	
		public string ErrDesc
		{
			get{return _errDesc;}
		}
		#endregion

		#region 保存更改方法

		/// <summary>
		/// sava changed data of datatable
		/// </summary>
		/// <param name="table">sync datatable</param>
		/// <returns></returns>
		public bool Save(DataTable dTable)
		{
			// Without a key no WHERE clause can be built and without a name there is no target, so
			// this returns false without setting ErrDesc.
			if(dTable.PrimaryKey.Length==0 || dTable.TableName.Length==0)
				return false;
			string primaryKeys = "";
			for(int i=0;i<dTable.PrimaryKey.Length;i++)
			{
				primaryKeys += dTable.PrimaryKey[i].ColumnName + ",";
			}
			// Example: key columns Id and Code give "Id,Code,", trimmed to "Id,Code", the
			// comma-separated form the overload splits back apart.
			primaryKeys = primaryKeys.Trim(',');
			return Save(dTable, dTable.TableName, primaryKeys);
		}
		/// <summary>
		/// sava changed data of datatable
		/// </summary>
		/// <param name="dTable">sync datatable</param>
		/// <param name="tableName">real table name</param>
		/// <param name="primaryKey">primary key columns separate by ','</param>
		public bool Save(DataTable dTable, string tableName, string primaryKey)
		{
			try
			{
				cn.Open();
				DataRow row;
				
				// All three commands are built once and reused; the row helpers clear and refill
				// their parameters for each row.
				OleDbCommand insertCommand = GetInsertCommand(dTable, tableName);
				OleDbCommand updateCommand = GetUpdateCommand(dTable, tableName, primaryKey);
				OleDbCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);

				// Unchanged and Detached rows fall through the switch and are not written;
				// RowState is never reset here, so calling Save again writes the same rows again.
				for (int i = 0; i < dTable.Rows.Count; i++) 
				{
					row = dTable.Rows[i];
					switch (row.RowState) 
					{
						case DataRowState.Added:
							// These commands carry no transaction, so InsertRow and UpdateRow
							// close the shared connection after each row and the next helper
							// reopens it.
							InsertRow(row, insertCommand);
							break;
						case DataRowState.Modified:
							UpdateRow(row, updateCommand, primaryKey);
							break;
						case DataRowState.Deleted:
							DeleteRow(row, deleteCommand, primaryKey);
							break;
					}
				}
				return true;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
			finally
			{
				cn.Close();
			}
		}
		/// <summary>
		/// Replaces every record of the table named after the DataTable with all of the DataTable's
		/// rows, whatever their RowState.
		/// </summary>
		public bool SaveComplete(DataTable dTable)
		{
			string tableName = dTable.TableName;
			return SaveComplete(dTable, tableName);
		}
		public bool SaveComplete(DataTable dTable, string tableName)
		{
			try
			{
				cn.Open();
				// 删除与插入在同一事务中：出错时关闭连接即回滚，原有记录不丢失
				OleDbTransaction transaction = cn.BeginTransaction();
				OleDbCommand command = new OleDbCommand();
				// With no WHERE clause, every existing record of tableName is removed before the
				// inserts.
				command.CommandText = "delete from " + tableName;
				command.Connection = cn;
				command.Transaction = transaction;
				command.ExecuteNonQuery();

				// Identity columns are flagged so the generated INSERT leaves them out and the
				// database assigns them.
				SetAutoIncrementColumns(dTable, tableName);
				OleDbCommand insertCommand = GetInsertCommand(dTable, tableName);
				// With a transaction set, InsertRow leaves the connection open between rows, which
				// the transaction needs to survive.
				insertCommand.Transaction = transaction;

				foreach (DataRow row in dTable.Rows) 
				{
					InsertRow(row, insertCommand);
				}
				transaction.Commit();
				return true;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
			finally
			{
				cn.Close();
			}
		}
		/// <summary>
		/// Has the same key and name requirements as Save(DataTable), but rows are written by
		/// deleting and reinserting rather than by UPDATE.
		/// </summary>
		public bool SaveNewest(DataTable dTable)
		{
			if(dTable.PrimaryKey.Length==0 || dTable.TableName.Length==0)
				return false;
			string primaryKeys = "";
			for(int i=0;i<dTable.PrimaryKey.Length;i++)
			{
				primaryKeys += dTable.PrimaryKey[i].ColumnName + ",";
			}
			primaryKeys = primaryKeys.Trim(',');
			return SaveNewest(dTable, dTable.TableName, primaryKeys);
		}
		public bool SaveNewest(DataTable dTable, string tableName, string primaryKey)
		{
			try
			{
				if(cn.State != ConnectionState.Open)
				{
					cn.Open();
				}

				DataRow row;
				
				// Every row, including Unchanged ones, first deletes the stored record by key; for
				// a Modified row that uses its original key value. No transaction wraps the delete
				// and insert pair.
				OleDbCommand insertCommand = GetInsertCommand(dTable, tableName);
				OleDbCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);

				for (int i = 0; i < dTable.Rows.Count; i++) 
				{
					row = dTable.Rows[i];
					//delete the record with the same primary key
					DeleteRow(row, deleteCommand, primaryKey);
					//insert the record, unless the row is deleted
					if(row.RowState != DataRowState.Deleted)
					{
						InsertRow(row, insertCommand);
					}
				}
				return true;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
			finally
			{
				cn.Close();
			}
		}
		/// <summary>
		/// Lets an OleDbDataAdapter dispatch rows by RowState; parameters are added with
		/// SourceColumn set, so the adapter reads each row's values itself instead of the row
		/// helpers filling them.
		/// </summary>
		public bool Update(DataTable dTable, string tableName, string primaryKey)
		{
			try
			{
				if(cn.State != ConnectionState.Open)
				{
					cn.Open();
				}

				OleDbDataAdapter adapter = new OleDbDataAdapter();
				adapter.InsertCommand = GetInsertCommand(dTable, tableName);
				adapter.UpdateCommand = GetUpdateCommand(dTable, tableName, primaryKey);
				string columnName;
				// Keys may be separated by ',' or ';', and a column counts as a key when its name
				// equals one of them ignoring case.
				string[] keys = primaryKey.Split(',', ';');
				for(int i=0;i<dTable.Columns.Count;i++)
				{
					columnName = dTable.Columns[i].ColumnName;
					adapter.InsertCommand.Parameters.Add("p" + i.ToString(),
						GetOleDbType(dTable.Columns[i].DataType), 0, columnName);
					if(!Array.Exists(keys, key => key.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
					{
						adapter.UpdateCommand.Parameters.Add("p" + i.ToString(),
							GetOleDbType(dTable.Columns[i].DataType), 0, columnName);
					}
				}

				adapter.DeleteCommand = GetDeleteCommand(tableName, keys);
				// Key parameters are appended after the SET parameters, matching the WHERE
				// placeholders that GetUpdateCommand puts last.
				foreach(string key in keys)
				{
					adapter.UpdateCommand.Parameters.Add("p01",
						GetOleDbType(dTable.Columns[key].DataType), 0, key);
					adapter.DeleteCommand.Parameters.Add("p1",
						GetOleDbType(dTable.Columns[key].DataType), 0, key);
				}
	
				// By default the adapter accepts changes on each row it writes, so RowState is
				// reset after a successful update.
				adapter.Update(dTable);
				return true;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
			finally
			{
				cn.Close();
			}
		}
		/// <summary>
		/// Adds one positional value per non-AutoIncrement column in column order, the same columns
		/// and order GetInsertCommand listed; the names p0, p1 and so on do not matter to OleDb's
		/// "?" placeholders. Example: columns Id (AutoIncrement), Name, Age give "insert into
		/// T(Name,Age) values(?,?)" bound to p1=Name and p2=Age.
		/// </summary>
		public void InsertRow(DataRow row, OleDbCommand insertCommand)
		{
			try
			{
				if(cn.State != ConnectionState.Open)
				{
					cn.Open();
				}

				insertCommand.Parameters.Clear();
				for(int i=0;i<row.Table.Columns.Count;i++)
				{
					if(row.Table.Columns[i].AutoIncrement)
					{
						continue;
					}

					insertCommand.Parameters.AddWithValue("p" + i.ToString(),
						(Convert.IsDBNull(row[i]))?DBNull.Value:row[i]);

				}
				insertCommand.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				// Closing the connection would end an open transaction, so it stays open when the
				// command has one; otherwise it is closed after every row.
				if(insertCommand.Transaction == null)
				{
					cn.Close();
				}
			}
		}
		/// <summary>
		/// 向指定的表插入单行记录
		/// </summary>
		/// <param name="row"></param>
		/// <param name="tableName"></param>
		/// <param name="ignoreAutoIncrement">忽略是否使用自增字段</param>
		/// <returns></returns>
		public bool InsertRow(DataRow row, string tableName, bool ignoreAutoIncrement)
		{
			// Flagging identity columns changes row.Table itself, so the flags persist for later
			// calls on that table.
			if (!ignoreAutoIncrement)
			{
				SetAutoIncrementColumns(row.Table, tableName);
			}
			return InsertRow(row, tableName);
		}
		/// <summary>
		/// 向指定的表插入单行记录
		/// </summary>
		/// <param name="row"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public bool InsertRow(DataRow row, string tableName)
		{
			try
			{
				OleDbCommand insertCommand = GetInsertCommand(row.Table, tableName);
				InsertRow(row, insertCommand);
				return true;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
		}
		public void SetAutoIncrementColumns(System.Data.DataTable dataTable)
		{
			SetAutoIncrementColumns(dataTable, dataTable.TableName);
		}
		public void SetAutoIncrementColumns(System.Data.DataTable dataTable, string tableName)
		{
			string[] columnName = GetAutoIncrementColumns(tableName);
			SetAutoIncrementColumns(dataTable, columnName);
		}
		/// <summary>
		/// Each name must be a column of dataTable; Columns[col] returns null for an unknown name,
		/// and setting AutoIncrement on it then throws.
		/// </summary>
		public void SetAutoIncrementColumns(System.Data.DataTable dataTable, string[] columnName)
		{
			foreach (string col in columnName)
			{
				dataTable.Columns[col].AutoIncrement = true;
			}
		}
		/// <summary>
		/// Reads identity column names for tableName through a separate adapter and connection, so
		/// the shared connection's state is not touched.
		/// </summary>
		private string[] GetAutoIncrementColumns(string tableName)
		{
			string[] autoIncrementColumns;

			string sql = string.Empty;
			switch (_dbInfo.DBType)
			{
				case DatabaseTypeEnum.SQLServer:
					sql = "select c.name from syscolumns c left join sysobjects t on c.id=t.id " +
						"left join systypes b on c.xusertype=b.xusertype " +
						"where t.name=? and columnproperty(c.id,c.name,'IsIdentity')=1";
					break;
				case DatabaseTypeEnum.Oracle:
					break;
				// Any database type other than SQL Server or Oracle is rejected with an exception.
				default:
					throw new Exception("未能解析连库字符串！");
			}
			OleDbDataAdapter adapter = new OleDbDataAdapter(sql, _connString);
			if (sql.Length > 0)
			{
				adapter.SelectCommand.Parameters.AddWithValue("name", tableName);
			}
			DataTable dt = new DataTable();
			adapter.Fill(dt);
			adapter.Dispose();

			// Returns one name per result row in query order, and an empty array when the table
			// has no identity column.
			autoIncrementColumns = new string[dt.Rows.Count];
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				autoIncrementColumns[i] = dt.Rows[i][0].ToString();
			}

			return autoIncrementColumns;
		}
		/// <summary>
		/// Behaves like the three-argument overload, but when ignoreAutoIncrement is false it first
		/// flags identity columns so the UPDATE neither sets nor binds them.
		/// </summary>
		public bool UpdateRow(DataRow row, string tableName, string primaryKey, bool ignoreAutoIncrement)
		{
			try
			{
				if (!ignoreAutoIncrement)
				{
					SetAutoIncrementColumns(row.Table, tableName);
				}
				
				OleDbCommand updateCommand = GetUpdateCommand(row.Table, tableName, primaryKey);
				UpdateRow(row, updateCommand, primaryKey);
				return true;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
		}
		/// <summary>
		/// 更新数据行
		/// </summary>
		/// <param name="row"></param>
		/// <param name="updateCommand">预先生成的更新命令对象</param>
		/// <param name="primaryKey">主键</param>
		public void UpdateRow(DataRow row, OleDbCommand updateCommand, string primaryKey)
		{
			try
			{
				if(cn.State != ConnectionState.Open)
				{
					cn.Open();
				}

				updateCommand.Parameters.Clear();
				string[] keys = primaryKey.Split(',', ';');
				for(int i=0;i<row.Table.Columns.Count;i++)
				{
					if(row.Table.Columns[i].AutoIncrement)
					{
						continue;
					}

					string columnName = row.Table.Columns[i].ColumnName;
					if(!Array.Exists(keys, key => key.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
					{
						updateCommand.Parameters.AddWithValue("p"+i.ToString(),
							(Convert.IsDBNull(row[i]))?DBNull.Value:row[i]);
					}
				}
				foreach(string key in keys)
				{
					updateCommand.Parameters.AddWithValue("p01", row[key]);
				}
				updateCommand.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				// Closes the shared connection after every row, whether or not the command has a
				// transaction.
				cn.Close();
			}
		}
		/// <summary>
		/// 更新数据行
		/// </summary>
		/// <param name="row"></param>
		/// <param name="tableName">实际要更新的数据表名</param>
		/// <param name="primaryKey">主键</param>
		public bool UpdateRow(DataRow row, string tableName, string primaryKey)
		{
			try
			{
				OleDbCommand updateCommand = GetUpdateCommand(row.Table, tableName, primaryKey);
				UpdateRow(row, updateCommand, primaryKey);
				return true;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
		}
		private void DeleteRow(DataRow row, OleDbCommand deleteCommand, string primaryKey)
		{
			DeleteRow(row, deleteCommand, primaryKey.Split(',', ';'));
		}
		/// <summary>
		/// Opens the shared connection if needed but leaves closing it to the caller.
		/// </summary>
		private void DeleteRow(DataRow row, OleDbCommand deleteCommand, string[] primaryKey)
		{
			if(cn.State != ConnectionState.Open)
			{
				cn.Open();
			}
			deleteCommand.Parameters.Clear();
			foreach(string key in primaryKey)
			{
				// Added and Detached rows have no Original version, so their current key values
				// are used. Every other state, including Deleted, which has no current version,
				// reads the Original values.
				switch(row.RowState)
				{
					case DataRowState.Detached :
					case DataRowState.Added :
						deleteCommand.Parameters.AddWithValue(key, row[key]);
						break;
					default:
						deleteCommand.Parameters.AddWithValue(key, row[key, DataRowVersion.Original]);
						break;
				}
			}
			deleteCommand.ExecuteNonQuery();
		}
		/// <summary>
		/// 删除数据库中指定的记录行。
		/// </summary>
		/// <param name="row"></param>
		/// <param name="tableName"></param>
		/// <param name="primaryKey">关键列，以','分隔，各列对应的值通过row.RowState取得</param>
		/// <returns></returns>
		public bool DeleteRow(DataRow row, string tableName, string primaryKey)
		{
			OleDbCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);
			try
			{
				cn.Open();
				DeleteRow(row, deleteCommand, primaryKey);
				return true;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
			finally
			{
				cn.Close();
			}
		}
		/// <summary>
		/// Binds exactly one value, so it fits a delete command with a single key column; nothing
		/// is read from a DataRow.
		/// </summary>
		public bool DeleteRow(string tableName, string primaryKey, object keyValue)
		{
			try
			{
				cn.Open();
				OleDbCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);
				deleteCommand.Parameters.Clear();
				deleteCommand.Parameters.AddWithValue(primaryKey, keyValue);
				deleteCommand.ExecuteNonQuery();
				return true;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
			finally
			{
				if(cn.State != ConnectionState.Closed)
					cn.Close();
			}
		}
		/// <summary>
		/// Defaults to save type 1, the row-by-row Save path.
		/// </summary>
		public bool Save(XmlDocument xmlDoc)
		{
			return Save(xmlDoc, 1);
		}
		/// <summary>
		/// Handles each element named table, whose name and key attributes choose the row elements
		/// and key columns passed to XmlToTable. A saveType of 0 writes through Update's data
		/// adapter and any other value through Save. The loop stops at the first table that fails,
		/// and with no table elements the result stays false.
		/// </summary>
		public bool Save(XmlDocument xmlDoc, byte saveType)
		{
			try
			{
				_errDesc = "";
				XmlNodeList tableNodes = xmlDoc.GetElementsByTagName("table");
				string tableName, primaryKey;
				bool result = false;
				foreach(XmlNode tableNode in tableNodes)
				{
					tableName = tableNode.Attributes["name"].Value;
					primaryKey = tableNode.Attributes["key"].Value;
					DataTable dTable = XmlToTable(xmlDoc, tableName, primaryKey);
					if(saveType == 0)
					{
						result = Update(dTable, tableName, primaryKey);
					}
					else
					{
						result = Save(dTable, tableName, primaryKey);
					}
					if(!result)
					{
						break;
					}
				}
				return result;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				return false;
			}
		}
		public DataTable XmlToTable(XmlDocument xmlDoc, string tableName, string primaryKey)
		{
			return XmlToTable(xmlDoc, tableName, primaryKey, true);
		}
		/// <summary>
		/// Expects the elements named tableName under the document element to follow a fixed
		/// layout. The first is a schema row whose child element names become columns and whose
		/// type attribute is a .NET type name such as System.Int32, resolved by Type.GetType. Each
		/// later element is a data row whose children fill the columns by position and whose state
		/// attribute is empty, insert, update or delete. With ignoreUnchanged, rows whose state is
		/// empty are skipped.
		/// </summary>
		public DataTable XmlToTable(XmlDocument xmlDoc, string tableName, string primaryKey, bool ignoreUnchanged)
		{
			DataTable dTable = new DataTable(tableName);
			try
			{
				XmlNodeList rowNodes = xmlDoc.DocumentElement.GetElementsByTagName(tableName);
				XmlNode colsNode = rowNodes[0];
				for(int i=0;i<colsNode.ChildNodes.Count;i++)
				{
					dTable.Columns.Add(colsNode.ChildNodes[i].Name,
						Type.GetType(colsNode.ChildNodes[i].Attributes["type"].Value));
				}
				string[] keys = primaryKey.Split(new char[]{',',';'});
				DataColumn[] pKeys = new DataColumn[keys.Length];
				for(int i=0;i<keys.Length;i++)
				{
					pKeys[i] = dTable.Columns[keys[i]];
				}
				dTable.PrimaryKey = pKeys;
					
				string updateType;
				for(int i=1; i<rowNodes.Count; i++)
				{
					DataRow row;
					// Every data row element needs a state attribute, even an empty one, or
					// Attributes["state"] is null and this throws; lowercasing lets Insert and
					// INSERT both match.
					updateType = rowNodes[i].Attributes["state"].Value.ToLower();
					if(ignoreUnchanged && updateType.Length == 0)
					{
						continue;
					}

					row = dTable.NewRow();
					for(int j=0;j<dTable.Columns.Count;j++)
					{
						// An element with no child node, such as an empty <Name/>, becomes DBNull;
						// otherwise its first child node's Value string is assigned.
						if(rowNodes[i].ChildNodes[j].FirstChild == null)
						{
							row[j] = DBNull.Value;
						}
						else
						{
							row[j] = rowNodes[i].ChildNodes[j].FirstChild.Value;
						}
					}
					dTable.Rows.Add(row);
					// Accepting first makes the row Unchanged, which SetAdded and SetModified
					// require, and makes Delete mark it Deleted with an Original version instead
					// of removing it as it would for an Added row.
					row.AcceptChanges();
					switch(updateType)
					{
						case "insert":
							row.SetAdded();
							break;
						case "update":
							row.SetModified();
							break;
						case "delete":
							row.Delete();
							break;
						// Any other state, and an empty one when ignoreUnchanged is false, leaves
						// the row Unchanged, so Save skips it.
						default:
							break;
					}
				}
				return dTable;
			}
			catch(Exception ex)
			{
				_errDesc = ex.Message;
				// Records the message in ErrDesc and rethrows, so Save(XmlDocument) stops in its
				// own catch.
				throw;
			}
		}
		
		/// <summary>
		/// Types the adapter parameters built in Update: enums map to Integer, long to Numeric, and
		/// double, float and decimal to Decimal, while any unlisted type, such as bool, falls back
		/// to VarChar.
		/// </summary>
		private OleDbType GetOleDbType(Type type)
		{
			OleDbType oleType = OleDbType.VarChar;
			if(type.Equals(typeof(int)) || type.IsEnum)
			{
				oleType = OleDbType.Integer;
			}
			else if(type.Equals(typeof(string)))
			{
				oleType = OleDbType.VarChar;
			}
			else if(type.Equals(typeof(long)))
			{
				oleType = OleDbType.Numeric;
			}
			else if(type.Equals(typeof(double)) || type.Equals(typeof(float)) || type.Equals(typeof(decimal)))
			{
				oleType = OleDbType.Decimal;
			}
			else if(type.Equals(typeof(DateTime)))
			{
				oleType = OleDbType.DBTimeStamp;
			}
			else if(type.Equals(typeof(byte[])))
			{
				oleType = OleDbType.Binary;
			}
			else if(type.Equals(typeof(Guid)))
			{
				oleType = OleDbType.Guid;
			}

			return oleType;
		}
		
		/// <summary>
		/// The placeholder count equals the number of non-AutoIncrement columns, which InsertRow
		/// relies on when binding.
		/// </summary>
		private OleDbCommand GetInsertCommand(DataTable table, string tableName)
		{
			OleDbCommand insertCommand = new OleDbCommand();
			StringBuilder colsBuilder = new StringBuilder();
			StringBuilder valsBuilder = new StringBuilder();
			const string INSERT_SQL_FORMAT = "insert into {0}({1}) values({2})";
			for(int i=0;i<table.Columns.Count;i++)
			{
				if(table.Columns[i].AutoIncrement)
				{
					continue;
				}
				string columnName = table.Columns[i].ColumnName;
				colsBuilder.Append(columnName);
				colsBuilder.Append(",");
				valsBuilder.Append("?,");
			}
			
			string insertSql = string.Format(INSERT_SQL_FORMAT, tableName,
				colsBuilder.ToString().TrimEnd(','), valsBuilder.ToString().TrimEnd(','));
			insertCommand.Connection = cn;
			insertCommand.CommandText = insertSql;
						
			return insertCommand;
		}

		/// <summary>
		/// SET lists non-key, non-AutoIncrement columns in column order and WHERE lists keys in the
		/// order given; key matching ignores case, so Id and ID name the same column.
		/// </summary>
		private OleDbCommand GetUpdateCommand(DataTable table, string tableName, string primaryKey)
		{
			OleDbCommand updateCommand = new OleDbCommand();
			updateCommand.Connection = cn;

			StringBuilder setBuilder = new StringBuilder();
			StringBuilder whereBuilder = new StringBuilder();
			const string UPDATE_SQL_FORMAT = "update {0} set {1} where {2}";
			string columnName;
			string[] keys = primaryKey.Split(',', ';');
			for(int i=0;i<table.Columns.Count;i++)
			{
				columnName = table.Columns[i].ColumnName;
				if(!Array.Exists(keys, key => key.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
				{
					if(!table.Columns[i].AutoIncrement)
						setBuilder.Append(columnName + "=?,");
				}
			}
			foreach(string key in keys)
			{
				whereBuilder.Append(key + "=? and ");
			}
			string setPart = setBuilder.ToString().TrimEnd(',');
			// Drops the trailing " and ", which is five characters. Example: keys "Id;Code" give
			// "Id=? and Code=? and ", cut to "Id=? and Code=?".
			string wherePart = whereBuilder.ToString(0, whereBuilder.Length - 5);
			string updateSql = string.Format(UPDATE_SQL_FORMAT, tableName, setPart, wherePart);
			updateCommand.CommandText = updateSql;
			return updateCommand;
		}

		private OleDbCommand GetDeleteCommand(string tableName, string primaryKey)
		{
			return GetDeleteCommand(tableName, primaryKey.Split(',', ';'));
		}
		/// <summary>
		/// Key names are used as given. Example: ["Id","Code"] give "delete from T where Id=? and
		/// Code=?".
		/// </summary>
		private OleDbCommand GetDeleteCommand(string tableName, string[] primaryKey)
		{
			OleDbCommand deleteCommand = new OleDbCommand();
			deleteCommand.Connection = cn;
			string whereClause = "";
			foreach(string key in primaryKey)
			{
				if(whereClause.Length > 0)
				{
					whereClause += " and ";
				}
				whereClause += key + "=?";
			}
			deleteCommand.CommandText = "delete from " + tableName
				+ " where " + whereClause;
			return deleteCommand;
		}

		#endregion
	}
}
