/*
 * Runs the engine in-process. EngineRun.Settings empties the parameter and variable dictionaries
 * and loads settings through a temporary ini file. EngineRun.Case then uses reflection to reset
 * the engine's static log, result and step counter, runs one test case, and reads its XML log back
 * as a DataTable. Settings must be called before Case, because Case runs on whatever parameters
 * are loaded. EngineTests covers the real executable's licence refusal, ini parsing with variable
 * replacement, and a full flow with nested calls and modifiers. Sharing the "engine" collection
 * stops xUnit from running these tests in parallel with the other tests that touch the same
 * statics.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using common;
using Xunit;

namespace garnoren.tests
{
    /// <summary>
    /// Runs what engine.exe's Main runs after the licence check: settings, testmanager and
    /// engine.executeTestCase by reflection, writing the case's XML log.
    /// </summary>
    public static class EngineRun
    {
        public static string Folder(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        public static void Settings(params string[] lines)
        {
            // New case-insensitive dictionaries drop every parameter and variable left by an
            // earlier test. Lookups such as "dbconnectionstring" then match keys in any case.
            parameters.parameterdic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            parameters.runtimedic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string ini = Path.GetTempFileName();
            // The fixed browser and file-extension lines are written after the caller's lines in
            // the same file.
            File.WriteAllLines(ini, lines.Concat(new[] { "TestCaseFileExtension=.xlsx", "Browser=chrome", "BrowserBinary=/usr/bin/chromium", "DriverLocation=/usr/bin",
                "BrowserArguments=--headless --no-sandbox --disable-gpu --disable-background-networking --disable-component-update --disable-sync --no-first-run" }));
            utility.parseIniFile(ini);
        }

        /// <summary>Runs one case as Main does and returns its log read back from XML.</summary>
        public static DataTable Case(string id)
        {
            engine.TestManager = new testmanager("Excel");
            engine.driverAction = new action();
            // testExecutionLog and testCaseResult are non-public statics. Setting a new log and a
            // Pass result keeps an earlier case's steps and outcome out of this run.
            FieldInfo logField = typeof(engine).GetField("testExecutionLog", BindingFlags.NonPublic | BindingFlags.Static);
            logField.SetValue(null, new log());
            typeof(engine).GetField("testCaseResult", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, ExecutionStatus.Pass);
            // Each case gets a new Guid-named folder for its attachments. Tests later read files
            // from it through engine.tempResultDestination.
            engine.tempResultDestination = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(engine.tempResultDestination);
            parameters.logStepNumber = 0;
            parameters.terminateExecution = false;
            try
            {
                // Invoke wraps any exception in TargetInvocationException. The catch rethrows the
                // inner exception with its own stack trace, so tests can assert on the engine's
                // exception type and message.
                typeof(engine).GetMethod("executeTestCase", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { id, -1, null });
            }
            catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            finally { engine.driverAction.finishTestExecution(ExecutionStatus.Pass); }
            // finishTestExecution runs in the finally block, even when the case throws. The log is
            // then written to executionlog.xml in the case folder and parsed back.
            string xml = ((log)logField.GetValue(null)).generateXmlLog(engine.tempResultDestination, "executionlog.xml");
            DataTable steps = new DataTable();
            steps.ReadXml(xml);
            return steps;
        }
    }

    [Collection("engine")]
    public class EngineTests
    {
        [Fact]
        public void StartRefusesUnlicensedMachineBeforeReadingSettings()
        {
            // Starts the real engine.exe under mono and captures its standard output.
            Process p = Process.Start(new ProcessStartInfo("mono", "engine.exe TestSuite=suite1") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, RedirectStandardOutput = true, UseShellExecute = false });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.StartsWith("This copy of garnoren is not licensed", output);
            // The output must be exactly one line: nothing else is printed after the refusal.
            Assert.Single(output.Trim().Split('\n'));
        }

        [Fact]
        public void IniFileGivesSettingsAndVariablesThatStepsReplace()
        {
            // A section header, ";" and "#" comment lines and a blank line are mixed with real
            // entries. The spaces around "=" in "user = bob" are trimmed.
            EngineRun.Settings("[db]", "; comment", "# comment", "", "DBConnectionString=Driver={PostgreSQL Unicode};Server={DbServerName};", "user = bob");
            Assert.Equal("Driver={PostgreSQL Unicode};Server={DbServerName};", utility.getParameter("dbconnectionstring"));
            Assert.Equal("bob", utility.getVariable("user"));
            // A comment line creates no parameter: looking it up gives "".
            Assert.Equal("", utility.getParameter("; comment"));
            // Only known variables are replaced. {skip}, {testmode=x} and {nothing} stay exactly
            // as written.
            Assert.Equal("hi bob {skip}{testmode=x} {nothing}", utility.replacevariables("hi {user} {skip}{testmode=x} {nothing}"));
            // A missing ini file throws rather than being ignored.
            Assert.Throws<FileNotFoundException>(() => utility.parseIniFile(Path.Combine(Path.GetTempPath(), "missing.ini")));
        }

        [Fact]
        public void CaseRunsItsFlowThroughNestedCallsModifiersAndEndsOnFailure()
        {
            string folder = EngineRun.Folder("flow");
            EngineRun.Settings("TestCaseLocation=" + folder, "GlobalActionFile=Global.xlsx", "ORLocation=" + Path.Combine(folder, "Global.xlsx"));
            DataTable steps = EngineRun.Case("suite1.tc1");

            // Ten steps are logged; the tenth fails and ends the case.
            Assert.Equal("Pass Pass Pass Pass Pass Pass Pass Pass Pass Fail", string.Join(" ", steps.Rows.Cast<DataRow>().Select(r => r["status"])));
            Assert.Equal("Main case", steps.ExtendedProperties[TestCaseParam.name]);
            Assert.Equal("a-b", utility.getVariable("seen"));
            Assert.Equal("yes", utility.getVariable("globone"));
            Assert.Equal("yes", utility.getVariable("shared"));
            Assert.Equal("ran", utility.getVariable("modex"));
            // Unset variables read as "". These are names that only skipped steps, unapplied
            // modifiers, steps after the failure or another case would set.
            foreach (string notRun in new[] { "skipped", "modey", "libafter", "after", "tc2" })
            {
                Assert.Equal("", utility.getVariable(notRun));
            }
            Assert.Contains("User name box", steps.Rows[2]["description"].ToString());
            // jpegAttachment holds a file name relative to the case's result folder.
            Assert.True(File.Exists(Path.Combine(engine.tempResultDestination, steps.Rows[1]["jpegAttachment"].ToString())));

            // An unknown case id makes Case throw a plain Exception instead of logging a failed
            // step.
            Exception missing = Assert.Throws<Exception>(() => EngineRun.Case("suite1.nothere"));
            Assert.StartsWith("Unable to locate test flow", missing.Message);
            // Global.xlsx has a sheet "lib", but no case lib.nothere in it.
            Assert.StartsWith("Unable to locate test flow", Assert.Throws<Exception>(() => EngineRun.Case("lib.nothere")).Message);
        }
    }
}
