<%@ WebService Language="C#" Class="WLService" %>
// STAND-IN for the supplier's licence web service (it can't be had here). It always refuses:
// every request gets State "0" (key not valid), MessageShow "", KeyDisdettata "".
using System.Web.Services;

public class WLResponse
{
	public string State = "0";
	public string MessageShow = "";
	public string KeyDisdettata = "";
}

[WebService(Namespace = "http://tempuri.org/")]
public class WLService : WebService
{
	[WebMethod]
	public WLResponse NTSRequestCheck2(string strKey, string strIP, string strMachine, string strUser, string strOS, string strMatricola, string strProdotto, string strPI, string strVersione, string strDisdetto)
	{
		return new WLResponse();
	}

	[WebMethod]
	public WLResponse NTSRequestBuy(string strKey, string strIP, string strMachine, string strUser, string strOS, string strMatricola, string strProdotto, string strPI, int nUtenti, string strCitta, string strFax, string strEmail, string strTel, string strRiv, string strIndirizzo, string strCap, string strProvincia, string strLegaleRapp, string strDescrAtt, string strAltro)
	{
		return new WLResponse();
	}

	[WebMethod]
	public WLResponse NTSRequestActivate(string strKey, string strIP, string strMachine, string strUser, string strOS, string strActivationCode, string strProdotto, string strPI, string strVersione)
	{
		return new WLResponse();
	}

	[WebMethod]
	public WLResponse NTSRequestRevokeCancel(string strKey, string strIP, string strMachine, string strUser, string strOS, string strMatricola, string strProdotto, string strPI)
	{
		return new WLResponse();
	}

	[WebMethod]
	public WLResponse NTSRequestLiveUpdateGet(string strKey, string strIP, string strMachine, string strUser, string strOS, string strMatricola, string strProdotto, string strPI, int nFramework, string strDateLiveUpdate, string strTipo, bool bOpzionali, bool bGravi)
	{
		return new WLResponse();
	}
}
