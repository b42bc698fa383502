/*
 * Runs a keyword-driven test suite from the command line. After a license check it merges INI
 * files and key=value arguments into the parameter store, asks a testmanager for the suite's flow
 * table, and picks the cases to run by id list, keyword tags and skip or release markers. Each
 * chosen case gets a fresh action, log and temporary result folder. executeTestCase walks the
 * case's rows and recurses into called cases, while the static testCaseResult and testCaseRemarks
 * collect the worst step outcome. Main then writes the XML log, has report.exe render HTML,
 * uploads the folder, and at the end renders one consolidated report and deletes the temporary
 * folders.
 */
using common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
namespace garnoren

{
    class engine
    {
        /// <summary>
        /// Created once in Main from the normalised ManagerType and used to read flows, start each
        /// case and upload its results.
        /// </summary>
        public static testmanager TestManager = null;
        /// <summary>
        /// Replaced before each top-level case; nested case calls reuse the same instance, so the
        /// row, modifiers and database data set on it apply to the step being performed.
        /// </summary>
        public static action driverAction;
        /// <summary>
        /// Holds the raw TestCaseId parameter during case selection, then the id of the top-level
        /// case being run; executeTestCase passes it as parentTestId on nested calls, so only the
        /// top-level call writes the case header.
        /// </summary>
        public static string baseTestCaseId = "";
        /// <summary>
        /// A new log is created per case; executeTestCase writes step results into the same
        /// instance Main later turns into XML.
        /// </summary>
        private static log testExecutionLog = null;
        private static string testSuiteResult;
        /// <summary>
        /// Set to Pass at the start of each case; executeTestCase lowers it to Warning or Fail from
        /// step results, and Main passes it to finishTestExecution and the log.
        /// </summary>
        private static string testCaseResult;
        private static string testCaseRemarks;
        private static string testEnvironment;
        /// <summary>
        /// Per-case folder under the system temp path; snapshots and the XML and HTML reports go
        /// here before the folder is uploaded.
        /// </summary>
        public static string tempResultDestination = "";
        private static ArrayList AllowedDomains = new ArrayList();
    
        static void Main(string[] args)
        {
            // applicationPath is the full path with the executable name removed, and it is the
            // base for every INI file and for report.exe.
            string fullPath = System.Windows.Forms.Application.ExecutablePath;
            string exeName = fullPath.Split(new char[] { '\\', '/' }).Last();
            parameters.applicationName = exeName;
            parameters.applicationPath = fullPath.Replace(exeName, "");
            string testSuiteID = "";
            testSuiteResult = ExecutionStatus.Pass;

            try
            {
                #region License validation
                // A failed license check prints the exception message and ends the run before any
                // INI file is read.
                try { utility.ValidateDomainLicense(); }
                catch (Exception ex) { Console.WriteLine(ex.Message); return; }
                #endregion
                
                // The base parameter file is read before the arguments, so the arguments can
                // choose which environment and manager INI files are loaded next.
                utility.parseIniFile(parameters.applicationPath + parameters.parameterFileName);
                #region Parsing the args
                if (args.Length>0)
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        try
                        {
                            // Each argument is split on '='. One without '=' throws on
                            // parsedStrings[1] and is skipped by the empty catch. Text after a
                            // second '=' is not kept, e.g. a=b=c stores a as b.
                            string[] parsedStrings = args[i].Trim().Split(new char[] { '=' });
                            string parsedKey = parsedStrings[0];
                            string parsedValue = parsedStrings[1];
                            // The pair goes into both stores, so it can be read with getParameter
                            // and with getVariable.
                            utility.setParameter(parsedKey, parsedValue);
                            utility.setVariable(parsedKey, parsedValue);
                        }
                        catch { }
                    }
                }
                #endregion
                #region Loading INI files
                // These INI files are named after the parameter values, e.g. a value qa loads
                // qa.ini from the application folder.
                utility.parseIniFile(parameters.applicationPath + utility.getParameter(parameters.pENVIRONMENT) + ".ini");
                utility.parseIniFile(parameters.applicationPath + utility.getParameter(parameters.pMANAGERTYPE) + ".ini");
                try
                {
                    // iniFiles is an optional comma-separated list of further files relative to
                    // the application folder; any exception while reading or loading it silently
                    // stops the remaining files.
                    String[] iniFiles = utility.getParameter("iniFiles").Split(new char[] { ',' });
                    foreach (String ini in iniFiles)
                    {
                        utility.parseIniFile(parameters.applicationPath + ini);
                    }
                }
                catch (Exception) { }
                #endregion

