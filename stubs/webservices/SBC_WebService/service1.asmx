<%@ WebService Language="C#" Class="Service1" %>
// STAND-IN for the statistics web service (it can't be had here): it stores the XML it receives
// in a new file in the system temp folder and returns that file's name.
using System;
using System.IO;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class Service1 : WebService
{
	[WebMethod]
	public string Sbc_Method(string strXml)
	{
		string strFile = Path.Combine(Path.GetTempPath(), "sbcstat_" + Guid.NewGuid().ToString("N") + ".xml");
		File.WriteAllText(strFile, strXml);
		return strFile;
	}
}
