using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;

namespace SytaVan
{
	//CLASSE DI FUNZIONI STANDARD
	public static class CLN__STD
	{
		//edizione Friendly: impostata da chi avvia il programma
		public static bool FRIENDLY = false;

		//data vuota o non leggibile: 01/01/1900
		public static DateTime NTSCDate(object oValue)
		{
			DateTime dtRet;
			if (oValue is DateTime)
			{
				return (DateTime)oValue;
			}
			if (DateTime.TryParse(NTSCStr(oValue), out dtRet))
			{
				return dtRet;
			}
			return new DateTime(1900, 1, 1);
		}

		//tronca i decimali: 83.8 -> 83
		public static int NTSCInt(object oValue)
		{
			return (int)Math.Truncate(NTSCDec(oValue));
		}

		public static decimal NTSCDec(object oValue)
		{
			decimal dRet;
			if (oValue is IConvertible && !(oValue is string) && !(oValue is DBNull))
			{
				return Convert.ToDecimal(oValue);
			}
			if (decimal.TryParse(NTSCStr(oValue), NumberStyles.Any, CultureInfo.CurrentCulture, out dRet))
			{
				return dRet;
			}
			return 0;
		}

		public static string NTSCStr(object oValue)
		{
			if (oValue == null || oValue is DBNull)
			{
				return "";
			}
			return oValue.ToString();
		}

		//legge una data in formato testo e la ritorna come data breve della cultura corrente
		public static string IntSetDate(string strData)
		{
			return NTSCDate(strData).ToShortDateString();
		}

		public static string GetSettingReg(string strApp, string strSezione, string strChiave, string strDefault)
		{
			return Interaction.GetSetting(strApp, strSezione, strChiave, strDefault);
		}

		public static void SaveSettingReg(string strApp, string strSezione, string strChiave, string strValore)
		{
			Interaction.SaveSetting(strApp, strSezione, strChiave, strValore);
		}

		//testo dell'errore: classe dell'entity, messaggio, InfoError se impostato
		public static string GestError(Exception exc, ref object oThis, string strTesto, string strInfoError, string strTesto2, bool bMsgBox)
		{
			if (exc is NTSException)
			{
				return exc.Message;
			}
			string strRet = oThis.GetType().Name + ": " + strTesto + exc.Message + strTesto2;
			if (strInfoError != "")
			{
				strRet += " (" + strInfoError + ")";
			}
			return strRet;
		}

		//true quando il metodo che ha intercettato l'errore è stato chiamato da un'altra entity (CLE__):
		//l'errore risale a lei; false se chiamato dall'esterno: l'errore esce con RemoteEvent
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool GestErrorCallThrow()
		{
			StackFrame[] arrFrame = new StackTrace().GetFrames();
			if (arrFrame == null || arrFrame.Length < 3)
			{
				return false;
			}
			Type oType = arrFrame[2].GetMethod().DeclaringType;
			return oType != null && oType.Name.StartsWith("CLE__");
		}

		public static bool IsWebApp()
		{
			return System.Web.Hosting.HostingEnvironment.IsHosted;
		}
	}
}
