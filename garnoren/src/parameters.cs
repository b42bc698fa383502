/*
 * The static fields act as process-wide state: settings and runtime variables in two
 * case-insensitive dictionaries, sheet names and query templates for the Excel test books, and the
 * fields of the step being logged. Steps fill the log fields and browser.takeSnapshot adds the
 * attachment names. log.writeStepExecutionResult then turns the fields into a row, and
 * InitializeStepLog clears them for the next step.
 */
using System;
using System.Collections.Generic;

namespace garnoren
{
    /// <summary>
    /// Settings, sheet names and the current step's log fields shared by the engine's classes.
    /// </summary>
    public class parameters
    {
        public static string applicationName = "";
        public static string applicationPath = "";
        public static string parameterFileName = "engine.ini";
        public static string pENVIRONMENT = "Environment";
        public static string pMANAGERTYPE = "ManagerType";
        public static string testmanagertype = "";
        public static bool debugmode = false;

        /// <summary>
        /// {0} takes a sheet name, so "Flow" gives SELECT * FROM [Flow$]; the $ suffix is how the
        /// Excel OLE DB provider names a worksheet.
        /// </summary>
        public static string testFlowQuery = "SELECT * FROM [{0}$]";
        public static string testDataQuery = "SELECT * FROM [{0}$]";
        public static string objectRepositoryQuery = "SELECT * FROM [{0}$]";
        public static string defaultTestFlowSheet = "Flow";
        public static string reusableTestFlowSheet = "Common";
        public static string objectDefinitionSheet = "ObjectRepository";
        public static string dbTestDataSheet = "DBTestData";
        public static string testDataRecordColumnName = "record";
        public static string excelExtension = ".xlsx";

        /// <summary>
        /// Raised by one before each row is added, so the first step is numbered 1;
        /// InitializeStepLog does not reset it.
        /// </summary>
        public static int logStepNumber = 0;
        public static string logStepDescription = "";
        public static string logStepRemark = "";
        public static string logStepStatus = "";
        public static string logStepComments = "";
        public static string logStepJpegAttachment = "";
        public static string logStepHtmlAttachment = "";
        public static bool terminateExecution = false;
        public static string testScenarioName = "";
        public static List<string> tempFolders = new List<string>();

        /// <summary>
        /// parseIniFile puts each key in both dictionaries, and lookups ignore case, so "browser"
        /// and "Browser" are one setting.
        /// </summary>
        public static Dictionary<string, string> parameterdic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public static Dictionary<string, string> runtimedic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Clears the step fields before a step runs; the comments set by the engine stay.
        /// </summary>
        public static void InitializeStepLog()
        {
            logStepDescription = "";
            logStepRemark = "";
            logStepStatus = "";
            logStepJpegAttachment = "";
            logStepHtmlAttachment = "";
        }
    }
}
