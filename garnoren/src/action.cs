/*
 * Runs one keyword-driven browser test step at a time. initialize reads a step row (comments,
 * parent, test_object, step_action, data, options) and an object definition, replaces variables,
 * and splits the data on '|'. perform then builds a testobject and dispatches on the lower-cased
 * action to browser, testobject, utility or database calls. It records the step's description,
 * status and remark in the shared parameters class. initialize must run before each perform,
 * because perform reads only the fields initialize fills. Failures inside the dispatch become a
 * Fail or Warning status instead of escaping, and finishTestExecution shuts the browser and
 * returns its results URL.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.Events;
using OpenQA.Selenium.Browser;
using OpenQA.Selenium.Interactions;
using System.Media;
using OpenQA.Selenium.Interactions.Internal;
using OpenQA.Selenium.Support.UI;
using System.Drawing.Imaging;
using System.Data;
using System.Linq;





namespace garnoren
{
	/// <summary>
	/// Executes steps one initialize/perform pair at a time, reusing the same browser and recovery
	/// objects across all steps run through one instance.
	/// </summary>
	public class action
	{
		#region define variables

		/// <summary>
		/// Created once in the constructor and used by every step of this instance, so a browser
		/// opened by an openbrowser step is the one later steps navigate, verify and shut down.
		/// </summary>
		private browser olafwebbrowser;
		private recovery olafrecovery;
		/// <summary>
		/// Pieces of the data column split on '|', each trimmed and passed through variable
		/// replacement; for example data "Red | 2" gives the two pieces "Red" and "2".
		/// </summary>
		public string[] arrStepData;

		/// <summary>
		/// Expected-values row read by the verifydatabase step (its SQLQuery column and param1,
		/// param2 and so on); initialize resets it to null, so it has to be assigned after
		/// initialize and before perform.
		/// </summary>
		public DataRow dbTestData=null;

		public string tag = string.Empty;
		public string step_comments = string.Empty;
		public string step_parent = string.Empty;
		public string step_testobject = string.Empty;
		public string step_action = string.Empty;
		public string step_modifier = string.Empty;
		public string step_data = string.Empty;
		/// <summary>
		/// Step options handed to the test object and page checks by reference; some verify steps
		/// write a partmatch entry into it, and that entry stays in this same dictionary for later
		/// steps.
		/// </summary>
		public Dictionary<string, string> dicModifier = new Dictionary<string, string>();
		public string browserVersion = string.Empty;

		/// <summary>
		/// Object definition for the current step with variables replaced; rebuilt by each
		/// initialize and read by perform for logicalname and, in verifypagedisplayed, for how and
		/// what.
		/// </summary>
		private Dictionary<string, string> objectAttributes = new Dictionary<string, string>();

		#endregion define variables

		public action()
		{
			olafwebbrowser = new browser();
			olafrecovery = new recovery();
		}

		public void initialize(DataRow testStepRow=null, Dictionary<string, string> dicObjectDefition=null)
		{

			// A new dictionary each call, so attributes from the previous step's object never
			// carry over.
			objectAttributes= new Dictionary<string, string>();
			foreach (var item in dicObjectDefition)
			{
				// An attribute whose replacement throws is left out of the dictionary instead of
				// failing the step.
				try{
					objectAttributes[item.Key]= utility.replacevariables(item.Value) ;
				}
				catch(Exception ex)
				{
                    //do nothing
				}
			}

			// Each column is trimmed and passed through variable replacement; parent, step_action
			// and options are also lower-cased, so the action switch and the option checks in
			// perform match regardless of the case written in the test data.
			step_comments = testStepRow["comments"].ToString().Trim();
			step_comments = utility.replacevariables(step_comments);

			step_parent = testStepRow["parent"].ToString().ToLower().Trim();
			step_parent = utility.replacevariables(step_parent);

			step_testobject = testStepRow["test_object"].ToString().Trim();
			step_testobject = utility.replacevariables(step_testobject);
			
			step_action = testStepRow["step_action"].ToString().ToLower().Trim();
			step_action = utility.replacevariables(step_action);
			
			// step_data keeps the trimmed text as written; variable replacement is applied only to
			// the individual pieces stored in arrStepData below.
			step_data = testStepRow["data"].ToString().Trim();

			step_modifier = testStepRow["options"].ToString().ToLower().Trim();
			step_modifier = utility.replacevariables (step_modifier);

			// Split always returns at least one element, so arrStepData[0] exists even when the
			// data column is empty (it is then an empty string).
			arrStepData = step_data.Split('|');
			var ctr=0;
			// Assigning array elements while iterating the same array with foreach is allowed,
			// because element writes do not invalidate an array enumerator.
			foreach (string strTestData in arrStepData)
			{
				arrStepData[ctr] = utility.replacevariables(strTestData.Trim());
				ctr++;
			}

			// The step log is prepared here, before perform writes the description, status and
			// remark for this step.
			parameters.InitializeStepLog();
			dbTestData=null;
		}

		/// <summary>
		/// Prints the step, builds a testobject, dispatches on step_action and records the outcome
		/// in parameters; exceptions thrown inside the dispatch are caught and turned into a step
		/// status.
		/// </summary>
		public void perform()
		{
			System.Console.WriteLine("-----------------------------------------------");
			System.Console.WriteLine(step_action);
			System.Console.WriteLine(step_data);

			string logicalName="";
			// A definition without a logicalname key leaves logicalName empty, which only changes
			// the log text.
			try{
				logicalName=objectAttributes["logicalname"];
			}
			catch{
                //do nothing
			}
			testobject o = new testobject(objectAttributes);
			// browser is assigned on the type, so it is static and points every testobject at this
			// instance's browser.
			testobject.browser=olafwebbrowser;
			o.dicModifier=dicModifier;
			// A nowait key in the modifiers sets the flag; several cases below force it to true
			// regardless.
			if (dicModifier.ContainsKey("nowait")){
				o.nowait=true;
			}
			else {
				o.nowait=false;
			}
			
			try
			{
				// Status starts as Pass and changes only when the executescript case sets it or
				// the catch block runs.
				parameters.logStepStatus = ExecutionStatus.Pass;
				
				switch (step_action)
				{
					case "openbrowser":
						{
							parameters.logStepDescription = "Open a new browser and go to '" + step_data + "'";
							// Cookies are deleted by default; when both options are present
							// {keepcookies} wins because it is checked last.
							bool deleteCookies=true;
							if (step_modifier.Contains("{deletecookies}"))
							{
								deleteCookies=true;
							}
							if (step_modifier.Contains("{keepcookies}"))
							{
								deleteCookies=false;
							}
							
							olafwebbrowser.openbrowser(arrStepData[0], deleteCookies);
							// Browser type and version are joined with no separator.
							browserVersion = olafwebbrowser.browsertype + olafwebbrowser.browserversion;
							break;
						}
					case "settestmode":
						{
							parameters.logStepDescription = "" ;
							var variableName="TestMode";
							var variableValue="";
							// Two pieces name a sub-mode: "Login|on" stores TestMode[Login]=on.
							// One piece sets TestMode itself: "on" stores TestMode=on. With three
							// or more pieces only the first is used, as the value of TestMode.
							if (arrStepData.Length.Equals(2))
							{
								variableName = variableName + "[" + arrStepData[0] + "]";
								variableValue = arrStepData[1];
							}
							else 
							{
								variableValue = arrStepData[0];
							}

							// When both parent and object are given, the variable is set only if
							// verifyobjectpresent does not throw; any exception is swallowed, so
							// this step keeps Pass and the remark shows whatever value the
							// variable ends up holding.
							o.nowait=true;
							try{
								if (!string.IsNullOrWhiteSpace(step_parent) && !string.IsNullOrWhiteSpace(step_testobject))
								{
									o.verifyobjectpresent();
								}
								utility.setVariable(variableName, variableValue);
							}
							catch
							{
                                //do nothing
							}
							parameters.logStepRemark= "Test Mode: " + variableName + "=" + utility.getVariable(variableName) ;

							break;
						}
					case "shutdowndriver":
					{
						parameters.logStepDescription = "Close all browser/ windows";
						olafwebbrowser.shutdown();
						break;
					}

					case "fireevent":
					{
						parameters.logStepDescription = "Fire " + step_data + " event on " + logicalName ;
						o.nowait=true;
						o.fireevent(step_data);
						break;
					}
					case "goback":
					{
						parameters.logStepDescription = "Go backward in browser" ;
						olafwebbrowser.goBack();
						break;
					}
					case "goforward":
					{
						parameters.logStepDescription = "Go forward in browser" ;
						olafwebbrowser.goForward();
						break;
					}
					case "refreshbrowser":
					{
						parameters.logStepDescription = "Refresh browser" ;
						olafwebbrowser.refresh();
						break;
					}
					case "navigateurl":
					{
						parameters.logStepDescription = "Navigate to url " + step_data + " in existing browser";
						olafwebbrowser.gotourl(step_data);
						break;

					}
					case "clear":
					{
						parameters.logStepDescription = "Clear text in " + logicalName;
						o.clear();
						// The test object's name doubles as a variable name holding the last value
						// written to that object, here cleared to empty.
						utility.setVariable(step_testobject, "");
						break;
					}
					case "check":
					{
                        // Empty data defaults to "on", so a bare check step passes "on" to the
                        // object and stores it.
                        if (string.IsNullOrWhiteSpace(arrStepData[0])){
                            arrStepData[0]="on";
                        }
						parameters.logStepDescription = "Check " + arrStepData[0] + " " + logicalName;
						o.check(arrStepData[0]);
						utility.setVariable(step_testobject, arrStepData[0]);
						break;
					}
					case "uncheck":
					{
						parameters.logStepDescription = "Uncheck " + logicalName;
						o.check ("off");
						utility.setVariable(step_testobject, "off");
						break;
					}
					case "click":
					{
						parameters.logStepDescription = "Click on " + logicalName ;
						o.click(true);
						break;
					}
					case "enteruniquedata":
					{
						parameters.logStepDescription = "Enter unique string of " + arrStepData[0] + " characters in " + logicalName;
						// Convert.ToInt16 throws for non-numeric text or values outside the Int16
						// range, which fails the step through the catch below.
						int strCount = System.Convert.ToInt16(arrStepData[0]);
						step_data = utility.generateUniqueString(strCount);
						// The false argument is the only difference from clearandenterdata, which
						// passes true.
						o.enterdata(step_data, false);
						utility.setVariable(step_testobject, step_data);
					break;
					}
					// All five action names run the same code, including appenddata and
					// appendtext.
					case "enterdata":
					case "type":
					case "typestring":
					case "appenddata":
					case "appendtext":
					{
						parameters.logStepDescription = "Enter text " + step_data + " in " + logicalName ;
						o.enterdata(step_data, false);
						utility.setVariable(step_testobject, step_data);
					break;
					}
					case "clearandenterdata":
					{
						parameters.logStepDescription = "Clear existing text and type " + step_data + " in " + logicalName ;
						o.enterdata(step_data, true);
						utility.setVariable(step_testobject, step_data);
					break;
					}
					case "keypress":
					{
						parameters.logStepDescription = "Press key/s " + step_data + " on " + logicalName;
						o.KeyPress(step_data);
						utility.setVariable(step_testobject, step_data);
					break;
					}
					case "submit":
					{
						parameters.logStepDescription = "Submit form containing " + logicalName;
						o.submit();
						break;
					}
					case "pause":
					case "wait":
					{
						parameters.logStepDescription = "Wait for " + arrStepData[0] + " seconds";
						// float.Parse uses the current culture, so a value such as "1.5" parses
						// only where the decimal separator is a dot.
						utility.pause(float.Parse(arrStepData[0]));
						break;
					}
					case "selectitem":
					{
						parameters.logStepDescription = "Select item " + arrStepData[0] + " from " + logicalName;
						// The flag is false here and true in the multiple-item case below; only
						// the first piece is stored as the variable value.
						o.selectitem(arrStepData, false);
						utility.setVariable(step_testobject, arrStepData[0]);
						break;
					}
					case "selectmultipleitems":
					case "selectmultipleitem":
					case "selectitems":
					{
						parameters.logStepDescription = "Select item/s " + step_data + " from " + logicalName;
						o.selectitem(arrStepData, true);
						utility.setVariable(step_testobject, step_data);
						break;
					}
					case "selectitembyindex":
					{
						parameters.logStepDescription = "Select " + utility.FormatOrdinalNumber(arrStepData[0]) + " item from " + logicalName;
						// The index is parsed with int.Parse, and the value returned by the test
						// object is what gets stored.
						var selectedItem=o.selectitem(int.Parse(arrStepData[0]));
						utility.setVariable(step_testobject, selectedItem);
						break;
					}
					
					case "waitforobject":
					{
						// A zero or unparsable first piece falls back to the object's
						// objecttimeout: "15" waits up to 15, while "", "0" or "2.5" use
						// objecttimeout.
						double timeout;
						try{
							timeout = int.Parse(arrStepData[0]);
							if (timeout.Equals(0))
							{
								timeout= o.objecttimeout;
							}
						}
						catch{
							timeout= o.objecttimeout;
						}
					
						parameters.logStepDescription = "Wait upto " + timeout.ToString() + " seconds for " + logicalName + " to appear";
						o.waitforobject(timeout);
						break;
					}
					case "waitforobjectnotpresent":
					{
						double timeout;
						try{
							timeout = int.Parse(arrStepData[0]);
							if (timeout.Equals(0))
							{
								timeout= o.objecttimeout;
							}
						}
						catch{
							timeout= o.objecttimeout;
						}
						parameters.logStepDescription = "Wait upto " + timeout.ToString() + " seconds for " + logicalName + " to disappear";
						o.waitforobjectnotpresent(timeout);
						break;
					}

					case "waitforproperty":
					{
						double timeout;
						parameters.logStepDescription = "";
						try{
							// Here the timeout is the third piece, so "value|Done|30" waits up to
							// 30 for property value to reach Done; a missing third piece falls
							// back to objecttimeout.
							timeout = int.Parse(arrStepData[2]);
							if (timeout.Equals(0))
							{
								timeout= o.objecttimeout;
							}
						}
						catch{
							timeout= o.objecttimeout;
						}
						parameters.logStepDescription = "Wait upto " + timeout.ToString() + " seconds for " + logicalName + " to achieve property value " + arrStepData[0] + "=" + arrStepData[1];
						o.waitforobjectproperty(arrStepData[0], arrStepData[1], timeout);
						break;
					}
					


					case "acceptalert":
					{
						parameters.logStepDescription = "Accept alert";
						o.acceptalert();
						break;
					}
					case "dismissalert":
					{
						parameters.logStepDescription = "Dismiss alert" ;
						o.dismissalert();
						break;

					}
					case "verifyalerttext":
					{
						parameters.logStepDescription = "Verify alert text contains '" + step_data + "'";
						o.verifyalert(step_data);
						break;

					}


					case "getattribute":
					case "getobjectproperty":
					{
						string variableName;
						// The variable name is the second piece when given, otherwise the test
						// object name plus the property: "href|link" stores to link, and "href"
						// alone stores to <test_object>.href.
						if (arrStepData.Length>=2 && !string.IsNullOrWhiteSpace(arrStepData[1])){
							variableName = arrStepData[1];
						}
						else {
							variableName = step_testobject + "." + arrStepData[0];
						}
						parameters.logStepDescription = "Get value of property " + arrStepData[0] + " for " + logicalName + " and store to " + variableName + " variable";
						
						var propvalue=o.getobjectproperty(arrStepData[0]);
						utility.setVariable(variableName, propvalue);
						break;
					}
					case "setattribute":
					{
						parameters.logStepDescription = "Set " + arrStepData[0] + "=" + arrStepData[1] + " for " + logicalName;
						o.setobjectproperty(arrStepData[0], arrStepData[1]);
						break;
					}
					case "getpageproperty":
					{
						string variableName;
						if (arrStepData.Length>=2 && !string.IsNullOrWhiteSpace(arrStepData[1])){
							variableName = arrStepData[1];
						}
						else {
							// Without a second piece the name is "page" plus the property, so
							// "title" stores to pagetitle.
							variableName = "page" + arrStepData[0];
						}
						parameters.logStepDescription = "Get value of property " + arrStepData[0] + " for current page " + " and store to " + variableName + " variable";

						utility.setVariable(variableName, olafwebbrowser.getpageproperty(arrStepData[0]));
						break;
					}
					
					
					case "verifytextcontained":
					case "verifytextpresent":
					{
						parameters.logStepDescription = "Verify text for " + logicalName + " contains " + step_data;
						// Writing partmatch through o.dicModifier changes the action's own
						// dictionary, because both refer to the same object, so the entry remains
						// for later steps.
						o.dicModifier["partmatch"] = "true";
						o.verifyobjectproperty("text", step_data);
						break;
					}
					case "verifytextonpage":
					{
						parameters.logStepDescription = "Verify text " + step_data + " appears on page";
						o.dicModifier["partmatch"] = "true";
						o.verifytextonpage(step_data);
						break;
					}
					case "verifytextnotonpage":
					{
						parameters.logStepDescription = "Verify text " + step_data + " does NOT appears on page" ;
						o.verifytextnotonpage(step_data);
						break;
					}
					case "verifylistitempresent":
					{
						parameters.logStepDescription = "Verify item " + step_data + " is present in list of items in " + logicalName;
						o.verifylistitempresent(step_data);
						break;
					}
					case "verifylistitemnotpresent":
					{
						parameters.logStepDescription = "Verify item " + step_data + " is NOT present in list of items in " + logicalName;
						o.verifylistitemnotpresent(step_data);
						break;
					}
					case "verifyobjectpresent":
					case "verifyobjectdisplayed":
					{
						parameters.logStepDescription = "Verify " + logicalName + " is displayed on current page";
						o.verifyobjectpresent();
						break;
					}
					case "verifyobjectnotpresent":
					{
						parameters.logStepDescription = "Verify " + logicalName + " is NOT displayed on page" ;
						o.verifyobjectnotpresent();
						break;
					}
					case "verifyobjectproperty":
					{
						parameters.logStepDescription = "Verify value of property " + arrStepData[0] + " for " + logicalName + " matches to " + arrStepData[1] ;
						o.verifyobjectproperty(arrStepData[0], arrStepData[1]);
						break;
					}
					case "verifyobjectpropertynot":
					{
						parameters.logStepDescription = "Verify value of property " + arrStepData[0] + " for " + logicalName + " does NOT matches to " + arrStepData[1] ;
						o.verifyobjectpropertynot(arrStepData[0], arrStepData[1]);
						break;
					}
					case "verifypageproperty":
					{
							parameters.logStepDescription = "Verify value of property " + arrStepData[0] + " for current page matches to " + arrStepData[1];
							olafwebbrowser.verifypageproperty(arrStepData[0], arrStepData[1], dicModifier);
							break;
					}
					case "verifytextinpagesource":
					{
						parameters.logStepDescription = "Verify text " + step_data + " appears sonmewhere in page source" ;

						olafwebbrowser.verifypageproperty("htmlsource", step_data, dicModifier);
						break;
					}
					case "verifytextnotinpagesource":
					{
						parameters.logStepDescription = "Verify text " + step_data + " does NOT appears anywhere in page source" ;
						olafwebbrowser.verifypagepropertynot("htmlsource", step_data, dicModifier);
						break;
					}
					case "verifypagedisplayed":
					{
						parameters.logStepDescription = "Verify page '" + step_parent + "' is currently displayed." ;
						// The page object's how and what attributes become the property name and
						// the expected value; a definition missing either key throws
						// KeyNotFoundException, which fails the step.
						olafwebbrowser.verifypageproperty (objectAttributes["how"], objectAttributes["what"], dicModifier);
						break;
					}

					case "executescript":
					case "executestatement":
					{
						parameters.logStepDescription = "Execution following javascipt " + Environment.NewLine + step_data ;
						o.nowait=true;
						var result = o.ExecuteScript(step_data);
						// A script result of "true" or "false" in any case sets Pass or Fail; any
						// other result is stored in a variable named after the test object, and
						// the step keeps Pass.
						switch (result.ToLower())
						{
							case "true" :
							{
								parameters.logStepStatus=ExecutionStatus.Pass;
								break;
							}
							case "false":
							{
								parameters.logStepStatus=ExecutionStatus.Fail;
								break;
							}
							default:
							{
								utility.setVariable(step_testobject, result);
								parameters.logStepRemark = "Script return value " + result + " stored to " + step_testobject ;
								break;
							}

						}
						break;
					}

					case "getnumberfromtext":
					{
						parameters.logStepDescription = "Extract number from " + step_data + " and store to " + step_testobject + " variable";
						var number = utility.getNumberFromText(step_data);
						utility.setVariable(step_testobject, number.ToString());
						break;
					}

					case "setvariable":
					{
						parameters.logStepDescription = "Store variable " + arrStepData[0] + "=" + arrStepData[1];
						utility.setVariable(arrStepData[0], arrStepData[1]);
						break;
					}
					case "setparameter":
					{
						parameters.logStepDescription = "Store parameter " + arrStepData[0] + "=" + arrStepData[1];
						utility.setParameter(arrStepData[0], arrStepData[1]);
						break;
					}

					//database connections
					case "getdatafromdatabase":
					{
						parameters.logStepDescription = "Retrieve data from database using sql query: " + step_data;
						// getdatafromdatabase and getuserfortesting run the same call;
						// step_testobject is passed as the database hint that selects the server
						// parameter.
						new garnoren.database(step_data, step_testobject).GetDataFromDatabase();
						break;
					}
					case "getuserfortesting":
					{
						parameters.logStepDescription = "Retrieve users for use in tests using sql query: " + step_data;
						new garnoren.database(step_data, step_testobject).GetDataFromDatabase();
						break;
					}
					case "executedatabasequery":
					{
						parameters.logStepDescription = "Execute sql query: " + step_data;
						// false runs the text with ExecuteNonQuery, so no rows are read back.
						new garnoren.database(step_data, step_testobject).RunSqlQuery(false);
						break;
					}
					case "verifydatabase":
					{
						parameters.logStepDescription = "Verify database records";
						// Requires dbTestData to have been set after initialize; its SQLQuery
						// column supplies the query and its param columns the expected values.
						new garnoren.database(dbTestData["SQLQuery"].ToString(), step_testobject).verifyDatabase(dbTestData, dicModifier);
						break;
					}
					
					case "generaterandomnumber":
					{
						parameters.logStepDescription = "Generate random number of " + arrStepData[0] + " digits";
						var destVariable = "RandomNumber";
						// A missing third piece throws IndexOutOfRangeException, which is caught
						// so the default name RandomNumber is kept.
						try{
							destVariable = arrStepData[2];
						}
						catch{
                            //do nothing
						}
						// The first two pieces are parsed as the two arguments of
						// generaterandomnumber; a missing or non-numeric piece fails the step.
						var gennumber = utility.generaterandomnumber(int.Parse(arrStepData[0]), int.Parse(arrStepData[1]));
						utility.setVariable(destVariable, gennumber.ToString());
						parameters.logStepRemark = "Generated random number " + gennumber.ToString() + " has been stored to variable " + destVariable;
						break;
					}

					case "generateuniquestring":
					case "generaterandomstring":
					{
						parameters.logStepDescription = "Generate a unique/ random string of " + arrStepData[0] + " characters";
						var destVariable = "RandomString";
						try{
							// A missing second piece is caught, keeping the default variable name
							// RandomString.
							destVariable = arrStepData[1];
						}
						catch{
                            //do nothing
						}
						var strValue = utility.generateUniqueString(int.Parse(arrStepData[0]));
						utility.setVariable(destVariable, strValue);
						parameters.logStepRemark = "Generated random string " + strValue + " has been stored to variable " + destVariable;
						break;
					}

					case "generateuniquemobileno":
					{
						parameters.logStepDescription = "Generate a unique mobile number" ;

						// Builds a 10-digit string from 3+3+4 random digits, and also
						// stores each digit as Char1, Char2 and so on, counting from 1.
						var UKmobileNo_first3digits=utility.generaterandomnumber(200, 999).ToString();
						var UKmobileNo_next3digits=utility.generaterandomnumber(100, 999).ToString();
						var UKmobileNo_last4digits=utility.generaterandomnumber(1000, 9999).ToString();
						var newMobileNo=UKmobileNo_first3digits + UKmobileNo_next3digits + UKmobileNo_last4digits;
						int ctr=1;
						while (ctr <= newMobileNo.Length)
						{
							utility.setVariable("Char" + ctr.ToString(), newMobileNo[ctr-1].ToString());
							ctr=ctr+1;
						}
                    
						utility.setVariable("mobileno", newMobileNo);
						parameters.logStepRemark="Generated mobile number " + newMobileNo  + " has been stored to variable mobileno";
						break;
					}

					case "mousemove":
					case "mouseover":
					{
						parameters.logStepDescription = "Mouse hover on " + logicalName;
						o.mouseOver();
						break;
					}

					case "mouseclick":
					{
						parameters.logStepDescription = "Mouse click on " + logicalName ;
						o.mouseClick();
						break;
					}


					case "addaction":
					{
						parameters.logStepDescription = "Add action " + arrStepData[0] + " for " + logicalName + " to be perfomed later with PerformAction";
						// With one piece the second argument is empty; with more, only the first
						// two pieces are used.
						if (arrStepData.Length.Equals(1))
						{
							o.addAction(arrStepData[0], "");
						}
						else
						{
							o.addAction(arrStepData[0], arrStepData[1]);
						}
						break;
					}
					case "performaction":
					{
						parameters.logStepDescription = "Perform all actions added in queue using AddAction method";
						o.performAction();
						break;
					}




					case "readcookie":
					case "getcookie":
						{
							string variableName;
							// The variable name is the second piece if given, then the test object
							// name, then "Cookie" plus the cookie name; "session" with no object
							// stores to Cookiesession.
							if (arrStepData.Length>=2 && !string.IsNullOrWhiteSpace(arrStepData[1])){
								variableName = arrStepData[1];
							}
							else {
								if (!string.IsNullOrWhiteSpace(step_testobject)){
									variableName = step_testobject;
								}
								else
								{
									variableName = "Cookie" + arrStepData[0];
								}

							}

							parameters.logStepDescription = "Extract current value for cookie name " + arrStepData[0] + " and store to " + variableName + " variable";
							var cookieValue=olafwebbrowser.getcookie(arrStepData[0]);
							utility.setVariable(variableName, cookieValue);
							break;
						}

					case "deletecookie":
					{
						parameters.logStepDescription = "Delete cookie named " + arrStepData[0];
						olafwebbrowser.deletecookie(arrStepData[0]);
							break;
					}
					case "updatecookie":
					case "addcookie":
					{
						parameters.logStepDescription = "Add/ update cookie named " + arrStepData[0] + " with value=" + arrStepData[1];
						olafwebbrowser.addcookie(arrStepData[0], arrStepData[1]);
						// The cookie value is also stored in a variable named after the cookie.
						utility.setVariable(arrStepData[0], arrStepData[1]);
						break;
					}

					default:
					{
						// Unknown actions throw into the catch below, so they are logged as Fail
						// with this message as the remark.
						throw new Exception("Undefined step action " + step_action);
					}
				}
			}

			catch (Exception ex)
			{
				System.Console.WriteLine("Exception: " + ex.Message);
				parameters.logStepRemark=ex.Message;
				parameters.logStepStatus=ExecutionStatus.Fail;
				
				// Messages containing any of these substrings, in any case, turn the Fail just set
				// into a Warning.
				if (ex.Message.IndexOf("No response from server for url", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					parameters.logStepStatus=ExecutionStatus.Warning;
				}
				if (ex.Message.IndexOf("docElement is null", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					parameters.logStepStatus=ExecutionStatus.Warning;
				}
				if (ex.Message.IndexOf("Cannot click on element", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					parameters.logStepStatus=ExecutionStatus.Warning;
				}
				if (ex.Message.IndexOf("Timed out after", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					parameters.logStepStatus=ExecutionStatus.Warning;
				}
				if (ex.Message.IndexOf("win is null", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					parameters.logStepStatus=ExecutionStatus.Warning;
				}
				
			}

			System.Console.WriteLine("-----------------------------------------------");
			System.Console.WriteLine("                                               ");
			// The run is stopped only when the final status is Fail, so a step downgraded to
			// Warning does not trigger it.
			if (step_modifier.Contains("{endtestonfailure}") && parameters.logStepStatus.Equals(ExecutionStatus.Fail))
			{
				parameters.terminateExecution=true;
			}

		}

		/// <summary>
		/// Shutdown and status-report errors are swallowed, so the results URL is still returned
		/// even when the browser is already closed.
		/// </summary>
		public string finishTestExecution(string testStatus)
		{
			var sauce_test_status=true;
			if (testStatus.Equals(ExecutionStatus.Fail)) {
				sauce_test_status=false;
			}
			try{
				olafwebbrowser.shutdown();
			}
			catch{
                //do nothing
            }

			try{
				// Reports the pass/fail flag through updateTestStatusOnSauceOnDemand after the
				// browser has been shut down.
				olafwebbrowser.updateTestStatusOnSauceOnDemand(sauce_test_status,"");
			}
			catch{
                //do nothing
			}
			return olafwebbrowser.resultsUrl;
		}

		public void saveSnapshot(string snapShotLocation, string next_step_action)
		{
			// Passes this step's action together with the next step's action supplied by the
			// caller.
			olafwebbrowser.takeSnapshot(snapShotLocation, step_action, next_step_action );
		}


	}
}
