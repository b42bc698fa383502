/*
 * Starts, drives and closes one WebDriver session. openbrowser turns settings read through
 * utility.getParameter into driver options, then starts either a local driver or a
 * RemoteWebDriver. It also records the browser name and version and, for remote runs, the results
 * address. The driver field is the state that the rest of the class and testobject share;
 * navigation, page and cookie steps reach it through current, which throws until a session is
 * open. takeSnapshot hands its file names to the step log through parameters, and the status
 * report only acts after a remote session with a results API.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using garnoren;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Edge;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.IE;
using OpenQA.Selenium.Remote;
using OpenQA.Selenium.Safari;

namespace OpenQA.Selenium.Browser
{
	/// <summary>
	/// The browser session of a test case: opened from the settings Browser, DriverLocation,
	/// BrowserBinary, BrowserArguments and RemoteUrl; page level steps, cookies, snapshots, and the
	/// pass/fail report to the remote results service (RemoteResultsApi, RemoteUser, RemoteKey).
	/// </summary>
	public class browser
	{
		public IWebDriver driver;
		public string browsertype = string.Empty;
		public string browserversion = string.Empty;
		public string resultsUrl = string.Empty;

		public void openbrowser(string url, bool deleteCookies)
		{
			// Any earlier session is quit and the results address cleared first, so a local
			// session opened after a remote one sends no status to the old job.
			shutdown();
			resultsUrl = string.Empty;
			var type = utility.getParameter("Browser").ToLower().Trim();
			var folder = utility.getParameter("DriverLocation").Trim();
			var binary = utility.getParameter("BrowserBinary").Trim();
			// Arguments are separated by spaces or by commas before a '-', so --window-size=1280,800 stays whole.
			var args = Regex.Split(utility.getParameter("BrowserArguments"), @"\s+|,\s*(?=-)").Where(x => x != "").ToArray();
			// options holds whatever the switch built so the prompt rule and a remote session can
			// use it, and local waits to start a driver until it is known that no RemoteUrl is
			// set.
			DriverOptions options;
			Func<IWebDriver> local;
			switch (type)
			{
				case "":
				case "chrome":
				case "chromium":
				case "googlechrome":
				{
					var o = new ChromeOptions();
					if (binary != "") o.BinaryLocation = binary;
					o.AddArguments(args);
					options = o;
					// With no DriverLocation the service uses its default lookup for the driver
					// executable; otherwise it looks in that folder.
					local = () => new ChromeDriver(folder == "" ? ChromeDriverService.CreateDefaultService() : ChromeDriverService.CreateDefaultService(folder), o);
					break;
				}
				case "edge":
				case "msedge":
				{
					var o = new EdgeOptions();
					if (binary != "") o.BinaryLocation = binary;
					o.AddArguments(args);
					options = o;
					local = () => new EdgeDriver(folder == "" ? EdgeDriverService.CreateDefaultService() : EdgeDriverService.CreateDefaultService(folder), o);
					break;
				}
				case "firefox":
				{
					var o = new FirefoxOptions();
					if (binary != "") o.BinaryLocation = binary;
					o.AddArguments(args);
					options = o;
					local = () => new FirefoxDriver(folder == "" ? FirefoxDriverService.CreateDefaultService() : FirefoxDriverService.CreateDefaultService(folder), o);
					break;
				}
				case "ie":
				case "iexplore":
				case "internetexplorer":
				{
					// Internet Explorer and Safari take neither BrowserBinary nor
					// BrowserArguments.
					var o = new InternetExplorerOptions();
					options = o;
					local = () => new InternetExplorerDriver(folder == "" ? InternetExplorerDriverService.CreateDefaultService() : InternetExplorerDriverService.CreateDefaultService(folder), o);
					break;
				}
				case "safari":
				{
					var o = new SafariOptions();
					options = o;
					local = () => new SafariDriver(folder == "" ? SafariDriverService.CreateDefaultService() : SafariDriverService.CreateDefaultService(folder), o);
					break;
				}
				default:
					// Matching is on the lower-cased, trimmed setting, so "Chrome " selects
					// Chrome, but an unlisted name stops here before any browser starts.
					throw new Exception("Unknown browser '" + type + "' in setting Browser");
			}
			// An open alert is left alone by other commands, so alert steps can still see it.
			options.UnhandledPromptBehavior = UnhandledPromptBehavior.Ignore;
			var remote = utility.getParameter("RemoteUrl").Trim();
			// For a remote session the options built above are sent as its capabilities, so the
			// same Browser setting picks the remote browser, and DriverLocation is not used.
			driver = remote == "" ? local() : new RemoteWebDriver(new Uri(remote), options);

			// Name and version are what the driver reports once the session starts, not the
			// settings; a missing capability converts to an empty string.
			var caps = ((IHasCapabilities)driver).Capabilities;
			browsertype = Convert.ToString(caps.GetCapability("browserName"));
			browserversion = Convert.ToString(caps.GetCapability("browserVersion"));
			var api = utility.getParameter("RemoteResultsApi").Trim().TrimEnd('/');
			if (remote != "" && api != "")
			{
				// For example, RemoteResultsApi "base/" and RemoteUser "u" give "base/u/jobs/"
				// followed by the session id; the trailing slash trimmed above keeps a single
				// separator.
				resultsUrl = api + "/" + utility.getParameter("RemoteUser") + "/jobs/" + ((IHasSessionId)driver).SessionId;
			}
			if (deleteCookies)
			{
				driver.Manage().Cookies.DeleteAllCookies();
			}
			if (!string.IsNullOrWhiteSpace(url))
			{
				driver.Navigate().GoToUrl(url);
			}
		}

		public void shutdown()
		{
			if (driver != null)
			{
				var d = driver;
				// driver is cleared before Quit so that, if Quit throws, the session still counts
				// as closed and current refuses further steps instead of reusing it.
				driver = null;
				d.Quit();
			}
		}

		/// <summary>
		/// Every navigation, page and cookie step goes through this property, so a missing session
		/// gives one clear message.
		/// </summary>
		private IWebDriver current
		{
			get
			{
				if (driver == null) throw new Exception("No browser is open: use openbrowser first");
				return driver;
			}
		}

		public void goBack() { current.Navigate().Back(); }
		public void goForward() { current.Navigate().Forward(); }
		public void refresh() { current.Navigate().Refresh(); }
		public void gotourl(string url) { current.Navigate().GoToUrl(url); }

		public string getpageproperty(string name)
		{
			switch (name.ToLower().Trim())
			{
				case "title": return current.Title;
				case "url": return current.Url;
				case "htmlsource": return current.PageSource;
				default: throw new Exception("Unknown page property '" + name + "': use title, url or htmlsource");
			}
		}

		public void verifypageproperty(string name, string expected, Dictionary<string, string> dicModifier)
		{
			// htmlsource is checked by containment, since a whole page rarely equals an expected
			// text; title and url need an exact match unless the modifiers hold partmatch.
			var source = name.ToLower().Trim() == "htmlsource";
			var actual = getpageproperty(name);
			if (!utility.doesAttributeMatch(expected, actual, dicModifier, source))
			{
				throw new Exception("Expected page " + name + " '" + expected + "' but found " + (source ? "a page source without it" : "'" + actual + "'"));
			}
		}

		public void verifypagepropertynot(string name, string expected, Dictionary<string, string> dicModifier)
		{
			var source = name.ToLower().Trim() == "htmlsource";
			if (utility.doesAttributeMatch(expected, getpageproperty(name), dicModifier, source))
			{
				throw new Exception("Expected page " + name + " not to match '" + expected + "' but found it");
			}
		}

		public string getcookie(string name)
		{
			var cookie = current.Manage().Cookies.GetCookieNamed(name);
			if (cookie == null) throw new Exception("Expected cookie '" + name + "' but found no such cookie");
			return cookie.Value;
		}

		public void deletecookie(string name) { current.Manage().Cookies.DeleteCookieNamed(name); }

		public void addcookie(string name, string value)
		{
			// Any old cookie of that name goes first so the new value replaces it.
			current.Manage().Cookies.DeleteCookieNamed(name);
			current.Manage().Cookies.AddCookie(new Cookie(name, value));
		}

		/// <summary>
		/// Saves a .jpg screenshot and the page source into folder and names them for the next
		/// logged step. Nothing is saved with no browser open, nor when the next step handles an
		/// alert (the alert would be in the way); a failure here only leaves the names blank.
		/// </summary>
		public void takeSnapshot(string folder, string action, string nextAction)
		{
			// driver is read directly rather than through current, so a step without a browser
			// skips the snapshot instead of throwing.
			if (driver == null || nextAction.Contains("alert")) return;
			try
			{
				// Ticks keep two snapshots of the same action from overwriting each other.
				var name = action + "_" + DateTime.Now.Ticks;
				var shot = ((ITakesScreenshot)driver).GetScreenshot();
				var html = driver.PageSource;
				using (var image = Image.FromStream(new MemoryStream(shot.AsByteArray)))
				{
					image.Save(Path.Combine(folder, name + ".jpg"), ImageFormat.Jpeg);
				}
				File.WriteAllText(Path.Combine(folder, name + ".html"), html);
				// The names are only set once both files are written; writeStepExecutionResult
				// copies them into the next row and InitializeStepLog blanks them.
				parameters.logStepJpegAttachment = name + ".jpg";
				parameters.logStepHtmlAttachment = name + ".html";
			}
			catch (Exception ex)
			{
				Console.WriteLine("Snapshot not saved: " + ex.Message);
			}
		}

		/// <summary>
		/// PUTs {"passed": ...} to resultsUrl with RemoteUser and RemoteKey as basic credentials;
		/// does nothing for a local session. The name is not sent (every caller passes "").
		/// </summary>
		public void updateTestStatusOnSauceOnDemand(bool passed, string name)
		{
			// resultsUrl is only filled by openbrowser for a remote session with RemoteResultsApi
			// set.
			if (resultsUrl == "") return;
			var json = "{\"passed\": " + (passed ? "true" : "false") + "}";
			using (var client = new WebClient())
			{
				var credentials = utility.getParameter("RemoteUser") + ":" + utility.getParameter("RemoteKey");
				client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				// An error response from the service makes UploadString throw to the caller.
				client.UploadString(resultsUrl, "PUT", json);
			}
		}
	}
}
