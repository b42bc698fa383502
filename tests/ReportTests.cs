/*
 * Tests report.exe as a separate process. writeLog uses the engine's log class to write an
 * executionlog.xml with one case and a single step of the given status and attachments. The first
 * test lists such files, plus a path that does not exist, in a text file and checks the counts,
 * colours and attachment links in the generated HTML. The second test starts report.exe the way
 * the engine does, quoting each argument with the engine's private escapeArgument, and uses paths
 * and values that contain spaces.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using common;
using Xunit;

namespace garnoren.tests
{
	[Collection("engine")]
	public class ReportTests
	{
		static readonly string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "report.exe");

		// Writes one case log with the engine's log class: one step with the given attachments.
		static string writeLog(string folder, string id, string status, string jpeg, string html)
		{
			Directory.CreateDirectory(folder);
			log caseLog = new log();
			string now = DateTime.Now.ToString(TestCaseParam.dateFormatValue);
			// Holds name and value pairs, 13 in all, added two at a time below: attributes[i] is a
			// name and attributes[i + 1] its value.
			string[] attributes = { TestCaseParam.id, id, TestCaseParam.name, id, TestCaseParam.suiteName, "suite",
				TestCaseParam.status, status, TestCaseParam.remarks, "", TestCaseParam.testenv, "QA",
				TestCaseParam.browser, "chrome", TestCaseParam.hostname, "host", TestCaseParam.dateFormat, TestCaseParam.dateFormatValue,
				TestCaseParam.executionstarttime, now, TestCaseParam.executionfinishtime, now, TestCaseParam.duration, "00:00:01",
				TestCaseParam.testResultsUrl, "" };
			for (int i = 0; i < attributes.Length; i += 2) caseLog.addTestCaseAttribute(attributes[i], attributes[i + 1]);
			// writeStepExecutionResult builds the step from these shared fields, so every field is
			// set before the call. InitializeStepLog is called only after the step has been
			// written.
			parameters.logStepNumber = 0;
			parameters.logStepDescription = "step of " + id;
			// Only a failing step gets a remark, which the suite test then expects to find in the
			// HTML.
			parameters.logStepRemark = status == ExecutionStatus.Fail ? "expected a, found b" : "";
			parameters.logStepComments = "";
			parameters.logStepStatus = status;
			parameters.logStepJpegAttachment = jpeg;
			parameters.logStepHtmlAttachment = html;
			caseLog.writeStepExecutionResult();
			parameters.InitializeStepLog();
			return caseLog.generateXmlLog(folder, "executionlog.xml");
		}

		[Fact]
		public void suiteReportFromListCountsColoursAndLinksRelative()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string outside = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			try
			{
				string list = Path.Combine(Directory.CreateDirectory(dir).FullName, "list.txt");
				string outHtml = Path.Combine(dir, "out.html");
				// The list has three entries: a passing log inside dir, a path that was never
				// written, and a failing log in a folder outside dir. The case count of 2 shows
				// that the missing entry is skipped, and the console output names it.
				File.WriteAllLines(list, new[] {
					writeLog(Path.Combine(dir, "pass"), "tc_pass", ExecutionStatus.Pass, "shot.jpg", "page.html"),
					Path.Combine(dir, "missing", "executionlog.xml"),
					writeLog(outside, "tc_fail", ExecutionStatus.Fail, "fail.jpg", "") });
				// "noequals" has no "="; the report must still be produced.
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" xmlfile=" + list + " environment=QA htmllocation=" + outHtml + " noequals")
				{ UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
				Process process = Process.Start(start);
				string console = process.StandardOutput.ReadToEnd();
				// Gives the report at most 60 seconds to exit.
				Assert.True(process.WaitForExit(60000));
				Assert.Contains("missing", console);
				string html = File.ReadAllText(outHtml);
				Assert.Contains("<th>Test cases</th><td>2</td>", html);
				Assert.Contains("<th>Pass</th><td style=\"color: green; font-weight: bold;\">1</td>", html);
				Assert.Contains("<th>Fail</th><td style=\"color: red; font-weight: bold;\">1</td>", html);
				Assert.Contains("<th>Environment</th><td>QA</td>", html);
				// Attachments under the output folder get links relative to out.html, as in
				// pass/shot.jpg.
				Assert.Contains("<a target='_blank' href='pass/shot.jpg'><font style='color: green; font-weight: bold;'>Pass</font></a>", html);
				Assert.Contains("href='pass/page.html'", html);
				Assert.Contains("<font style='color: red; font-weight: bold;'>Fail</font>", html);
				// The failing log's folder is outside the output folder, so its link keeps the
				// full path.
				Assert.Contains("href='" + Path.Combine(outside, "fail.jpg") + "'", html);
				Assert.Contains("expected a, found b", html);
				Assert.Contains("tc_pass", html);
				Assert.Contains("tc_fail", html);
				Assert.DoesNotContain("[", html);
			}
			finally { Directory.Delete(dir, true); Directory.Delete(outside, true); }
		}

		[Fact]
		public void startedAsEngineDoesWithQuotedArgumentsAndSpaces()
		{
			// The folder name, the case folder and the case id all contain spaces, which tests the
			// argument quoting.
			string dir = Path.Combine(Path.GetTempPath(), "report " + Guid.NewGuid());
			try
			{
				string xml = writeLog(Path.Combine(dir, "case one"), "tc one", ExecutionStatus.Pass, "", "");
				string outHtml = Path.Combine(dir, "case one", "case one.html");
				// escapeArgument is private and static. Calling it by reflection quotes each value
				// exactly as the engine would.
				MethodInfo escape = typeof(engine).GetMethod("escapeArgument", BindingFlags.NonPublic | BindingFlags.Static);
				Func<string, string> quote = value => (string)escape.Invoke(null, new object[] { value });
				Process process = new Process();
				// report.exe is started by path, not through mono.
				process.StartInfo.FileName = exe;
				process.StartInfo.Arguments = "\"xmlfile=" + quote(xml) + "\" \"testsuite=" + quote("tc one") + "\" \"email=yes\" \"environment=" + quote("Q A") + "\" \"htmllocation=" + quote(outHtml) + "\" ";
				process.Start();
				Assert.True(process.WaitForExit(60000));
				string html = File.ReadAllText(outHtml);
				// "Q A" reaches the report as one value, with its space intact.
				Assert.Contains("<th>Environment</th><td>Q A</td>", html);
				Assert.Contains("<th>Test cases</th><td>1</td>", html);
			}
			finally { Directory.Delete(dir, true); }
		}
	}
}