                // Any ManagerType starting with one of these aliases, in any case, is rewritten to
                // MSTestManager, e.g. mtm or VSTM2, so testmanager receives one name.
                if ((utility.getParameter("ManagerType").StartsWith("MSTestManager", StringComparison.OrdinalIgnoreCase)) ||
                    (utility.getParameter("ManagerType").StartsWith("MSTM", StringComparison.OrdinalIgnoreCase)) ||
                   (utility.getParameter("ManagerType").StartsWith("MTM", StringComparison.OrdinalIgnoreCase)) ||
                       (utility.getParameter("ManagerType").StartsWith("VSTM", StringComparison.OrdinalIgnoreCase)) ||
                   (utility.getParameter("ManagerType").StartsWith("VSTestManager", StringComparison.OrdinalIgnoreCase)))
                {
                    utility.setParameter("ManagerType", "MSTestManager");
                }
                baseTestCaseId = utility.getParameter("TestCaseId");
                testSuiteID = utility.getParameter("TestSuite");
                testEnvironment = utility.getParameter("Environment");
                // debugmode keeps its prior value when the variable is missing or is not true or
                // false.
                try { parameters.debugmode = Boolean.Parse(utility.getVariable("debugmode")); }
                catch { }
                string processId;
                #region Allocating Unique identifier to the process
                // A processId given in the arguments or an INI file is kept. Otherwise a timestamp
                // down to ten-thousandths of a second is used, and it later names the consolidated
                // HTML report.
                if (string.IsNullOrWhiteSpace(utility.getParameter("processId")))
                {
                    processId = DateTime.Now.ToString("ddMMMyyyy.HHmm.ssffff");
                    utility.setParameter("processId", processId);
                    utility.setVariable("processId", processId);
                }

                #endregion
                TestManager = new testmanager(utility.getParameter("ManagerType"));
                #region Fetching the testcase Id
                // Without a TestSuite parameter the suite id is the text before the first '.' of
                // TestCaseId, e.g. ABC.12 or ABC.12,ABC.14 both give ABC.
                if (testSuiteID.Trim().Equals(""))
                {
                    testSuiteID = baseTestCaseId.Split(new char[] { '.' }).First();
                }
                #endregion
                #region Loading the test suite flow
                DataSet dsTestSuite = TestManager.getTestCaseFlow("", testSuiteID);
                // Only rows carrying a test_case_id are candidates; step rows without one take no
                // part in selection.
                DataRow[] driverDataRows = dsTestSuite.Tables[0].Select("test_case_id is not null");
                string testcasesToExecute = "";
                #endregion
                #region Order TestCase Exectuion

