/*
 * Carries out element, alert, list and keyboard steps for one object on the session held in the
 * static browser field. Each step builds a Selenium locator from how and what, then finds matches
 * through element() or displayed(). Where a lookup waits, poll retries it until objecttimeout or
 * the step's own timeout runs out. Text checks go through utility.doesAttributeMatch with
 * dicModifier, where a partmatch key turns equality into containment. Actions queued by addAction
 * sit in a static field shared by all instances, so a queue built over several steps runs only
 * when performAction is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Browser;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Support.UI;

namespace garnoren
{
	/// <summary>
	/// The element of one step, found by how (id, name, xpath, css, linktext, partiallinktext,
	/// classname, tagname) and what on the open browser. Lookups wait up to objecttimeout seconds
	/// (setting ObjectTimeout, 10 by default) unless nowait is set, when they look once.
	/// A failed check throws with what was expected and what was found.
	/// </summary>
	public class testobject
	{
		/// <summary>
		/// Shared by every instance and set outside this class; the driver property throws when it
		/// is null or its session is closed.
		/// </summary>
		public static browser browser;
		// The AddAction queue, kept across steps until PerformAction runs it.
		private static Actions queue;
		public Dictionary<string, string> dicModifier = new Dictionary<string, string>();
		public bool nowait;
		public double objecttimeout = 10;
		private string how = "", what = "", logicalname = "";

		/// <summary>
		/// Missing or null attributes leave how empty, so any lookup fails with an unknown-how
		/// error, except ExecuteScript, which then runs without an element.
		/// </summary>
		public testobject(Dictionary<string, string> attributes)
		{
			if (attributes != null)
			{
				attributes.TryGetValue("how", out how);
				attributes.TryGetValue("what", out what);
				attributes.TryGetValue("logicalname", out logicalname);
			}
			how = (how ?? "").ToLower().Trim();
			what = what ?? "";
			// For example, how "ID" and what "login" with no logicalname give "object id=login" in
			// messages.
			if (string.IsNullOrWhiteSpace(logicalname)) logicalname = "object " + how + "=" + what;
			double seconds;
			// Read with the invariant culture, so "2.5" is two and a half seconds on any machine;
			// zero, negative or unreadable values keep 10.
			if (double.TryParse(utility.getParameter("ObjectTimeout"), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds > 0)
			{
				objecttimeout = seconds;
			}
		}

		private IWebDriver driver
		{
			get
			{
				if (browser == null || browser.driver == null) throw new Exception("No browser is open: use openbrowser first");
				return browser.driver;
			}
		}

		/// <summary>
		/// how was lower-cased and trimmed in the constructor, so "XPath" works; what is used
		/// exactly as given.
		/// </summary>
		private By locator()
		{
			switch (how)
			{
				case "id": return By.Id(what);
				case "name": return By.Name(what);
				case "xpath": return By.XPath(what);
				case "css": return By.CssSelector(what);
				case "linktext": return By.LinkText(what);
				case "partiallinktext": return By.PartialLinkText(what);
				case "classname": return By.ClassName(what);
				case "tagname": return By.TagName(what);
				default: throw new Exception("Unknown how '" + how + "' for " + logicalname);
			}
		}

		/// <summary>Tries until true or timeout seconds pass (once with nowait).</summary>
		private bool poll(double timeout, Func<bool> condition)
		{
			// With a timeout of 3, the condition is tried about every 200 ms plus lookup time, and
			// the last try can fall just past the deadline; with nowait, end is now, so it is
			// tried once.
			var end = DateTime.Now.AddSeconds(nowait ? 0 : timeout);
			while (true)
			{
				try
				{
					if (condition()) return true;
				}
				catch (StaleElementReferenceException) { }
				if (DateTime.Now >= end) return false;
				Thread.Sleep(200);
			}
		}

		private bool displayed()
		{
			// FindElements gives an empty list rather than throwing, so no match simply means not
			// displayed.
			return driver.FindElements(locator()).Any(e => e.Displayed);
		}

		/// <summary>The first displayed match, else the first match; throws when none appears.</summary>
		private IWebElement element()
		{
			IWebElement found = null;
			// OrderBy is stable, so the first displayed match in page order wins, and a hidden
			// match is still returned when nothing is displayed.
			if (!poll(objecttimeout, () => (found = driver.FindElements(locator()).OrderBy(e => e.Displayed ? 0 : 1).FirstOrDefault()) != null))
			{
				throw new Exception("Expected " + logicalname + " (" + how + "=" + what + ") on the page but found none");
			}
			return found;
		}

		private IJavaScriptExecutor script { get { return (IJavaScriptExecutor)driver; } }

		public void verifyobjectpresent()
		{
			if (!poll(objecttimeout, displayed)) throw new Exception("Expected " + logicalname + " to be displayed but found it absent or hidden");
		}

		public void verifyobjectnotpresent()
		{
			if (displayed()) throw new Exception("Expected " + logicalname + " not to be displayed but found it displayed");
		}

		public void waitforobject(double timeout)
		{
			if (!poll(timeout, displayed)) throw new Exception("Expected " + logicalname + " to appear within " + timeout + " seconds but found it absent or hidden");
		}

		public void waitforobjectnotpresent(double timeout)
		{
			// Succeeds at once when nothing matches at all, as well as when every match is hidden.
			if (!poll(timeout, () => !displayed())) throw new Exception("Expected " + logicalname + " to disappear within " + timeout + " seconds but found it still displayed");
		}

		public void waitforobjectproperty(string name, string value, double timeout)
		{
			string actual = null;
			// actual is captured in the lambda so the message shows the last value read;
			// getobjectproperty itself waits objecttimeout for the element and throws if it never
			// appears.
			if (!poll(timeout, () => utility.doesAttributeMatch(value, actual = getobjectproperty(name), dicModifier, false)))
			{
				throw new Exception("Expected " + name + " of " + logicalname + " to become '" + value + "' within " + timeout + " seconds but found '" + actual + "'");
			}
		}

		public void fireevent(string eventName)
		{
			var name = eventName.Trim().ToLower();
			// "onclick", " OnChange" and "click" each reduce to a bare event name; a plain Event
			// is sent, not a mouse or keyboard event.
			if (name.StartsWith("on")) name = name.Substring(2);
			script.ExecuteScript("arguments[0].dispatchEvent(new Event(arguments[1], {bubbles: true, cancelable: true}));", element(), name);
		}

		public void clear() { element().Clear(); }

		/// <summary>"on" checks, "off" unchecks; any other value clicks the match (a radio button) with that value.</summary>
		public void check(string value)
		{
			switch (value.ToLower().Trim())
			{
				case "on":
				{
					var e = element();
					if (!e.Selected) e.Click();
					break;
				}
				case "off":
				{
					var e = element();
					if (e.Selected) e.Click();
					break;
				}
				default:
				{
					// Waits until at least one match exists, then looks once for the value; for
					// example, a radio group found by name with value "L" clicks the button whose
					// value is L.
					element();
					var e = driver.FindElements(locator()).FirstOrDefault(x => x.GetAttribute("value") == value);
					if (e == null) throw new Exception("Expected an option with value '" + value + "' in " + logicalname + " but found none");
					if (!e.Selected) e.Click();
					break;
				}
			}
		}

		/// <summary>With waitEnabled, waits for the element to be displayed and enabled first.</summary>
		public void click(bool waitEnabled)
		{
			var e = element();
			// Waits at most objecttimeout for displayed and enabled; the click is tried whether or
			// not that happened.
			if (waitEnabled) poll(objecttimeout, () => e.Displayed && e.Enabled);
			e.Click();
		}

		public void enterdata(string text, bool clearFirst)
		{
			var e = element();
			if (clearFirst) e.Clear();
			e.SendKeys(text);
		}

		/// <summary>Keys joined by '+', each a Selenium key name (ENTER, TAB, ARROWDOWN...) or plain text.</summary>
		public void KeyPress(string keys)
		{
			var text = "";
			foreach (var key in keys.Split('+'))
			{
				var field = typeof(Keys).GetField(key.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
				// "CONTROL+a" becomes the Control key code then "a", sent in one SendKeys call;
				// key names ignore case, and other parts are sent as typed, spaces included.
				text += field != null ? (string)field.GetValue(null) : key;
			}
			element().SendKeys(text);
		}

		public void submit() { element().Submit(); }

		/// <summary>Selects each item by its text, else by its value; multiple clears a multi-select first.</summary>
		public void selectitem(string[] items, bool multiple)
		{
			var list = new SelectElement(element());
			// Without multiple, only the first item is used; an empty items array selects nothing
			// and does not fail.
			if (multiple && list.IsMultiple) list.DeselectAll();
			foreach (var item in multiple ? items : items.Take(1))
			{
				// Trimmed visible text must match exactly before the value attribute is tried.
				var option = list.Options.FirstOrDefault(x => x.Text.Trim() == item) ?? list.Options.FirstOrDefault(x => x.GetAttribute("value") == item);
				if (option == null) throw new Exception("Expected item '" + item + "' in " + logicalname + " but found " + string.Join(", ", list.Options.Select(x => "'" + x.Text.Trim() + "'")));
				if (!option.Selected) option.Click();
			}
		}

		/// <summary>Selects the index-th item, counting from 1, and returns its text.</summary>
		public string selectitem(int index)
		{
			var list = new SelectElement(element());
			// Index 1 selects the option at position 0; 0, or an index beyond the count, fails
			// with the number of items found.
			if (index < 1 || index > list.Options.Count) throw new Exception("Expected item " + index + " in " + logicalname + " but found " + list.Options.Count + " items");
			list.SelectByIndex(index - 1);
			return list.SelectedOption.Text.Trim();
		}

		private IAlert alert()
		{
			IAlert found = null;
			// SwitchTo().Alert throws NoAlertPresentException when none is open, which the lambda
			// turns into a failed try.
			if (!poll(objecttimeout, () => { try { found = driver.SwitchTo().Alert(); return true; } catch (NoAlertPresentException) { return false; } }))
			{
				throw new Exception("Expected an alert but found none");
			}
			return found;
		}

		public void acceptalert() { alert().Accept(); }
		public void dismissalert() { alert().Dismiss(); }

		public void verifyalert(string text)
		{
			var actual = alert().Text;
			if (!utility.doesAttributeMatch(text, actual, dicModifier, true)) throw new Exception("Expected alert text containing '" + text + "' but found '" + actual + "'");
		}

		/// <summary>text, displayed, enabled, selected and tagname are read from the element; other names are its attributes.</summary>
		public string getobjectproperty(string name)
		{
			var e = element();
			switch (name.ToLower().Trim())
			{
				case "text": return e.Text;
				// Booleans are lower-cased to "true" or "false" so they compare with expected
				// values written that way.
				case "displayed": return e.Displayed.ToString().ToLower();
				case "enabled": return e.Enabled.ToString().ToLower();
				case "selected": return e.Selected.ToString().ToLower();
				case "tagname": return e.TagName;
				default: return e.GetAttribute(name) ?? "";
			}
		}

		public void setobjectproperty(string name, string value)
		{
			// setAttribute alone changes only the markup; for value, the live property is set too
			// so the field shows the new text.
			script.ExecuteScript("arguments[0].setAttribute(arguments[1], arguments[2]); if (arguments[1] == 'value') arguments[0].value = arguments[2];", element(), name, value);
		}

		public void verifyobjectproperty(string name, string value)
		{
			var actual = getobjectproperty(name);
			if (!utility.doesAttributeMatch(value, actual, dicModifier, false)) throw new Exception("Expected " + name + " of " + logicalname + " to be '" + value + "' but found '" + actual + "'");
		}

		public void verifyobjectpropertynot(string name, string value)
		{
			var actual = getobjectproperty(name);
			if (utility.doesAttributeMatch(value, actual, dicModifier, false)) throw new Exception("Expected " + name + " of " + logicalname + " not to be '" + value + "' but found '" + actual + "'");
		}

		/// <summary>
		/// The visible text of body, not the HTML source, so markup and hidden text do not match.
		/// </summary>
		private string pagetext { get { return driver.FindElement(By.TagName("body")).Text; } }

		public void verifytextonpage(string text)
		{
			if (!poll(objecttimeout, () => utility.doesAttributeMatch(text, pagetext, dicModifier, true))) throw new Exception("Expected text '" + text + "' on the page but found it absent");
		}

		public void verifytextnotonpage(string text)
		{
			if (utility.doesAttributeMatch(text, pagetext, dicModifier, true)) throw new Exception("Expected text '" + text + "' not on the page but found it");
		}

		private List<string> items()
		{
			// Descendant option and li elements cover both select boxes and HTML lists; their
			// texts are trimmed.
			return element().FindElements(By.XPath(".//option|.//li")).Select(x => x.Text.Trim()).ToList();
		}

		public void verifylistitempresent(string item)
		{
			var all = items();
			if (!all.Any(x => utility.doesAttributeMatch(item, x, dicModifier, false))) throw new Exception("Expected item '" + item + "' in " + logicalname + " but found " + string.Join(", ", all));
		}

		public void verifylistitemnotpresent(string item)
		{
			if (items().Any(x => utility.doesAttributeMatch(item, x, dicModifier, false))) throw new Exception("Expected item '" + item + "' not in " + logicalname + " but found it");
		}

		/// <summary>Runs the script with the element (when the step names one found) as arguments[0]; null gives "".</summary>
		public string ExecuteScript(string code)
		{
			// There is no wait here: a locator with no match runs the script without an element
			// rather than failing.
			var target = how == "" ? null : driver.FindElements(locator()).FirstOrDefault();
			var result = target == null ? script.ExecuteScript(code) : script.ExecuteScript(code, target);
			// Booleans become "true" or "false", and numbers use the invariant culture, so 1.5
			// stays "1.5".
			if (result is bool) return result.ToString().ToLower();
			return Convert.ToString(result, CultureInfo.InvariantCulture) ?? "";
		}

		public void mouseOver() { new Actions(driver).MoveToElement(element()).Perform(); }
		public void mouseClick() { new Actions(driver).MoveToElement(element()).Click().Perform(); }

		/// <summary>Queues click, doubleclick, rightclick, mouseover, clickandhold, release or sendkeys (data) on the element.</summary>
		public void addAction(string name, string data)
		{
			// The queue is bound to the driver open at the first addAction and, being static,
			// stays across instances and steps.
			if (queue == null) queue = new Actions(driver);
			var e = element();
			switch (name.ToLower().Trim())
			{
				case "click": queue.Click(e); break;
				case "doubleclick": queue.DoubleClick(e); break;
				case "rightclick":
				case "contextclick": queue.ContextClick(e); break;
				case "mouseover":
				case "movetoelement": queue.MoveToElement(e); break;
				case "clickandhold": queue.ClickAndHold(e); break;
				case "release": queue.Release(e); break;
				case "sendkeys": queue.SendKeys(e, data); break;
				default: throw new Exception("Unknown action '" + name + "': use click, doubleclick, rightclick, mouseover, clickandhold, release or sendkeys");
			}
		}

		public void performAction()
		{
			if (queue == null) throw new Exception("Expected actions added with AddAction but found none");
			var actions = queue;
			// The queue is cleared before Perform so a failing run is not replayed by the next
			// performAction.
			queue = null;
			actions.Perform();
		}
	}
}
