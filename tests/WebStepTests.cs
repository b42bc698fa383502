/*
 * Runs web keywords through one action instance against page.html in headless Chromium. The
 * constructor sets the browser parameters for each test. Dispose finishes the session, stops any
 * chromedriver or HTTP listener the test started and clears the remote settings, so nothing
 * carries over to the next test. run builds a flow row and an object definition from a short
 * locator, clears the modifiers, performs the step and returns the logged status; ok and fails
 * assert on that status. serve hosts the page over HTTP and records every request, for the cookie
 * steps and for the remote session's status call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace garnoren.tests
{
	// Web steps through action.initialize/perform on data/web/page.html in headless Chromium.
	[Collection("engine")]
	public class WebStepTests : IDisposable
	{
		static readonly string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "web");
		static readonly string page = new Uri(Path.Combine(dir, "page.html")).AbsoluteUri;
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own temp folder and
		/// Chromium profile.
		/// </summary>
		readonly string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		readonly action a = new action();
		readonly DataTable flow = new DataTable();
		readonly List<string> requests = new List<string>();
		HttpListener listener;
		Process driver;

		public WebStepTests()
		{
			foreach (var c in "test_case_id,test_scenario,comments,parent,test_object,step_action,data,options,Iteration,keyword".Split(',')) flow.Columns.Add(c);
			Directory.CreateDirectory(temp);
			// The browser arguments mix comma and space separators, and --window-size=800,600
			// contains a comma of its own. A later executescript step reads back an outer width of
			// 800.
			string[] settings = { "Browser", "chrome", "DriverLocation", "/usr/bin", "BrowserBinary", "/usr/bin/chromium",
				"BrowserArguments", "--headless, --no-sandbox,--disable-gpu --window-size=800,600 --disable-background-networking --disable-component-update --disable-sync --no-first-run --user-data-dir=" + Path.Combine(temp, "profile"),
				"ObjectTimeout", "2", "RemoteUrl", "", "RemoteResultsApi", "", "RemoteUser", "u", "RemoteKey", "k" };
			for (int i = 0; i < settings.Length; i += 2) utility.setParameter(settings[i], settings[i + 1]);
		}

		public void Dispose()
		{
			// Finishing the session first, with RemoteUrl still set, lets a remote session report
			// its result before the settings are cleared.
			a.finishTestExecution(ExecutionStatus.Pass);
			if (driver != null) { driver.Kill(); driver.WaitForExit(); }
			listener?.Close();
			utility.setParameter("RemoteUrl", "");
			utility.setParameter("RemoteResultsApi", "");
			// Errors from deleting the folder are ignored, so Dispose still completes.
			try { Directory.Delete(temp, true); } catch { }
		}

		// One step as engine.cs runs it: obj "x" is the element with id x, "how=what" any locator.
		string run(string act, string obj = "", string data = "", string opt = "")
		{
			var row = flow.NewRow();
			row["test_object"] = obj; row["step_action"] = act; row["data"] = data; row["options"] = opt;
			var at = obj.IndexOf('=');
			// A locator is split at its first "=": "css=#t" gives how "css" and what "#t". For a
			// bare "t", IndexOf returns -1, so how becomes "id" and Substring(0) keeps "t". An
			// empty obj gives an empty how and what.
			a.initialize(row, new Dictionary<string, string> { { "logicalname", obj }, { "how", at > 0 ? obj.Substring(0, at) : obj == "" ? "" : "id" }, { "what", obj.Substring(at + 1) } });
			a.dicModifier = new Dictionary<string, string>();
			// The braces are stripped, so "{partmatch}" becomes the modifier key "partmatch".
			if (opt != "") a.dicModifier.Add(opt.Trim('{', '}'), "");
			a.perform();
			return parameters.logStepStatus;
		}

		void ok(string act, string obj = "", string data = "", string opt = "")
		{
			Assert.True(run(act, obj, data, opt) == ExecutionStatus.Pass, act + ": " + parameters.logStepRemark);
		}

		void fails(string remark, string act, string obj = "", string data = "", string status = "Fail")
		{
			Assert.Equal(status, run(act, obj, data));
			Assert.Contains(remark, parameters.logStepRemark);
		}

		static int freePort()
		{
			// Port 0 makes the system pick a free port, which is read and then released for the
			// caller to use.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		// Serves page.html on 127.0.0.1 and records each request as "METHOD path body authorization".
		string serve()
		{
			// HttpListener prefixes must end in "/".
			var url = "http://127.0.0.1:" + freePort() + "/";
			listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			// The thread is a background thread, so it never keeps the test process alive. Once
			// Close is called, GetContext throws, and the empty catch ends the loop.
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						var c = listener.GetContext();
						var body = new StreamReader(c.Request.InputStream).ReadToEnd();
						// The lock is needed because the test thread reads requests while this
						// thread adds to it.
						lock (requests) requests.Add(c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath + " " + body + " " + c.Request.Headers["Authorization"]);
						// Only a GET receives the page; any other method gets an empty body.
						var bytes = c.Request.HttpMethod == "GET" ? File.ReadAllBytes(Path.Combine(dir, "page.html")) : new byte[0];
						c.Response.OutputStream.Write(bytes, 0, bytes.Length);
						c.Response.Close();
					}
				}
				catch { }
			}) { IsBackground = true }.Start();
			return url;
		}

		[Fact]
		public void formStepsVerifyAndSnapshot()
		{
			ok("openbrowser", "", page);
			ok("enterdata", "t", "abc");
			ok("clearandenterdata", "css=#t", "xyz");
			ok("click", "b");
			ok("verifyobjectproperty", "out", "text|clicked xyz");
			ok("keypress", "t", "END+BACKSPACE");
			ok("verifyobjectproperty", "t", "value|xy");
			fails("Expected text of out to be 'clicked abc' but found 'clicked xyz'", "verifyobjectproperty", "out", "text|clicked abc");
			fails("Expected nope (id=nope) on the page but found none", "click", "nope");
			ok("verifytextonpage", "", "clicked", "{partmatch}");
			ok("selectitem", "s", "Green");
			ok("getattribute", "s", "value|sv");
			Assert.Equal("g", utility.getVariable("sv"));
			// selectitembyindex stores the chosen item's text in a variable named after the
			// locator itself.
			ok("selectitembyindex", "xpath=//select", "3");
			Assert.Equal("Blue", utility.getVariable("xpath=//select"));
			ok("check", "c");
			ok("verifyobjectproperty", "c", "selected|true");
			ok("uncheck", "c");
			ok("verifyobjectproperty", "c", "selected|false");
			ok("enteruniquedata", "u", "8");
			ok("getattribute", "u", "value|typed");
			// enteruniquedata saves what it typed under the object name, which must match the
			// value read back from the field.
			Assert.Equal(utility.getVariable("u"), utility.getVariable("typed"));
			ok("executescript", "w", "return window.outerWidth");
			Assert.Equal("800", utility.getVariable("w"));
			ok("getpageproperty", "", "title");
			Assert.Equal("Form", utility.getVariable("pagetitle"));
			a.saveSnapshot(temp, "");
			Assert.EndsWith(".jpg", parameters.logStepJpegAttachment);
			// A JPEG starts with the bytes FF D8, so the second byte checks the snapshot's format.
			Assert.Equal(0xD8, File.ReadAllBytes(Path.Combine(temp, parameters.logStepJpegAttachment))[1]);
			Assert.Contains("clicked xyz", File.ReadAllText(Path.Combine(temp, parameters.logStepHtmlAttachment)));
		}

		[Fact]
		public void alertCookiesAndScript()
		{
			ok("openbrowser", "", serve() + "page.html");
			ok("click", "a");
			// While an alert is open, a snapshot for the verifyalerttext action writes no image.
			a.saveSnapshot(temp, "verifyalerttext");
			Assert.Equal("", parameters.logStepJpegAttachment);
			fails("Expected alert text containing 'Bye' but found 'Hello alert'", "verifyalerttext", "", "Bye");
			ok("verifyalerttext", "", "Hello");
			ok("acceptalert");
			ok("addcookie", "", "k|v");
			ok("getcookie", "", "k|cv");
			Assert.Equal("v", utility.getVariable("cv"));
			ok("deletecookie", "", "k");
			fails("Expected cookie 'k' but found no such cookie", "getcookie", "", "k");
			ok("executescript", "res", "return document.title + 1");
			Assert.Equal("Form1", utility.getVariable("res"));
			// A script that returns false makes the step fail.
			Assert.Equal(ExecutionStatus.Fail, run("executescript", "", "return false"));
			// An error whose text contains "No response from server for url" is logged as Warning,
			// not Fail.
			fails("No response from server for url", "executescript", "", "throw new Error('No response from server for url x')", ExecutionStatus.Warning);
		}

		[Fact]
		public void waitQueuedActionsBackAndShutdown()
		{
			ok("openbrowser", "", page);
			fails("Expected b to disappear within 1 seconds but found it still displayed", "waitforobjectnotpresent", "b", "1");
			ok("click", "r");
			ok("waitforobjectnotpresent", "gone", "5");
			// addaction only queues the double-click: the text is still "Dbl" until performaction
			// runs the queue.
			ok("addaction", "d", "doubleclick");
			ok("verifyobjectproperty", "d", "text|Dbl");
			ok("performaction");
			ok("verifyobjectproperty", "d", "text|double");
			ok("click", "l");
			ok("goback");
			ok("verifypageproperty", "", "url|" + page);
			ok("shutdowndriver");
			// After shutdowndriver, browser steps fail. With no remote session,
			// finishTestExecution returns "".
			fails("No browser is open", "goback");
			Assert.Equal("", a.finishTestExecution(ExecutionStatus.Pass));
		}

		[Fact]
		public void remoteSessionSendsItsStatus()
		{
			var port = freePort();
			driver = Process.Start(new ProcessStartInfo("/usr/bin/chromedriver", "--port=" + port) { UseShellExecute = false });
			var web = serve();
			utility.setParameter("RemoteUrl", "http://127.0.0.1:" + port);
			utility.setParameter("RemoteResultsApi", web + "rest/");
			// Polls the chromedriver port up to 50 times, 200 ms apart, for about 10 seconds in
			// all, until it accepts a connection.
			for (int i = 0; i < 50; i++)
			{
				try { new TcpClient("127.0.0.1", port).Close(); break; } catch { Thread.Sleep(200); }
			}
			ok("openbrowser", "", web + "page.html");
			ok("verifypageproperty", "", "title|Form");
			// With a remote session, finishing returns the job URL under RemoteResultsApi. It also
			// sends a PUT with {"passed": false} and Basic authorization built from the base64 of
			// RemoteUser:RemoteKey, which is "u:k" here.
			var url = a.finishTestExecution(ExecutionStatus.Fail);
			Assert.StartsWith(web + "rest/u/jobs/", url);
			Assert.Contains("PUT " + new Uri(url).AbsolutePath + " {\"passed\": false} Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("u:k")), requests);
		}
	}
}
