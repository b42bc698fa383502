/*
 * Runs the database keywords against a local PostgreSQL, one step at a time: each step is a single
 * flow row passed through action.initialize and perform, and the test then reads the step's status
 * and remark from the shared parameters. The constructor reloads all settings before every test
 * and picks a new table name each time, so runs never share a table. Tests that create a table
 * drop it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace garnoren.tests
{
	// Database steps on the local PostgreSQL through Mono's ODBC and the "PostgreSQL Unicode" driver.
	[Collection("engine")]
	public class DatabaseTests
	{
		static readonly string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "db");
		/// <summary>
		/// Stops at "Pwd=" so that each user of this string can append its own password.
		/// </summary>
		const string conn = "Driver={PostgreSQL Unicode};Server={DbServerName};Port=5432;Database=garnoren;Uid=garnoren;Pwd=";

		public DatabaseTests()
		{
			// The dbtable variable is the first eight hex digits of a new Guid, such as
			// gdb_1a2b3c4d; queries refer to it as {dbtable}.
			EngineRun.Settings("DBConnectionString=" + conn + "garnoren;", "DefaultDb=DbServer", "DbServer=127.0.0.1", "GlobalTimeout=1",
				"DBQueryFilePath=" + dir, "dbtable=gdb_" + Guid.NewGuid().ToString("N").Substring(0, 8));
		}

		// One step as engine.cs runs it: a flow row and the empty object definition.
		static void step(string keyword, string data)
		{
			DataTable flow = new DataTable();
			foreach (string c in "test_case_id,test_scenario,comments,parent,test_object,step_action,data,options,Iteration,keyword".Split(',')) flow.Columns.Add(c);
			Dictionary<string, string> definition = new Dictionary<string, string>();
			// Every definition key is present, each with an empty value.
			foreach (string k in "parent,child,logicalname,locale,how,what,objtype,mapping".Split(',')) definition[k] = "";
			action a = new action();
			a.initialize(flow.Rows.Add("", "", "", "", "", keyword, data, "", "", ""), definition);
			a.perform();
		}

		static void ok(string keyword, string data)
		{
			step(keyword, data);
			Assert.True(parameters.logStepStatus == ExecutionStatus.Pass, parameters.logStepRemark);
		}

		static string v(string name) => utility.getVariable(name);

		[Fact]
		public void readsRowsInsertsAndRunsSqlFile()
		{
			ok("executedatabasequery", "create table {dbtable} (id int, name text)");
			try
			{
				ok("executedatabasequery", "insert into {dbtable} values (1, 'a'), (2, 'b'), (3, 'c')");
				ok("getdatafromdatabase", "select id, name from {dbtable} order by id");
				Assert.Equal("1a2b3c", v("id[1]") + v("name[1]") + v("id[2]") + v("name[2]") + v("id[3]") + v("name[3]"));
				// The unindexed variables hold a single row's values. Whatever id they hold,
				// name[id] must be that row's name, because ids 1 to 3 sit at positions 1 to 3.
				Assert.Equal(v("name"), v("name[" + v("id") + "]"));
				ok("executedatabasequery", "insert into {dbtable} values (4, 'd')");
				// dbid is set before name.sql runs, and sqlname is read after it, so the assertion
				// ties the file's query to the row with id 4.
				utility.setVariable("dbid", "4");
				ok("getdatafromdatabase", "name.sql");
				Assert.Equal("d", v("sqlname"));
			}
			finally { step("executedatabasequery", "drop table {dbtable}"); }
		}

		[Fact]
		public void emptySelectFailsAfterTimeoutAndHidesPassword()
		{
			Stopwatch watch = Stopwatch.StartNew();
			// A select that returns no rows fails only after GlobalTimeout, which is 1 second
			// here; the stopwatch checks that the wait happened.
			step("getdatafromdatabase", "select 1 where false");
			Assert.True(watch.Elapsed.TotalSeconds >= 1);
			Assert.Equal(ExecutionStatus.Fail, parameters.logStepStatus);
			Assert.Contains("No data was retrieved", parameters.logStepRemark);
			// The remark shows the connection string with its password masked.
			Assert.Contains("Pwd=*****", parameters.logStepRemark);
			// With a wrong password the step must fail, and the supplied password text must not
			// appear in the remark.
			utility.setParameter("DBConnectionString", conn + "wrongpw;");
			step("getdatafromdatabase", "select 1");
			Assert.Equal(ExecutionStatus.Fail, parameters.logStepStatus);
			Assert.DoesNotContain("wrongpw", parameters.logStepRemark);
		}

		[Fact]
		public void verifyDatabaseThroughTestCase()
		{
			ok("executedatabasequery", "create table {dbtable} (id int, name text); insert into {dbtable} values (2, 'b')");
			try
			{
				// dbname holds the same name as the inserted row, and the case files in the db
				// folder compare against it.
				utility.setVariable("dbname", "b");
				foreach (string k in "TestCaseLocation,TestDataLocation".Split(',')) utility.setParameter(k, dir);
				utility.setParameter("GlobalActionFile", "none.xlsx");
				DataTable passed = EngineRun.Case("dbsuite.pass");
				Assert.True(ExecutionStatus.Pass.Equals(passed.Rows[0]["status"]), parameters.logStepRemark);
				Assert.Contains("actual=b, expected=b, matched=true;", parameters.logStepRemark);
				// The fail case expects "zz" against the same row, so the same comparison reports
				// matched=false.
				DataTable failed = EngineRun.Case("dbsuite.fail");
				Assert.Equal(ExecutionStatus.Fail, failed.Rows[0]["status"]);
				Assert.Contains("actual=b, expected=zz, matched=false;", parameters.logStepRemark);
			}
			finally { step("executedatabasequery", "drop table {dbtable}"); }
		}
	}
}