                // A comma-separated TestCaseId is taken as the exact run order and bypasses tag,
                // skip and release filtering.
                if (baseTestCaseId.Split(new char[] { ',' }).Count() > 1)
                {
                    testcasesToExecute = baseTestCaseId;
                }
                else
                {
                    #region All test case
                    foreach (DataRow dr in driverDataRows)
                    {
                        String txtTest = dr["test_case_id"].ToString().Trim();

                        if (!String.IsNullOrWhiteSpace(txtTest))
                        {

                            // A row matches when its keyword column shares a tag with the keyword
                            // parameter after spaces are removed, and the comparison is
                            // case-sensitive. The comma appended to the row keywords always adds
                            // an empty tag, so a blank keyword parameter, whose only tag is empty,
                            // selects every row.
                            string testkeyword = utility.getParameter("keyword").Replace(" ", "");
                            IEnumerable<string> runtimeTags = testkeyword.Split(new char[] { ',' });
                            IEnumerable<string> targetedTags = baseTestCaseId.Trim().ToLower().Split(new char[] { ',' });
                            IEnumerable<string> availableTags = (dr["keyword"].ToString() + ",").Replace(" ", "").Split(new char[] { ',' });
                            bool tagMatchFlag = false;
                            Int32 intCountOfTagMatched = availableTags.Intersect(runtimeTags).Count();
                            if (!intCountOfTagMatched.Equals(0)) { tagMatchFlag = true; }
                            bool skipTest = false;
                            // A single non-blank TestCaseId limits the run to the row with that
                            // id, compared case-insensitively; a blank one keeps all tagged rows.
                            if (!targetedTags.Contains(txtTest.ToLower()) && !string.IsNullOrWhiteSpace(baseTestCaseId)) { skipTest = true; }
                            string xOptions = dr["options"].ToString();
                            // {skip} anywhere in options, in any case, excludes the row.
                            if (xOptions.ToLower().Contains("{skip}")) { skipTest = true; }
                            #region test skip based on {initialrelease=
                            if (xOptions.ToLower().Contains("{initialrelease"))
                            {
                                try
                                {

                                    // The marker text is the part after the last {initialrelease
                                    // up to the next '}', e.g. {initialRelease=7} yields =7. The
                                    // row is skipped when the number taken from it is above the
                                    // one taken from currentRelease, and any error here leaves the
                                    // row eligible.
                                    int markerReleaseFromFeatureFile = utility.getNumberFromText(xOptions.ToLower().Split(new string[] { "{initialrelease" }, StringSplitOptions.None).Last().Split(new char[] { '}' }).First());
                                    int markerCurrentReleaseInProgress = utility.getNumberFromText(utility.getParameter("currentRelease"));
                                    if (markerReleaseFromFeatureFile > markerCurrentReleaseInProgress)
                                    {
                                        skipTest = true;
                                    }
                                }
                                catch { }
                            }
                            #endregion
                            if (tagMatchFlag && !skipTest)
                            {
                                // Selected ids are appended in flow order as one comma-separated
                                // list.
                                if (String.IsNullOrWhiteSpace(testcasesToExecute)) { testcasesToExecute = txtTest; }
                                else { testcasesToExecute = testcasesToExecute + "," + txtTest; }
                            }
                        }
                    }
                    #endregion
                }
                // Empty entries are dropped, so a trailing or doubled comma yields no blank case;
                // with none left, Main prints a message and returns.
                string[] testCaseId = testcasesToExecute.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                Int32 intNumOfTestFound = testCaseId.Length;
                if (intNumOfTestFound.Equals(0)) { Console.WriteLine("TAGS could not locate even a single test case for test suite and filter criteria specified."); return; }
                #endregion
                string webkeywordReportTestCaseConsolidation = "";
                Int32 intTestRunCounter = 0;
                foreach (String strTestCase in testCaseId)
                {
                    try
                    {
                        // baseTestCaseId is switched to the running case so nested calls in
                        // executeTestCase record it as their parent.
                        baseTestCaseId = strTestCase;
                        intTestRunCounter++;
                        testCaseResult = ExecutionStatus.Pass;
                        testCaseRemarks = "";
                        DateTime testStartTime = DateTime.Now;
                        driverAction = null;
                        // A new action and log per case keep browser state and step results from
                        // carrying over between cases.
                        driverAction = new action();
                        testExecutionLog = null;
                        testExecutionLog = new log();
                        // Each case writes into its own GUID-named temp folder, which is
                        // registered in parameters.tempFolders so it is deleted when Main ends.
                        tempResultDestination = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                        Directory.CreateDirectory(tempResultDestination);
                        parameters.tempFolders.Add(tempResultDestination);
                        TestManager.initTestExecution(strTestCase);
                        // logStepNumber at 0 lets executeTestCase write the case header on its
                        // first step. terminateExecution is cleared so an {endtestonfailure} from
                        // the previous case does not stop this one.
                        parameters.logStepNumber = 0;
                        parameters.terminateExecution = false;

                        #region Writing Log files                        
                        try
                        {
                            // Placeholder attributes come first: status Pass, start and finish
                            // both now, and duration 0. Status, remarks, results URL, browser,
                            // finish time and duration are written again once the case has run.
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.id, strTestCase);
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.name, strTestCase);
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.suiteName, testSuiteID);
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.status, testCaseResult);
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.remarks, testCaseRemarks);                            
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.testmanager, TestManager.managertype);
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.executionstarttime, DateTime.Now.ToString(TestCaseParam.dateFormatValue));
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.executionfinishtime, DateTime.Now.ToString(TestCaseParam.dateFormatValue));
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.duration, "0");
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.hostname, utility.getParameter("machineId"));
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.hostos, "");
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.browser, "");
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.testenv, testEnvironment);
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.dateFormat, TestCaseParam.dateFormatValue);
                            testExecutionLog.addTestCaseAttribute(TestCaseParam.testResultsUrl, TestManager.resultDestination);
                        }
                        catch { }
                        #endregion

                        #region Test Execution
                        try
                        {
                            // An exception escaping the case is only printed; testCaseResult keeps
                            // whatever the steps set, so the case can still report Pass.
                            executeTestCase(strTestCase);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception while executing test case " + ex.Message);
                        }
                        #endregion
                        #region writing results to log file
                        // finishTestExecution receives the final status and returns the location
                        // recorded as the results URL.
                        string testcaseResultLocation = driverAction.finishTestExecution(testCaseResult);
                        DateTime testStopTime = DateTime.Now;
                        testExecutionLog.addTestCaseAttribute(TestCaseParam.status, testCaseResult);
                        testExecutionLog.addTestCaseAttribute(TestCaseParam.remarks, testCaseRemarks);
                        testExecutionLog.addTestCaseAttribute(TestCaseParam.testResultsUrl, testcaseResultLocation);
                        testExecutionLog.addTestCaseAttribute(TestCaseParam.browser, driverAction.browserVersion);
                        testExecutionLog.addTestCaseAttribute(TestCaseParam.executionfinishtime, testStopTime.ToString(TestCaseParam.dateFormatValue));
                        TimeSpan ts = testStopTime - testStartTime;
                        // Days and fractions of a second are dropped, e.g. a span of 1.02:03:04.6
                        // is logged as 02:03:04.
                        TimeSpan ts2 = new TimeSpan(ts.Hours, ts.Minutes, ts.Seconds);
                        testExecutionLog.addTestCaseAttribute(TestCaseParam.duration, ts2.ToString());
                        #region Generating XML file

                        // The XML path is appended with a trailing comma; the list later feeds the
                        // consolidated report.
                        string xFile = testExecutionLog.generateXmlLog(tempResultDestination, "executionlog.xml");
                        webkeywordReportTestCaseConsolidation += xFile + ",";
                        #endregion Generating XML file

                        #region Generating HTML for single test case
                        try
                        {
                            // The per-case HTML is named after the file name of
                            // TestManager.resultDestination and placed in the temp folder, so it
                            // is uploaded with the rest.
                            string htmlLocalpath = Path.GetFileName(TestManager.resultDestination) + ".html";
                            htmlLocalpath = Path.Combine(tempResultDestination, htmlLocalpath);
                            string reportExeUtility = Path.Combine(parameters.applicationPath, "report.exe");
                            Process process = new Process();
                            process.StartInfo.FileName = reportExeUtility;
                            // Each key=value pair is wrapped in quotes with escapeArgument applied
                            // to the value, so a path with spaces or a trailing backslash reaches
                            // report.exe as one argument.
                            process.StartInfo.Arguments = "\"xmlfile=" + escapeArgument(xFile) + "\"" + " " + "\"testsuite=" + escapeArgument(strTestCase) + "\"" + " " + "\"email=yes\"" + " " + "\"environment=" + escapeArgument(testEnvironment) + "\"" + " " + "\"htmllocation=" + escapeArgument(htmlLocalpath) + "\" ";
                            process.Start();
                            // WaitForExit returns after at most 60 seconds whether or not
                            // report.exe has finished; Dispose releases the handle without
                            // stopping the process.
                            process.WaitForExit(60000);
                            process.Dispose();
                        }
                        catch (Exception htmlException)
                        {
                            Console.WriteLine("HTML Report generation failed. Error: " + htmlException.Message);
                        }
                        #endregion Generating HTML for single test case

                        TestManager.uploadTestResults(tempResultDestination);
                        // The temp folder path inside the list is replaced with resultDestination,
                        // so the consolidated report points at the uploaded XML files rather than
                        // at folders deleted when Main ends.
                        webkeywordReportTestCaseConsolidation = webkeywordReportTestCaseConsolidation.Replace(tempResultDestination, TestManager.resultDestination);
                        #endregion writing results to log file
                    }
                    catch (Exception ex) { Console.WriteLine(ex.Message); }
                    //Reset the runtime dicitionary to initial status.
                    parameters.runtimedic = new Dictionary<string, string>(parameters.parameterdic, StringComparer.OrdinalIgnoreCase);
                }
                #region Generating Consolidated HTML
                try
                {
                    // The consolidated report goes to ResultsLocation and is named from the suite
                    // id, "- ", the processId and .html.
                    string htmlLocalpath = Path.Combine(utility.getParameter("ResultsLocation"), testSuiteID + "- " + utility.getParameter("processId")) + ".html";
                    // GetTempFileName creates an empty file. Its name plus .txt holds the XML
                    // paths one per line, and the trailing comma adds an empty last line. Both
                    // files are deleted once report.exe returns or times out.
                    string tempFile = Path.GetTempFileName();
                    string tempFileLocation = tempFile + ".txt";
                    System.IO.File.WriteAllLines(tempFileLocation, webkeywordReportTestCaseConsolidation.Split(new char[] { ',' }));
                    string reportExeUtility = Path.Combine(parameters.applicationPath, "report.exe");
                    Process process = new Process();
                    process.StartInfo.FileName = reportExeUtility;
                    process.StartInfo.Arguments = "\"xmlfile=" + escapeArgument(tempFileLocation) + "\"" + " " + "\"testsuite=" + escapeArgument(testSuiteID) + "\"" + " " + "\"email=yes\"" + " " + "\"environment=" + escapeArgument(testEnvironment) + "\"" + " " + "\"htmllocation=" + escapeArgument(htmlLocalpath) + "\" ";
                    process.Start();
                    process.WaitForExit(60000);
                    process.Dispose();
                    File.Delete(tempFile);
                    File.Delete(tempFileLocation);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("HTML Report generation failed. Error: " + ex.Message);
                }
                #endregion Generating Consolidated HTML            
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Reached after the outer catch as well, but not after the early returns for a failed
            // license or no selected cases. A folder that cannot be deleted is ignored.
            foreach (String s in parameters.tempFolders)
            {
                try
                {
                    Directory.Delete(s, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Escapes a value for use inside double quotes on a Windows command line, where
        /// backslashes are literal except before a quote. Null gives an empty string.
        /// </summary>
        private static string escapeArgument(string value)
        {
            if (value == null) { return ""; }
            StringBuilder escaped = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value)
            {
                // Backslashes are counted rather than written, since their meaning depends on the
                // character that follows them.
                if (ch == '\\') { backslashes++; continue; }
                if (ch == '"')
                {
                    // Before a quote each backslash is doubled and one more escapes the quote,
                    // e.g. a\"b becomes a\\\"b.
                    escaped.Append('\\', backslashes * 2 + 1);
                    escaped.Append('"');
                }
                else
                {
                    // Elsewhere the run of backslashes is written unchanged, e.g. C:\dir\x stays
                    // as it is.
                    escaped.Append('\\', backslashes);
                    escaped.Append(ch);
                }
                backslashes = 0;
            }
            // Trailing backslashes are doubled because the caller appends a closing quote, e.g.
            // C:\out\ becomes C:\out\\ and reads back as C:\out\.
            escaped.Append('\\', backslashes * 2);
            return escaped.ToString();
        }

        /// <summary>
        /// Runs the rows of one test case from its flow table, recursing for steps that call other
        /// cases; parentTestId is blank only for the top-level call from Main. Results are not
        /// returned but folded into testCaseResult and testCaseRemarks, and exceptions propagate to
        /// the caller.
        /// </summary>
        private static void executeTestCase(string testCaseId, int testDataIteration = -1, string parentTestId = null)
        {
            try
            {
                #region Flow Navigation
                DataTable testFlow;
                try { testFlow = TestManager.getTestCaseFlow(testCaseId, "").Tables[0]; }
                catch (Exception ex) { throw ex; }
                #endregion

                #region Test Case Loop
                bool insideTestCase = false;
                string testName = "";
                Int32 rowCounter = -1;
                foreach (DataRow dr in testFlow.Rows)
                {
                    // {endtestonfailure} ends this case and every case that called it.
                    if (parameters.terminateExecution) { return; }
                    rowCounter++;
                    // Variables are substituted into every column when the row is reached and
                    // written back to the row, so values set by earlier steps are already visible.
                    foreach (DataColumn dc in dr.Table.Columns) { dr[dc.ColumnName] = utility.replacevariables(dr[dc.ColumnName].ToString()); }
                    var dataRowTestCaseId = dr["test_case_id"].ToString().Trim().ToLower();
                    var comments = dr["comments"].ToString();
                    String module = dr["parent"].ToString();
                    String testObj = dr["test_object"].ToString();
                    String testAction = dr["step_action"].ToString().ToLower().Trim();
                    string textData = dr["data"].ToString();
                    String testIteration = dr["Iteration"].ToString();
                    String testOptions = dr["options"].ToString();
                    parameters.logStepComments = comments;
                    string subsequentAction = "";
                    // The next row's action is handed to saveSnapshot; on the last row the index
                    // fails and it stays empty.
                    try { subsequentAction = testFlow.Rows[rowCounter + 1]["step_action"].ToString().ToLower().Trim(); }
                    catch { }

                    #region Parsing Dependent Test Actions
                    // Rows before the first one with this case id are skipped. The case then runs
                    // through rows with a blank id and returns at the next row with a different
                    // non-blank id. testName is re-read from every row of the case.
                    if (dataRowTestCaseId.Equals(testCaseId.ToLower().Trim()) || insideTestCase)
                    {
                        testName = dr["test_scenario"].ToString();
                        insideTestCase = true;
                        if (!dataRowTestCaseId.Equals(testCaseId.ToLower().Trim()) && !String.IsNullOrWhiteSpace(dataRowTestCaseId))
                        {
                            if (insideTestCase) { return; }
                        }
                        #endregion
                        #region Parsing Testing Modifier
                        string modifierTestMode = string.Empty;
                        string modifierTestModeValue = string.Empty;
                        Dictionary<String, String> dicModifier = new Dictionary<string, string>();
                        if (testOptions.Contains("{"))
                        {
                            // Options are split at each '{'. Key is the text before the first '='
                            // up to '}', lowercased; value is the text after the last '='. E.g.
                            // {testmode=api}{optional} gives an empty key, testmode=api, and
                            // optional=optional.
                            string[] modifierString = testOptions.Split(new char[] { '{' });
                            foreach (string s in modifierString)
                            {
                                String modifierKey = "";
                                String modifierValue = "";
                                try
                                {
                                    modifierKey = s.Split(new char[] { '}' }).First().Split(new char[] { '=' }).First().ToLower();
                                    modifierValue = s.Split(new char[] { '}' }).First().Split(new char[] { '=' }).Last();
                                }
                                catch { }
                                // Add throws on a repeated modifier such as {optional}{optional},
                                // and that exception leaves through the outer rethrow.
                                dicModifier.Add(modifierKey, modifierValue);
                                // Any key containing testmode is taken as the mode switch; if
                                // several appear, the last one wins.
                                if (modifierKey.Contains("testmode"))
                                {
                                    modifierTestMode = modifierKey; modifierTestModeValue = modifierValue;
                                }
                            }
                        }
                        #endregion
                        // A {skip} modifier or data of exactly {skip}, in any case, skips only
                        // this step.
                        if (!dicModifier.ContainsKey("skip") && !textData.ToLower().Equals("{skip}"))
                        {
                            // With a testmode modifier the step runs only when its value matches
                            // the variable named by the key, trimmed and case-insensitively, e.g.
                            // {testmode=api} runs only when testmode is api.
                            if (String.IsNullOrWhiteSpace(modifierTestMode) || modifierTestModeValue.ToLower().Trim().Equals(utility.getVariable(modifierTestMode).ToLower().Trim()))
                            {
                                #region write test case level details to XML file

                                // Only the top-level call writes the header, on its first step
                                // while logStepNumber is still 0, including the real start time.
                                if (String.IsNullOrWhiteSpace(parentTestId) && parameters.logStepNumber.Equals(0))
                                {
                                    testExecutionLog.addTestCaseAttribute(TestCaseParam.id, testCaseId);
                                    testExecutionLog.addTestCaseAttribute(TestCaseParam.name, testName);
                                    testExecutionLog.addTestCaseAttribute(TestCaseParam.testmanager, TestManager.managertype);
                                    testExecutionLog.addTestCaseAttribute(TestCaseParam.hostname, utility.getParameter("machineId"));
                                    testExecutionLog.addTestCaseAttribute(TestCaseParam.dateFormat, TestCaseParam.dateFormatValue);
                                    testExecutionLog.addTestCaseAttribute(TestCaseParam.durationFormat, TestCaseParam.durationFormatValue);
                                    testExecutionLog.addTestCaseAttribute(TestCaseParam.executionstarttime, DateTime.Now.ToString(TestCaseParam.dateFormatValue));
                                    parameters.testScenarioName = testName;
                                }
                                #endregion write test case level details to XML file
                                // An action containing '.' is itself a test case id. The data
                                // split on '|' becomes argument1, argument2 and so on, e.g. x | y
                                // sets x and y, and the case then runs as a nested call. Argument
                                // variables beyond the new count keep earlier values.
                                if (testAction.Contains("."))
                                {
                                    #region pass any argument to test case
                                    string[] args = textData.Split(new char[] { '|' });
                                    for (int i = 0; i < args.Length; i++)
                                    {
                                        utility.setVariable("argument" + (i + 1), args[i].Trim());
                                    }
                                    #endregion
                                    executeTestCase(testAction, -1, baseTestCaseId);
                                }
                                else if (testAction.Equals("runexceltestcase") || testAction.Equals("runtestcase"))
                                {
                                    // runtestcase and runexceltestcase take the case id from the
                                    // data column and set no arguments.
                                    executeTestCase(textData, -1, baseTestCaseId);
                                }
                                else if (!string.IsNullOrWhiteSpace(testAction))
                                {
                                    #region Handle objectAction
                                    // Any other non-blank action drives an object looked up by the
                                    // parent and test_object columns. The shared driverAction is
                                    // re-initialized with this row and its modifiers.
                                    Dictionary<String, String> objectProperties = testmanager.getObjectDefintion(module, testObj);
                                    driverAction.initialize(dr, objectProperties);
                                    driverAction.dicModifier = dicModifier;
                                    if (testAction.Equals("verifydatabase"))
                                    {
                                        // verifydatabase also loads a row from the database test
                                        // data sheet, keyed by the current case id and the data
                                        // column.
                                        DataRow dbdr = testmanager.getTestData(testCaseId, parameters.dbTestDataSheet, textData);
                                        driverAction.dbTestData = dbdr;
                                    }
                                    driverAction.perform();
                                    driverAction.saveSnapshot(tempResultDestination, subsequentAction);
                                    #endregion Handle ObjectAction
                                    #region write Step Level Results to XML
                                    // A failed step marked {optional} is neither logged nor
                                    // counted; every other step is logged.
                                    if (!parameters.logStepStatus.Equals(ExecutionStatus.Fail) || !dicModifier.ContainsKey("optional"))
                                    {
                                        testExecutionLog.writeStepExecutionResult();
                                        // Once the case is Fail, later steps cannot change it. A
                                        // Fail step sets Fail with its remark. A Warning sets
                                        // Warning but keeps an earlier remark, so two warnings
                                        // report the first one's remark, and Pass steps never
                                        // raise a Warning back to Pass.
                                        if (!testCaseResult.Equals(ExecutionStatus.Fail))
                                        {
                                            if (parameters.logStepStatus.Equals(ExecutionStatus.Fail))
                                            {
                                                testCaseResult = parameters.logStepStatus;
                                                testCaseRemarks = parameters.logStepRemark;
                                            }
                                            if (parameters.logStepStatus.Equals(ExecutionStatus.Warning))
                                            {
                                                testCaseResult = parameters.logStepStatus;
                                                if (String.IsNullOrWhiteSpace(testCaseRemarks)) { testCaseRemarks = parameters.logStepRemark; }
                                            }
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }
                #endregion Test Case Loop
            }
            catch (Exception ex) { throw ex; }
        }
    }
}
