/*
 * Runs SQL over ODBC for test steps. The constructor resolves the query, either from a file or as
 * inline text with variables replaced, and builds the connection string from parameters.
 * GetDataFromDatabase, verifyDatabase or RunSqlQuery then execute it. Results are written into
 * framework variables or compared with expected values from a test-data row. Error messages show
 * the connection string with its password masked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Text.RegularExpressions;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System.IO;

namespace garnoren
{
    class database
    {
        string query = string.Empty;
        string queryLocation = string.Empty;
        string connString = string.Empty;
        /// <summary>
        /// Both timeouts are in seconds; queryTimeout is replaced by the GlobalTimeout parameter
        /// when that parses as an integer, and it also bounds the retry loop in RunSqlQuery.
        /// </summary>
        int connTimeout = 60;
        int queryTimeout = 120;

        public database(string sqlQuery, string dbHint="")
        {
            queryLocation= utility.getVariable("DBQueryFilePath");

            try
            {
                // Text whose last dot-separated part is "sql" in any case is read as a file under
                // DBQueryFilePath, so "users.sql" reads DBQueryFilePath/users.sql; anything else
                // is used directly as the SQL text.
                if (sqlQuery.Split('.').Last().ToLower().Equals("sql"))
                {
                    query = File.ReadAllText(Path.Combine(queryLocation,sqlQuery));
                }
                else
                {
                    query = sqlQuery;
                }
                query = utility.replacevariables(query);
            }
            catch (Exception ex)
            {
                throw ex;
            }


            connString=utility.getParameter("DBConnectionString");
            // An empty hint falls back to the DefaultDb parameter. The hint is itself a parameter
            // name, and that parameter's value replaces {DbServerName} in the connection string.
            if (string.IsNullOrWhiteSpace(dbHint))
            {
                dbHint=utility.getParameter("DefaultDb");
            }
            var dbServerName=utility.getParameter(dbHint);
            connString = connString.Replace("{DbServerName}", dbServerName);

            try
            {
                queryTimeout=int.Parse(utility.getParameter("GlobalTimeout"));
            }
            catch
            {

            }
        }

        private string maskedConnString()
        {
            // Masks whatever follows pwd= or password=, in any case, up to the next semicolon;
            // "Uid=a;Pwd=x y;" becomes "Uid=a;Pwd=*****;", keeping the key's original case.
            return Regex.Replace(connString, @"(pwd|password)\s*=\s*[^;]*", "$1=*****", RegexOptions.IgnoreCase);
        }

        public void GetDataFromDatabase()
        {
            try
            {
                var queryResultData = RunSqlQuery(true);

                // Zero rows is treated as an error, not as an empty result.
                if (queryResultData.Rows.Count.Equals(0))
                {
                    throw new Exception("No data was retrieved from database." + Environment.NewLine + "Connection String: " + maskedConnString() + Environment.NewLine + "Sql Query: " + query);
                }

                //Get Data
                var records = 1;
                // One row, chosen by generaterandomnumber(1, row count), also fills the plain
                // column variables; if that call throws, the first row is used.
                var dataRequired=1;
                try
                {
                    dataRequired=utility.generaterandomnumber(1,queryResultData.Rows.Count);
                }
                catch{
                    //do nothing
                }

                foreach (DataRow aRecord in queryResultData.Rows)
                {
                    foreach (DataColumn column in queryResultData.Columns)
                    {
                        var key = column.ColumnName;
                        var value = aRecord[key].ToString();

                        // Every row is stored under a 1-based index, such as Name[1] and Name[2];
                        // only the chosen row also sets Name and appends key:=value to the step
                        // remark.
                        utility.setVariable(key + "[" + records + "]", value);

                        if (records.Equals(dataRequired))
                        {
                            utility.setVariable(key, value);
                            parameters.logStepRemark = parameters.logStepRemark + key + ":=" + value + "; ";
                        }
                    }
                    records++;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void verifyDatabase(DataRow expectedData, Dictionary<string, string> dicModifier)
        {
            try
            {
                var queryResultData = RunSqlQuery(true);

                if (queryResultData.Rows.Count.Equals(0))
                {
                    throw new Exception("No data was retrieved from database." + Environment.NewLine + "Connection String: " + maskedConnString() + Environment.NewLine + "Sql Query: " + query);
                }

                //Get Data
                var aRecord = queryResultData.Rows[0];
                // Only the first row is checked; each column is compared with the expected row's
                // param column of the same 1-based position, so the second column is checked
                // against param2.
                int totalColumns=aRecord.Table.Columns.Count;

                for (var ctr=0; ctr<totalColumns; ctr++)
                {
                    var key = aRecord.Table.Columns[ctr].ColumnName;
                    var actualValue = aRecord[key].ToString();

                    var expectedValue = expectedData["param" + (ctr +1).ToString()].ToString();
                    expectedValue = utility.replacevariables(expectedValue);

                    if (utility.doesAttributeMatch(expectedValue, actualValue, dicModifier, false))
                    {
                        parameters.logStepRemark = parameters.logStepRemark + "actual=" + actualValue + ", expected=" + expectedValue + ", matched=true;";
                    }
                    else
                    {
                        // The first mismatch throws, so later columns are not compared; the remark
                        // built so far is appended to the message.
                        throw new Exception("Database verification failed:" + Environment.NewLine + "actual=" + actualValue + ", expected=" + expectedValue + ", matched=false;" + parameters.logStepRemark);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable RunSqlQuery(bool isSelectQuery=true)
        {
            var sqlResult = new DataTable();
            OdbcDataReader sqlReader=null;

            var sqlConn = new OdbcConnection(connString);
            sqlConn.ConnectionTimeout = connTimeout;

            try
            {
                sqlConn.Open();
            }
            catch (Exception ex)
            {
                sqlConn.Dispose();
                throw ex;
            }

            try
            {
                var sqlCommand = new OdbcCommand(query, sqlConn);
                sqlCommand.CommandTimeout = queryTimeout;
                var sqlReadingStartTime=DateTime.Now;

                if (isSelectQuery)
                {
                    // For selects the query is re-run until it returns rows or queryTimeout
                    // seconds have passed since the first run; the last reader is loaded even if
                    // it has no rows, giving an empty table.
                    do
                    {
                        if (sqlReader != null)
                        {
                            sqlReader.Close();
                        }
                        sqlReader = sqlCommand.ExecuteReader();
                    }while((DateTime.Now - sqlReadingStartTime).TotalSeconds< queryTimeout && ! sqlReader.HasRows);
                    sqlResult.Load(sqlReader);
                }
                else
                {
                    sqlCommand.ExecuteNonQuery();
                }
                // The connection is closed and disposed on both the success and failure paths.
                sqlConn.Close();
                sqlConn.Dispose();
                
                return sqlResult;
            }
            catch (Exception ex)
            {
                sqlConn.Close();
                sqlConn.Dispose();
                // Wraps the error with the masked connection string and the query text.
                throw new Exception("Exception: " + ex.Message + Environment.NewLine + "Connection String: " + maskedConnString()  + Environment.NewLine + "Sql Query: " + query);
            }
        }
    }
}
