/*
 * Declares webapi with request and uploadFile methods, each returning an empty string.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Support.Events;

namespace garnoren
{
    class webapi
    {
		public string request()
		{ 
			return "";
		}
		public string uploadFile()
		{ 
			return "";
		}

    }
}
