/*
 * Loads test flows, test data rows and object definitions from Excel workbooks through OLE DB, and
 * sets the folder that a test's results are copied to. The constructor reads every location from
 * utility.getParameter and puts the data and object-repository paths in static fields, so the
 * static getTestData and getObjectDefintion work only after a testmanager has been built. All
 * three lookups go through GetRequiredRows, which serves each sheet from one static DataSet cache
 * keyed by name and reads the workbook only on a miss. getTestCaseFlow tries four sheets in turn
 * and uses containsTestId to decide whether a sheet holds the requested test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Xml;

namespace garnoren
{
    class xstudio
    {
    }

    public class testmanager
    {
        /// <summary>
        /// Starts from the shared parameters value, and the constructor replaces it with its
        /// argument.
        /// </summary>
        public string managertype = parameters.testmanagertype;

        private string testcaseid = string.Empty;

        private string testcaselocation = string.Empty;
        private string globaltestcaselocation = string.Empty;
        /// <summary>
        /// Static so the static getTestData can use it; it stays empty until a constructor has run.
        /// </summary>
        private static string testdatalocation = string.Empty;
        /// <summary>
        /// Path of the single object-repository workbook, used as a whole file name with no
        /// separator appended.
        /// </summary>
        private static string ordatalocation = string.Empty;
        private string dbtestdatalocation = string.Empty;
        private string popuprecoverylocation = string.Empty;
        private string browserrecoverylocation = string.Empty;

        /// <summary>
        /// These query templates hold {0}, which is replaced by a sheet name before each read.
        /// </summary>
        private string testFlowQuery = parameters.testFlowQuery;
        private static string testDataQuery = parameters.testDataQuery;
        private static string orQuery = parameters.objectRepositoryQuery;

        public string resultDestination = string.Empty;

        /// <summary>
        /// Cache of every sheet read so far, shared by all instances and static methods for the
        /// life of the process; each table is named by its lower-cased cache key.
        /// </summary>
        private static DataSet allTestData = new DataSet();

        public testmanager(string testmanagertype)
        {
            this.managertype = testmanagertype;
            parameters.testmanagertype = this.managertype; //copy test manager type to parameters
            // A trailing separator is appended so that later code can concatenate a suite id and
            // extension directly; the global path on the next line is instead a complete file
            // path.
            this.testcaselocation = utility.getParameter("TestCaseLocation") + Path.DirectorySeparatorChar;
            this.globaltestcaselocation = utility.getParameter("TestCaseLocation") + Path.DirectorySeparatorChar + utility.getParameter("GlobalActionFile");
            testdatalocation = utility.getParameter("TestDataLocation") + Path.DirectorySeparatorChar;
            this.dbtestdatalocation = utility.getParameter("DBTestDataLocation") + Path.DirectorySeparatorChar;
            testmanager.ordatalocation = utility.getParameter("ORLocation");
            this.popuprecoverylocation = utility.getParameter("RecoverFromPopupLocation");
            this.browserrecoverylocation = utility.getParameter("RecoverFromBrowserLocation");
            // Every workbook file name built later ends with this extension.
            parameters.excelExtension = utility.getParameter("TestCaseFileExtension");
            
        }

        public void initTestExecution(string testid)
        {
            this.testcaseid = testid;

            // Example: with id tc1 and processId 42, the folder is ResultsLocation combined with
            // "tc1- 42".
            this.resultDestination = Path.Combine(utility.getParameter("ResultsLocation"), testid + "- " + utility.getParameter("processId"));
            try
            {
                // ToLower makes the match case-insensitive; the only listed case has an empty
                // body, so no manager type changes behaviour here.
                switch (this.managertype.ToLower())
                {
                    case "mstestmanager":
                        {
                        }
                        break;
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        public void uploadTestResults(string fromLocation)
        {
            // resultDestination is set only by initTestExecution, so this call must come after it
            // for the same test.
            utility.copyAll(new DirectoryInfo(fromLocation),new DirectoryInfo(this.resultDestination));
        }

        /// <summary>
        /// Get the test case flow instructions from the target test case flow file
        /// </summary>
        /// <returns>Test case flow data</returns>

        public DataSet getTestCaseFlow(string testid = "", string testsuiteid = "")
        {
            string testfilename = "";
            string sheetName = "";
            string cachename = "";
            string testflowquery = this.testFlowQuery.Replace("{0}", sheetName);
            string connectionString = "";
            DataSet flowdata = new DataSet();
            // With no suite id given, the suite is the text before the first dot of the test id,
            // so suite1.tc3 gives suite1; an id with no dot is used whole.
            if (testsuiteid.Equals(""))
            {
                testsuiteid = testid.Split('.').First();
            }
            // The lookups run in this order: default sheet of the suite workbook, reusable sheet
            // of the suite workbook, default sheet of the global workbook, then the global sheet
            // named after the id prefix. The first three ignore every error, so a missing file or
            // sheet only moves the search on.
            try
            {
                //first check in the test suite file
                testfilename = this.testcaselocation + testsuiteid + parameters.excelExtension;
                sheetName = parameters.defaultTestFlowSheet;
                testflowquery = this.testFlowQuery.Replace("{0}", sheetName);
                connectionString = utility.getExcelConnectionString(testfilename);
                // The cache key is the workbook base name plus the sheet, so a repeated lookup of
                // the same sheet skips the file.
                cachename = Path.GetFileNameWithoutExtension(testfilename) + "."  + sheetName;
                flowdata = GetRequiredRows(testfilename, testflowquery, connectionString,cachename);
                // A sheet is returned only if containsTestId finds the id in its XML form; a blank
                // id matches any non-empty sheet.
                if (this.containsTestId(testfilexml: flowdata.GetXml(), testcaseid: testid))
                {
                    return flowdata;
                }
            }
            catch
            {

            }
            try
            {
                //then check in the common sheet in the test suite file
                testfilename = this.testcaselocation + testsuiteid +parameters.excelExtension;
                sheetName = parameters.reusableTestFlowSheet;
                testflowquery = this.testFlowQuery.Replace("{0}", sheetName);
                connectionString = utility.getExcelConnectionString(testfilename);
                cachename = Path.GetFileNameWithoutExtension(testfilename) + "." + sheetName;
                flowdata = GetRequiredRows(testfilename, testflowquery, connectionString, cachename);
                if (this.containsTestId(testfilexml: flowdata.GetXml(), testcaseid: testid))
                {
                    return flowdata;
                }
            }
            catch
            {

            }
            //the test flow was not in main testsuite file, check the global file
            try
            {
                //first check in the default sheet of the global file
                testfilename = this.globaltestcaselocation;
                sheetName = parameters.defaultTestFlowSheet;
                testflowquery = this.testFlowQuery.Replace("{0}", sheetName);
                connectionString = utility.getExcelConnectionString(testfilename);
                cachename = Path.GetFileNameWithoutExtension(testfilename) + "." + sheetName;
                flowdata = GetRequiredRows(testfilename, testflowquery, connectionString, cachename);
                if (this.containsTestId(testfilexml: flowdata.GetXml(), testcaseid: testid))
                {
                    return flowdata;
                }
            }
            catch
            {
                
            }
            try
            {
                //then check in the test suite id sheet in this global case
                testfilename = this.globaltestcaselocation;
                // Uses the test id prefix rather than testsuiteid, so a suite id passed by the
                // caller does not change this sheet name.
                sheetName = testid.Split('.').First();
                testflowquery = this.testFlowQuery.Replace("{0}", sheetName);
                connectionString = utility.getExcelConnectionString(testfilename);
                cachename = Path.GetFileNameWithoutExtension(testfilename) + "." + sheetName;
                flowdata = GetRequiredRows(testfilename, testflowquery, connectionString, cachename);
                if (this.containsTestId(testfilexml: flowdata.GetXml(), testcaseid: testid))
                {
                    return flowdata;
                }
            }
            catch (Exception e)
            {
                // Only this last lookup reports its error text, so errors from the earlier
                // locations are never shown.
                throw new Exception("Unable to locate test flow for test id " + testid + ". Error message: " + e.Message);
            }
            // Reached when no location holds the id without an exception.
            throw new Exception("Unable to locate test flow for test id " + testid);
        }

        /// <summary>
        /// Get the test data from excell
        /// </summary>
        /// <returns>test data for the given test id</returns>
        public static DataRow getTestData(string testorsuiteid, string dataSheetName, string recordNumber)
        {

            string testfilename = "";
            string connectionString = "";
            string testdataquery = "";
            try
            {
                // Example: id suite1.tc3 with sheet Data reads testdatalocation + suite1 +
                // extension and caches it as suite1.data.
                testfilename = testdatalocation + testorsuiteid.Split('.').First() + parameters.excelExtension;
                testdataquery = testDataQuery.Replace("{0}", dataSheetName);
                connectionString = utility.getExcelConnectionString(testfilename);
                string retrievecachename = testorsuiteid.Split('.').First() + "." + dataSheetName;
                DataSet testdata = new DataSet();
                testdata = GetRequiredRows(testfilename, testdataquery, connectionString, retrievecachename);
                // An empty sheet is reported the same way as a missing record.
                if (testdata.Tables[0].Rows.Count.Equals(0))
                {
                    throw new Exception("Unable to locate test data");
                }
                // Builds a DataTable.Select filter on the record column; a null record number
                // becomes empty, and single quotes are doubled, so a'b is matched as 'a''b'.
                DataRow[] selectedrows = testdata.Tables[0].Select(parameters.testDataRecordColumnName + "='" + (recordNumber ?? string.Empty).Replace("'", "''") + "'");
                if (selectedrows.Length.Equals(0))
                {
                    throw new Exception("Unable to locate test data");
                }
                // When several rows share the record number, the first in sheet order is returned.
                return selectedrows.First();
            }
            catch (Exception e)
            {
                // Every failure, including the two above, is rethrown with the test id added, so
                // callers see one plain Exception.
                throw new Exception("Unable to locate test data for test id " + testorsuiteid + ". Error message: " + e.Message);
            }

        }

        /// <summary>
        /// Get the object definition for a given parent and test object
        /// </summary>
        /// <param name="parent">Name of the parent</param>
        /// <param name="testobject">Name of the child object/ id of the object</param>
        /// <returns>Dictionary collection</returns>
        public static Dictionary<string, string> getObjectDefintion(string parent, string testobject)
        {
            //We are supporting only one object repository file so far and it should contain all the object definitions that we need
            string testfilename = ordatalocation;
            // The repository path comes from the static field the constructor filled; the cache
            // key below is fixed, so the sheet is read at most once per process.
            string sheetName = parameters.objectDefinitionSheet;
            string connectionString = "";
            string orquery = orQuery.Replace("{0}", sheetName);

            // A blank test object falls back to the parent name, so a lookup may name only a page.
            if (string.IsNullOrWhiteSpace(testobject))
            {
                testobject = parent;
            }
            DataSet orSheet = new DataSet();
            Dictionary<string, string> objectdetails = new Dictionary<string, string>();
            // All eight keys are preset to empty strings, so callers can index any of them even
            // when nothing matches.
            objectdetails.Add("parent", "");
            objectdetails.Add("child", "");
            objectdetails.Add("logicalname", "");
            objectdetails.Add("locale", "");
            objectdetails.Add("how", "");
            objectdetails.Add("what", "");
            objectdetails.Add("objtype", "");
            objectdetails.Add("mapping", "");
            // A how=what descriptor skips the repository: css=#login gives how css, what #login
            // and logical name object css=#login.
            if (testobject.Contains("="))
            {
                string how = testobject.Split('=')[0];
                string what = testobject.Replace(testobject.Split('=')[0] + "=", "");
                objectdetails["how"] = how;
                objectdetails["what"] = what;
                objectdetails["logicalname"] = ("object " + how + "=" + what);
                return objectdetails;
            }
            // With a blank parent, the empty defaults are returned and the workbook is not read.
            if (!string.IsNullOrWhiteSpace(parent) && !string.IsNullOrWhiteSpace(testobject))
            {
                DataRow rowmatched = null;
                try
                {
                    connectionString = utility.getExcelConnectionString(testfilename);

                    orSheet = GetRequiredRows(testfilename, orquery, connectionString, "objectrepository");
                    if (orSheet.Tables[0].Rows.Count.Equals(0))
                    {
                        throw new Exception("No records was found in object repository for parent='" + parent + "'" + ", testobject='" + testobject + "'");
                    }
                }
                catch (Exception e)
                {
                    // A read failure and an empty sheet both come out with this message prefix.
                    throw new Exception("Unable to locate object definition. Error message: " + e.Message);
                }
                // Matching trims and lower-cases both sides for parent and test_object; the first
                // matching row wins, and later duplicates are ignored.
                foreach (DataRow rowdata in orSheet.Tables[0].Rows)
                {
                    if (rowdata["parent"].ToString().ToLower().Trim().Equals(parent.ToLower().Trim())
                        && rowdata["test_object"].ToString().ToLower().Trim().Equals(testobject.ToLower().Trim()))
                    {
                        rowmatched = rowdata;
                        break;
                    }
                }
                if (rowmatched != null)
                {
                    objectdetails["parent"] = rowmatched["parent"].ToString().Trim();
                    objectdetails["child"] = rowmatched["test_object"].ToString().Trim();
                    objectdetails["logicalname"] = rowmatched["logical_name"].ToString().Trim();
                    objectdetails["locale"] = rowmatched["locale"].ToString().Trim();
                    objectdetails["how"] = rowmatched["how"].ToString().Trim();
                    objectdetails["what"] = rowmatched["what"].ToString().Trim();
                    objectdetails["objtype"] = rowmatched["obj_type"].ToString().Trim();
                    objectdetails["mapping"] = rowmatched["mapping"].ToString().Trim();

                    // Example fallback: child login, type button and parent home give login button
                    // on home page.
                    if (string.IsNullOrWhiteSpace(objectdetails["logicalname"]))
                    {
                        objectdetails["logicalname"] = objectdetails["child"] + " " + objectdetails["objtype"] + " on " + objectdetails["parent"] + " page";
                    }
                    return objectdetails;

                }
                else
                {
                    // An unmatched object returns the all-empty defaults instead of throwing.
                    return objectdetails;
                }
            }
            return objectdetails;
            
        }

        /// <summary>
        /// Check if the specified file contains the specified test case id
        /// </summary>
        /// <param name="testfilexml">XML content of the test file</param>
        /// <param name="testcaseid">Test Id</param>
        /// <returns>True, if the given file contains the test id</returns>
        public bool containsTestId(string testfilexml = "", string testcaseid = "")
        {
            try
            {
                // Empty XML means no rows were read, so the sheet does not match.
                if (string.IsNullOrWhiteSpace(testfilexml))
                {
                    return false;
                }
                // A blank id accepts the sheet, so getTestCaseFlow returns the first non-empty
                // sheet it reads.
                if (string.IsNullOrWhiteSpace(testcaseid))
                {
                    return true;
                }
                // ignore case while checking
                testfilexml = testfilexml.ToLower();
                testcaseid = testcaseid.ToLower();
                XmlDocument xmldoc = new XmlDocument();
                // Lower-casing the whole XML also lower-cases the element names from column
                // headers, so a header such as Test_Case_ID still matches test_case_id.
                xmldoc.LoadXml(testfilexml);
                // Matches the id as exact element text, as text after normalize-space trims and
                // collapses whitespace, or as a value attribute.
                string xpathtoselect = "//test_case_id[text()=\"" + testcaseid + "\"] | " +
                    "//test_case_id[normalize-space(text())=\"" + testcaseid + "\"] | " +
                    "//test_case_id[@value=\"" + testcaseid + "\"]";
                XmlNodeList foundnodes = xmldoc.SelectNodes(xpathtoselect);
                if (foundnodes.Count >= 1)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                // Any parse or XPath error, such as an id containing a double quote, counts as not
                // found.
                return false;
            }
        }

        /// <summary>
        /// Retrieve the required rows from the specified file matching the given query path
        /// </summary>
        /// <param name="filePath">The Excel file path to be queried</param>
        /// <param name="testQuery">The query path</param>
        /// <param name="connectionString">The file connection string</param>
        /// <returns>DataSet object containing the records</returns>
        private static DataSet GetRequiredRows(string filePath, string testQuery, string connectionString,string dataTableName)
        {
            DataSet ds = new DataSet();
            // Trimming and lower-casing make keys that differ only in case or outer spaces share
            // one table; the key includes neither the file path nor the query.
            dataTableName = dataTableName.ToLower().Trim();
            try
            {
                // A hit returns a copy, so callers can change the returned rows without altering
                // the cache.
                if (allTestData.Tables.Contains(dataTableName))
                {
                    ds.Tables.Add(allTestData.Tables[dataTableName].Copy());
                    return ds;
                }
            }
            catch
            {
                
            }

            OleDbConnection sqlConnection;
            OleDbDataAdapter sqlDataAdapter;
            // A missing file throws here; the first three lookups in getTestCaseFlow catch this
            // and try the next location.
            if (File.Exists(filePath))
            {
                sqlConnection = null;
                try
                {
                    sqlConnection = new OleDbConnection();
                    sqlConnection.ConnectionString = connectionString;

                    sqlDataAdapter = new OleDbDataAdapter();
                    sqlDataAdapter.SelectCommand = new OleDbCommand(testQuery, sqlConnection);

                    // Fill opens the closed connection itself and closes it again afterwards, and
                    // names the new table after the cache key.
                    sqlDataAdapter.Fill(ds, dataTableName);
                    sqlConnection.Close();
                    sqlDataAdapter.Dispose();
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (sqlConnection != null)
                        if (sqlConnection.State == ConnectionState.Open)
                            sqlConnection.Close();
                }
            }
            else
            {
                throw new Exception("Unable to locate file " + filePath);
            }
            try
            {
                // A copy is cached so that changes the caller makes do not reach it; if the key is
                // already present, Add throws, the exception is ignored and the first cached table
                // stays.
                allTestData.Tables.Add(ds.Tables[dataTableName].Copy());

            }
            catch (Exception)
            {
                           
            }
            return ds;
        }

    }
}
