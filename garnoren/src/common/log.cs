using System.Data;
using System.IO;
using garnoren;

namespace common
{
    /// <summary>
    /// Collects one test case's step rows and attributes and writes them as an XML log that
    /// report.exe reads back with DataTable.ReadXml.
    /// </summary>
    public class log
    {
        private DataTable steps = new DataTable("teststep");

        public log()
        {
            foreach (string column in new string[] { TestStepParam.number, TestStepParam.description, TestStepParam.remarks, TestStepParam.comments, TestStepParam.status, TestStepParam.jpegAttachment, TestStepParam.htmlAttachment })
            {
                steps.Columns.Add(column, typeof(string));
            }
        }

        public void addTestCaseAttribute(string key, string value)
        {
            steps.ExtendedProperties[key] = value ?? "";
        }

        /// <summary>
        /// Adds a row from the current step's fields in parameters and counts the step number up.
        /// </summary>
        public void writeStepExecutionResult()
        {
            parameters.logStepNumber++;
            steps.Rows.Add(parameters.logStepNumber.ToString(), parameters.logStepDescription, parameters.logStepRemark, parameters.logStepComments, parameters.logStepStatus, parameters.logStepJpegAttachment, parameters.logStepHtmlAttachment);
        }

        /// <summary>
        /// Writes the steps with their schema, which holds the case attributes, and returns the
        /// file's path.
        /// </summary>
        public string generateXmlLog(string folder, string fileName)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            steps.WriteXml(path, XmlWriteMode.WriteSchema);
            return path;
        }
    }
}
