/*
 * Builds one HTML test report from XML result files by filling text templates. Main reads
 * key=value arguments for the XML list, the environment and the output path, and expands any .txt
 * list files into XML paths. It then loads three templates from a "templates" folder beside the
 * executable into static fields. createHtmlReport turns each XML file into one test-case block
 * with a row per test step, then fills the summary placeholders in the body and writes the file.
 * getStatusHtml renders each status as coloured text, linked to attachments when they are given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Xml;

namespace report
{
    /// <summary>
    /// Keeps the loaded templates and the environment in static fields, which createHtmlReport
    /// reads after Main has set them.
    /// </summary>
    class Program
    {
        #region variables
        /// <summary>
        /// Holds the body template; createHtmlReport replaces its placeholders in place, so the
        /// fields must be reloaded before another report is built.
        /// </summary>
        public static string htmlBody = "";
        public static string htmlTestCaseRow = "";
        public static string htmlTestStepRow = "";
        public static string testEnv = "";
        #endregion

        #region methods
        /// <summary>
        /// Missing arguments leave defaults: an empty XML list means no test cases, and an empty
        /// location means a temporary file.
        /// </summary>
        static void Main(string[] args)
        {
            string xmlList = "";
            string thisExePath = Application.ExecutablePath;
            string exeName = thisExePath.Split('\\', '/').Last();
            // Leaves the executable's folder with its trailing separator.
            thisExePath = thisExePath.Replace(exeName, "");
            string resourcesFolderLocation = Path.Combine(thisExePath, "templates");
            string htmlBodyFileLocation = Path.Combine(resourcesFolderLocation, "htmlReportBody.txt");
            string htmlTcRowFileLocation = Path.Combine(resourcesFolderLocation, "htmlReportTestCase.txt");
            string htmlTsRowFileLocation = Path.Combine(resourcesFolderLocation, "htmlReportTestStep.txt");
            string htmlReportLocation = string.Empty;

            // Keys are lowercased and trimmed and values trimmed, so " XML = a.xml" sets the XML
            // list; unknown keys are ignored.
            foreach (string arg in args)
            {
                string key = "";
                string value = "";
                try
                {
                    // The key is set before the value lookup, so an argument with no '=' keeps its
                    // key with an empty value. Only the text between the first and second '='
                    // becomes the value, so "xml=a=b" gives "a".
                    key = arg.Split('=')[0].ToLower().Trim();
                    value = arg.Split('=')[1].Trim();
                }
                catch
                { }
                switch (key)
                {
                    case "xmlfiles":
                    case "xmlfile":
                    case "xmllist":
                    case "xml":
                    case "xmls":
                        xmlList = value;
                        break;
                    case "emailrequired":
                    case "emailsend":
                    case "email":
                    case "sendemail":
                        break;
                    case "qaenvironment":
                    case "environment":
                    case "testenvironment":
                        testEnv = value;
                        break;
                    case "htmllocation":
                    case "resultslocation":
                    case "resultlocation":
                        htmlReportLocation = value;
                        break;
                }
            }
            // Items are comma-separated, so "a.xml, list.txt" yields two entries, each sorted by
            // the text after its last '.'.
            string[] xmlFileList = xmlList.Split(',');
            List<string> xmlCompleteFileList = new List<string>();
            foreach (string thisXml in xmlFileList)
            {
                try
                {
                    // A .txt file is read as one path per line, an .xml path is kept as given, and
                    // any other extension is dropped. A .txt file that does not exist is skipped.
                    switch (thisXml.ToLower().Trim().Split('.').Last())
                    {
                        case "txt":
                            if (File.Exists(thisXml.Trim()))
                            {
                                string[] xmlFiles = File.ReadAllLines(thisXml.Trim());
                                foreach (string thisxmlFileName in xmlFiles)
                                {
                                    xmlCompleteFileList.Add(thisxmlFileName.Trim());
                                }
                            }
                            break;
                        case "xml":
                            xmlCompleteFileList.Add(thisXml.Trim());
                            break;
                    }
                }
                catch
                { }
            }
            
            // The templates are read outside any try block, so a missing template file ends the
            // run with an exception.
            htmlBody = File.ReadAllText(htmlBodyFileLocation);
            htmlTestCaseRow = File.ReadAllText(htmlTcRowFileLocation);
            htmlTestStepRow = File.ReadAllText(htmlTsRowFileLocation);
            if (string.IsNullOrWhiteSpace(htmlReportLocation))
            {
                // With no location given, the report gets a random file name with an .html
                // extension in the temp folder.
                htmlReportLocation = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".html");
            }
            createHtmlReport(xmlCompleteFileList, htmlReportLocation);
        }

        /// <summary>
        /// Each XML file is handled in its own try block, so a file that fails to load or parse is
        /// logged and skipped while the rest still appear.
        /// </summary>
        private static void createHtmlReport(List<string> xmlList = null, string htmlFileLocation = "")
        {
            string testcases = "";
            DateTime htmlExecutionStartTime = DateTime.Now;
            // Starts the end time 100 days in the past so that the first parsed finish time
            // replaces it.
            DateTime htmlExecutionEndTime = DateTime.Now.AddDays(-100);
            int totalCount = 0, passCount = 0, failCount = 0, warningCount = 0;
            // Advances only after a file is fully processed, so it both numbers the test-case
            // blocks and marks whether any earlier start time was taken.
            int testcasecounter = 0;
            foreach (string xmlReportFilePath in xmlList)
            {
                try
                {
                    DataTable xmlTable = new DataTable();
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // With DTD processing prohibited, a file containing a DTD throws and is
                    // skipped, and a null resolver means no external resources are fetched.
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    using (XmlReader xmlReader = XmlReader.Create(xmlReportFilePath, readerSettings))
                    {
                        // ReadXml loads the table's rows, columns and ExtendedProperties from the
                        // file; the properties supply the test-case fields below.
                        xmlTable.ReadXml(xmlReader);
                    }
                    
                    string htmlRows = "";
                    htmlRows = htmlTestCaseRow;
                    // This placeholder has no square brackets, unlike the property placeholders
                    // replaced below.
                    htmlRows = htmlRows.Replace("$testcasecounter$", testcasecounter.ToString());

                    Console.WriteLine(xmlTable.Rows.Count);
                    string testCaseStatus = string.Empty;
                    // The times are parsed exactly with the format stored in the file itself under
                    // the invariant culture. A missing property or a mismatched format throws
                    // before any count changes, so the whole file is left out.
                    string dateFormat = xmlTable.ExtendedProperties[garnoren.TestCaseParam.dateFormat].ToString();
                    DateTime csExecutionStartTime = DateTime.ParseExact(xmlTable.ExtendedProperties[garnoren.TestCaseParam.executionstarttime].ToString(), dateFormat, System.Globalization.CultureInfo.InvariantCulture);
                    DateTime csExecutionEndTime = DateTime.ParseExact(xmlTable.ExtendedProperties[garnoren.TestCaseParam.executionfinishtime].ToString(), dateFormat, System.Globalization.CultureInfo.InvariantCulture);
                    // The earliest start and latest finish across all files form the report's time
                    // range; the first file's start always replaces the initial current time.
                    if ((csExecutionStartTime < htmlExecutionStartTime) || testcasecounter.Equals(0))
                    {
                        htmlExecutionStartTime = csExecutionStartTime;
                    }
                    if (csExecutionEndTime > htmlExecutionEndTime)
                    {
                        htmlExecutionEndTime = csExecutionEndTime;
                    }
                    // Each property replaces its "[key]" placeholder in the test-case template, so
                    // a property named "browser" fills "[browser]".
                    foreach (DictionaryEntry testCaseEntry in xmlTable.ExtendedProperties)
                    {
                        try
                        {
                            // A property named "status" in any letter case counts one test case,
                            // and any status other than the three known ones still adds to the
                            // total.
                            if (testCaseEntry.Key.ToString().Equals("status", StringComparison.OrdinalIgnoreCase))
                            {
                                testCaseStatus = testCaseEntry.Value.ToString();
                                totalCount += 1;
                                if (testCaseStatus.Equals(garnoren.ExecutionStatus.Pass))
                                {
                                    ++passCount;
                                }
                                if (testCaseStatus.Equals(garnoren.ExecutionStatus.Fail))
                                {
                                    ++failCount;
                                }
                                if (testCaseStatus.Equals(garnoren.ExecutionStatus.Warning))
                                {
                                    ++warningCount;
                                }
                                // At test-case level the results URL property is passed as the
                                // first attachment, so the status links to it relative to the
                                // report folder.
                                string statusHtml = getStatusHtml(Directory.GetParent(xmlReportFilePath).FullName, Directory.GetParent(htmlFileLocation).FullName, testCaseStatus, xmlTable.ExtendedProperties[garnoren.TestCaseParam.testResultsUrl].ToString(), "");
                                htmlRows = htmlRows.Replace("[" + garnoren.TestCaseParam.status + "]", statusHtml);
                            }
                            else
                            {
                                htmlRows = htmlRows.Replace("[" + testCaseEntry.Key.ToString() + "]", testCaseEntry.Value.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                    string htmlRowsTestStep = "";
                    int teststepcounter = 0;
                    // Rows alternate colours by index: steps 0 and 2 are white and step 1 is
                    // #C9C299.
                    string theBgColor = "#ffffff";
                    foreach (DataRow thisTestsStepRow in xmlTable.Rows)
                    {
                        string tempHtmlRowsTestStep = "";
                        tempHtmlRowsTestStep = htmlTestStepRow;
                        string testStepStatus = string.Empty;
                        if ((teststepcounter % 2).Equals(0))
                        { theBgColor = "#ffffff"; }
                        else
                        { theBgColor = "#C9C299"; }
                        foreach (DataColumn thisColumn in xmlTable.Columns)
                        {
                            try
                            {
                                // The status column is held back from the plain replacement so
                                // that it can be rendered with colour and links after the column
                                // loop.
                                if (thisColumn.ColumnName.Equals("status", StringComparison.OrdinalIgnoreCase))
                                {
                                    testStepStatus = thisTestsStepRow[thisColumn.ColumnName].ToString();
                                }
                                else
                                {
                                    tempHtmlRowsTestStep = tempHtmlRowsTestStep.Replace("[" + thisColumn.ColumnName + "]", thisTestsStepRow[thisColumn.ColumnName].ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                        string jpegFile = string.Empty;
                        string htmlFile = string.Empty;
                        // A missing attachment column throws here and is swallowed. Then both
                        // attachments stay empty and the status is shown without a link.
                        try
                        {
                            jpegFile = thisTestsStepRow[garnoren.TestStepParam.jpegAttachment].ToString();
                            htmlFile = thisTestsStepRow[garnoren.TestStepParam.htmlAttachment].ToString();
                        }
                        catch
                        { }
                        string statusHtml2 = getStatusHtml(Directory.GetParent(xmlReportFilePath).FullName, Directory.GetParent(htmlFileLocation).FullName, testStepStatus, jpegFile, htmlFile);
                        tempHtmlRowsTestStep = tempHtmlRowsTestStep.Replace("[" + garnoren.TestStepParam.status + "]", statusHtml2);
                        tempHtmlRowsTestStep = tempHtmlRowsTestStep.Replace("[stepbackgroundcolor]", theBgColor);
                        htmlRowsTestStep += tempHtmlRowsTestStep;
                        teststepcounter += 1;
                    }
                    // The step rows are inserted only after the test-case properties are replaced,
                    // so bracketed text in step values is not changed by that pass.
                    htmlRows = htmlRows.Replace("[$teststeprows$]", htmlRowsTestStep);
                    testcases += htmlRows;
                    testcasecounter++; 
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            // These replacements run once, after all files, so the totals cover every test case
            // that was read without an error.
            htmlBody = htmlBody.Replace("[$executionstarttime$]", htmlExecutionStartTime.ToString());
            htmlBody = htmlBody.Replace("[$executionfinishtime$]", htmlExecutionEndTime.ToString());
            htmlBody = htmlBody.Replace("[$testenvironment$]", testEnv);
            htmlBody = htmlBody.Replace("[$totaltestcount$]", totalCount.ToString());
            htmlBody = htmlBody.Replace("[$passtestcount$]", passCount.ToString());
            htmlBody = htmlBody.Replace("[$failtestcount$]", failCount.ToString());
            htmlBody = htmlBody.Replace("[$warningtestcount$]", warningCount.ToString());
            // The duration is rebuilt from the Hours, Minutes and Seconds parts of the difference,
            // so fractions of a second are dropped.
            TimeSpan thisDuration = htmlExecutionEndTime - htmlExecutionStartTime;
            TimeSpan htmlDuration = new TimeSpan(thisDuration.Hours, thisDuration.Minutes, thisDuration.Seconds);
            htmlBody = htmlBody.Replace("[$totalduration$]", htmlDuration.ToString());
            htmlBody = htmlBody.Replace("[$testcases$]", testcases);
            // Writes the report as UTF-16 and replaces any file already at that location.
            File.WriteAllText(htmlFileLocation, htmlBody, Encoding.Unicode);
        }
        
        public void sendEmail()
        { 
        }
        /// <summary>
        /// Returns the status as bold coloured text, or the fallback built so far if an exception
        /// occurs.
        /// </summary>
        private static string getStatusHtml(string xmlFolderPath, string htmlFolderPath, string status, string attachJpeg = "", string attachHtml = "")
        {
            // Strips the report folder from the result folder to get a link path relative to the
            // HTML file. With results in C:\r\run1 (or /r/run1) and the report in C:\r (or /r) this
            // gives "\run1" (or "/run1"), and the trim then leaves "run1". If the result folder is
            // not under the report folder, the full path stays untrimmed.
            string relativePath = xmlFolderPath.Replace(htmlFolderPath, "");
            string relativePathfinal = relativePath.Equals(xmlFolderPath) ? relativePath : relativePath.Trim(new char[] { '\\', '/' });
            string htmlFormat = "<font style='color: [stepstatuscolor]; font-weight: bold;'>[status]</font>";
            // Green is also the colour for any status other than pass, fail or warning.
            string statusColor = "green";
            try
            {
                // With only one attachment, the whole status text links to it. With both, the
                // status links to the JPEG and a second "(html)" link points to the HTML file.
                if (!string.IsNullOrWhiteSpace(attachJpeg) && string.IsNullOrWhiteSpace(attachHtml))
                {
                    htmlFormat = "<a target='_blank' href='" + Path.Combine(relativePathfinal, attachJpeg) + "'>" 
                        + htmlFormat + "</a>";
                }
                if (string.IsNullOrWhiteSpace(attachJpeg) && !string.IsNullOrWhiteSpace(attachHtml))
                {
                    htmlFormat = "<a target='_blank' href='" + Path.Combine(relativePathfinal, attachHtml) + "'>"
                        + htmlFormat + "</a>";
                }
                // The earlier two branches cannot both run here, so htmlFormat is still the plain
                // template and each link wraps its own copy.
                if (!string.IsNullOrWhiteSpace(attachJpeg) && !string.IsNullOrWhiteSpace(attachHtml))
                {
                    htmlFormat = "<a target='_blank' href='" + Path.Combine(relativePathfinal, attachJpeg) + "'>"
                        + htmlFormat + "</a><span> </span><a target='_blank' href='" + Path.Combine(relativePathfinal, attachHtml) + "'>" 
                        + htmlFormat.Replace("[status]", "(html)") + "</a>";
                }
                if (status.Equals(garnoren.ExecutionStatus.Pass))
                {
                    statusColor = "green";
                }
                if (status.Equals(garnoren.ExecutionStatus.Fail))
                {
                    statusColor = "red";
                }
                if (status.Equals(garnoren.ExecutionStatus.Warning))
                {
                    statusColor = "#FF8000";
                }
                htmlFormat = htmlFormat.Replace("[stepstatuscolor]", statusColor);
                // The status text is replaced last, so every "[status]" still left in the links
                // receives it, while the "(html)" label stays unchanged.
                htmlFormat = htmlFormat.Replace("[status]", status);
                return htmlFormat;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while determining status of test/ step. " + ex.Message);
                return htmlFormat;
            }
        }
        #endregion
    }
}
