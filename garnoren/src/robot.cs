/*
 * Declares robot as a testobject subclass whose constructor passes null to the base constructor.
 */
using OpenQA.Selenium;
using System.Collections.Generic;
using System.Security.Cryptography;

using System.Xml.XPath;




namespace garnoren
{
	class robot : testobject
	{
			public robot():base(null)
			{
			}
	}
}
