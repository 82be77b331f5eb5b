/*
 * Sends licensing, purchase, activation and live-update requests to a remote SOAP service and
 * applies its answers to local settings. InitFriend_CallWebService checks that the service hosts
 * answer a ping, then picks a request type and builds its positional argument array with one of
 * the CallWebService_* builders. It sends the array through CallWebService_InviaRichiesta, which
 * tries two endpoints in turn via CallWebService. That method compiles a client proxy from the
 * service WSDL at run time and invokes the named method by reflection. The returned object is read
 * through late binding, and its State code decides the messages shown, the activation-key update
 * and the saved last-call date. The strDisdetto field carries the cancellation flag between the
 * stored setting, the outgoing check request and the server reply.
 */
using System;
using System.Net;
using Microsoft.VisualBasic.CompilerServices;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Web.Services.Description;
using Microsoft.CSharp;

namespace SytaVan
{
	public partial class CLE__MENU
	{
		
		//CLASSE ENTERPRISE MENU
		
		public bool InitFriend_CallWebService(bool bForzaChiamata, string strTipoRichiesta, string strActivationCode, string strPI, string strTel, string strFax, string strEmail, string strProvincia, string strCap, string strCitta, string strIndirizzo, int nUtenti, string strRiveNTS, string strLegaleRapp, string strDescrAtt, string strAltro, bool bOpzionali, bool bGravi, ref object oRes, ref string strError)
		{
			DateTime dData = default(DateTime);
			bool bRet = false;
			int nMatricola = 0;
			string strUtente = "";
			// Tr and GestError take the caller by ref, so this needs a local variable to pass.
			object oThis = this;
			NTSEventArgs oEvent;
			// Each of these arrays is replaced by the builder's own array before use, so the sizes
			// here do not limit what is sent.
			object[] pstrFriendly = new object[10];
			//friendly:check2
			object[] pstrFriendlyAcquisto = new object[8];
			//friendly:nuova matricola
			object[] pstrLicenzaAttiva = new object[9];
			//friendly:attivazione licenza
			object[] pstrLiveUpdateGet = new object[13];
			//ProntoSoccorso: Live update
			object[] pstrConfigurazioneAcquista = new object[20];
			//configurazione acquista
			
			string strMemo = "";
			
			// The current user name is kept so it can be put back after the temporary swaps below;
			// the finally block restores it on every exit path.
			strUtente = oApp.User.Nome;
			nMatricola = 0;
			string strMsgErrore = "";
			
			string strFriendlyService = "http://www.fornitore-eu.example/WebLiveService/WLService.asmx";
			// Callers pass this second address as the primary URL to
			// CallWebService_InviaRichiesta, so the https endpoint is tried first and the http one
			// only when the first call returns null.
			string strFriendlyServiceBackup = "https://www.fornitore-it.example/WebLiveService/WLService.asmx";
			
			try
			{
				//verifico che ci sia connessione a internet
				try
				{
					int ctIf0;
					// A false ping from both hosts means neither answered, so the request is
					// refused with a message and false is returned. A ping that throws is handled
					// separately in the catch below.
					if ((new Microsoft.VisualBasic.Devices.Network().Ping("www.fornitore-eu.example") || new Microsoft.VisualBasic.Devices.Network().Ping("www.fornitore-it.example")))
					{
						ctIf0 = 0;
					}
					else
					{
						ctIf0 = 1;
					}
					if ((ctIf0 != 0))
					{
						strError = oApp.Tr(ref oThis, 130402117692564380, "Il server non sembra essere raggiungibile, verificare la connessione a internet e riprovare");
						return bRet;
					}
					
				}
				catch (Exception exPing)
				{
					//se non ho controllato la connessione
					int ctIf1;
					// When the ping itself throws, a routine unforced check (empty type,
					// bForzaChiamata false) is let through with true and no message. Explicit or
					// forced requests get an error text and false.
					if ((Operators.CompareString(strTipoRichiesta, "", false) != 0 || bForzaChiamata))
					{
						ctIf1 = 0;
					}
					else
					{
						ctIf1 = 1;
					}
					if ((ctIf1 != 0))
					{
						bRet = true;
					}
					else
					{
						strError = oApp.Tr(ref oThis, 130402117692564381, "Impossibile contattare il server di destinazione degli aggiornamenti online (errore:|" + exPing.Message + "|");
					}
					return bRet;
				}
				
				//inviaTentativo
				int nBus = CLN__STD.NTSCInt(CLN__STD.GetSettingReg("Business", strActKey, "Matricola", "1"));
				nMatricola = Conversions.ToInteger(nBus.ToString());
				//recupero data della chiamata
				//friendly
				if ((Operators.CompareString(strTipoRichiesta, "", false) == 0))
				{
					// The last-call date and the cancellation flag are stored under a fixed user
					// name, so the current name is swapped in only for these two reads. The date
					// defaults to 01/01/1900, which makes a first run look overdue.
					oApp.User.Nome = "FRIENDLY";
					dData = CLN__STD.NTSCDate(CLN__STD.IntSetDate(((CLD__BASE) oCldMenu).GetSettingBus("RECENT", ".", ".", "WebsLastCall", "01/01/1900", " ", "01/01/1900")));
					strDisdetto = CLN__STD.NTSCStr(((CLD__BASE) oCldMenu).GetSettingBus("RECENT", ".", ".", "FriendlyDisdetto", "N", " ", "N"));
					oApp.User.Nome = strUtente;
				}
				
				//non ho passato per il form di acquisto prodotto
				//e non devo fare un'attivazione o una richesta
				if ((!bForzaChiamata & Operators.CompareString(strTipoRichiesta, "", false) == 0))
				{
					// For these three serial values the unforced periodic check stops here and
					// succeeds without contacting the server.
					if (nMatricola == 2 || nMatricola == 92 || nMatricola == 3)
					{
						return true;
					}
					//se dall'ultima chiamata non è passato il tempo utile per la ripetizione
					//e se non ha già chiesto disdetta
					if (((DateTime.Compare(dData.AddDays(2), DateTime.Now) >= 0) & Operators.CompareString(strDisdetto, "N", false) == 0))
					{
						return true;
					}
				}
				
				//tutto ok, invio la richesta
				//In base al tipo di chiamata scelgo come impostare l'invio del messaggio
				string strTipo = strTipoRichiesta;
				// The one-letter type selects the argument builder and the remote method name: A
				// purchase, L activation, R revoke cancellation, U live update. Any other value,
				// including empty, sends the periodic check.
				if (Operators.CompareString(strTipo, "A", false) == 0)
				{
					
					pstrConfigurazioneAcquista = CallWebService_ConfigurazioneAcquista(nMatricola, strActivationCode, strTel, strFax, strEmail, strProvincia, strCap, strCitta, strIndirizzo, nUtenti, strRiveNTS, strLegaleRapp, strDescrAtt, strAltro);
					CallWebService_InviaRichiesta(strFriendlyServiceBackup, strFriendlyService, "NTSRequestBuy", pstrConfigurazioneAcquista, ref oRes, ref strMemo);
					
				}
				else if (Operators.CompareString(strTipo, "L", false) == 0)
				{
					
					pstrLicenzaAttiva = CallWebService_AttivazioneLicenza(strActivationCode, strPI);
					CallWebService_InviaRichiesta(strFriendlyServiceBackup, strFriendlyService, "NTSRequestActivate", pstrLicenzaAttiva, ref oRes, ref strMemo);
					
				}
				else if (Operators.CompareString(strTipo, "R", false) == 0)
				{
					pstrFriendlyAcquisto = CallWebService_RevocaDisdetta(nMatricola);
					CallWebService_InviaRichiesta(strFriendlyServiceBackup, strFriendlyService, "NTSRequestRevokeCancel", pstrFriendlyAcquisto, ref oRes, ref strMemo);
					
				}
				else if (Operators.CompareString(strTipo, "U", false) == 0)
				{
					
					pstrLiveUpdateGet = CallWebService_LiveUpdate(nMatricola, bOpzionali, bGravi, ref strError);
					// The live-update builder returns null and fills strError when its local
					// server file is missing, so nothing is sent in that case.
					if ((pstrLiveUpdateGet == null) || Operators.CompareString(strError, "", false) != 0)
					{
						return false;
					}
					// Here the error text of the last failed attempt goes straight into strError
					// and is cleared only when a result arrived. The caller can therefore tell
					// failure from success without oRes.
					CallWebService_InviaRichiesta(strFriendlyServiceBackup, strFriendlyService, "NTSRequestLiveUpdateGet", pstrLiveUpdateGet, ref oRes, ref strError);
					if ((oRes != null))
					{
						strError = "";
					}
					
				}
				else
				{
					
					pstrFriendly = CallWebService_Friendly(nMatricola);
					CallWebService_InviaRichiesta(strFriendlyServiceBackup, strFriendlyService, "NTSRequestCheck2", pstrFriendly, ref oRes, ref strMemo);
					
				}
				
				// Live update always returns true once the call was attempted; the caller reads
				// oRes and strError instead of the State handling below.
				if (Operators.CompareString(strTipoRichiesta, "U", false) == 0)
				{
					return true;
				}
				
				if ((oRes == null))
				{
					// For explicit requests an unreachable server only produces a message; true is
					// returned because nothing local has to change.
					if ((Operators.CompareString(strTipoRichiesta, "A", false) == 0 | Operators.CompareString(strTipoRichiesta, "L", false) == 0 | Operators.CompareString(strTipoRichiesta, "R", false) == 0))
					{
						oApp.MsgBoxErr(oApp.Tr(ref oThis, 130240685108886189, "Si è verificato un errore in fase di invio comunicazione tramite Internet. Verificare che il PC possa accedere ad internet e che il sito http://www.fornitore-it.example sia raggiungibile"));
						return true;
					}
					
					//se non ho comunicato con il server
					//verifico che non siano passati più di 30gg
					if ((DateTime.Compare(dData.AddDays(30), DateTime.Now) < 0))
					{
						//che è passato, in quel caso chiudo
						oApp.MsgBoxErr(oApp.Tr(ref oThis, 130239046697454772, "Non è stato possibile raggiungere il server di Fornitore Esempio da oltre 30 giorni a causa di un problema di connessione ad Internet. \r\nFriendly verrà chiuso. \r\nPer poterlo avviare, ripristinare la connessione ad internet in modo che possa essere raggiunto il sito: http://www.fornitore-it.example"));
						return false;
					}
					else if ((DateTime.Compare(dData.AddDays(15), DateTime.Now) < 0))
					{
						oApp.MsgBoxInfo(oApp.Tr(ref oThis, 130239050061215149, "Non è stato possibile raggiungere il server di Fornitore Esempio da oltre 15 giorni a causa di un problema di connessione ad Internet. \r\nSarà possibile utilizzare Friendly fino al |" + Conversions.ToString(dData.AddDays(30)) + "|. Oltre tale data Friendly non sarà più utilizzabile se non ripristinato il collegamento Internet."));
						return true;
					}
					
					// Under 15 days without contact is tolerated silently.
					return true;
					
				}
				else if ((Operators.CompareString(NewLateBinding.LateGet(oRes, null, "KeyDisdettata", new object[0], null, null, null).ToString().Trim(), "", false) != 0))
				{
					// A non-blank KeyDisdettata from the server replaces the field in upper case,
					// so the next check request and the saved setting both carry it.
					strDisdetto = NewLateBinding.LateGet(oRes, null, "KeyDisdettata", new object[0], null, null, null).ToString().ToUpper();
				}
				
				
				if ((Operators.CompareString(strTipoRichiesta, "A", false) == 0 | Operators.CompareString(strTipoRichiesta, "L", false) == 0 | Operators.CompareString(strTipoRichiesta, "R", false) == 0))
				{
					// A non-empty MessageShow on an explicit request is passed to the caller as a
					// remote event and stops processing with false, before State is examined.
					if ((Operators.CompareString(NewLateBinding.LateGet(oRes, null, "MessageShow", new object[0], null, null, null).ToString(), "", false) != 0))
					{
						oEvent = new NTSEventArgs("", NewLateBinding.LateGet(oRes, null, "MessageShow", new object[0], null, null, null).ToString());
						ThrowRemoteEvent(ref oEvent);
						return false;
					}
					
				}
				
				//If the state is ok and I received the new data about the licence and pi I update the setting registry:
				if ((Operators.CompareString(strTipoRichiesta, "L", false) == 0 & Operators.CompareString(NewLateBinding.LateGet(oRes, null, "State", new object[0], null, null, null).ToString(), "1", false) == 0))
				{
					// A successful activation writes the 19 licence values returned by the server
					// into the key for the upper-cased profile. The method then returns early, so
					// the State codes below and the last-call save are skipped.
					oCldMenu.AggActKey(oApp.Profilo.ToUpper(), NewLateBinding.LateGet(oRes, null, "Actkey", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "AltreOpzioni", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "CittaLic", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "CittaRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "EmailRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "IndirRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "Matricola", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "Moduli", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliExt", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliSup", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliSupExt", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliPtn", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliPtnExt", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "Multikey", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "NomeLic", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "NomeRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "PartitaIva", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "TelRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "WebRiv", new object[0], null, null, null).ToString());
					oEvent = new NTSEventArgs("MSG_INFO", oApp.Tr(ref oThis, 130240710227893753, "Operazione eseguita correttamente. Uscire e rientrare dal programma per rendere le modifiche operative."));
					ThrowRemoteEvent(ref oEvent);
					return true;
				}
				
				// State arrives as a string and is compared as text. Codes 0, 4, 5, 7, 8, 10 and
				// 11 show an error and return false. Code 1 does nothing here, code 13 refreshes
				// the activation key, and any other value falls through to success.
				string strReturn = NewLateBinding.LateGet(oRes, null, "State", new object[0], null, null, null).ToString();
				//Se state ritornA 0, Friendly non gira e mostro un messaggio
				if ((Operators.CompareString(strReturn, "0", false) == 0))
				{
					oApp.MsgBoxErr(oApp.Tr(ref oThis, 130240577219105866, "Chiave criptata non corretta"));
					return false;
				}
				else if ((Operators.CompareString(strReturn, "1", false) == 0))
				{
				}
				else if ((Operators.CompareString(strReturn, "4", false) == 0))
				{
					oApp.MsgBoxErr(oApp.Tr(ref oThis, 130240577378221430, "Partita IVA non valida"));
					return false;
				}
				else if ((Operators.CompareString(strReturn, "5", false) == 0))
				{
					oApp.MsgBoxErr(oApp.Tr(ref oThis, 130240577691154202, "Partita IVA già esistente"));
					return false;
				}
				else if ((Operators.CompareString(strReturn, "7", false) == 0))
				{
					oApp.MsgBoxErr(oApp.Tr(ref oThis, 130240578130807432, "Creazione matricola fallita"));
					return false;
				}
				else if ((Operators.CompareString(strReturn, "8", false) == 0 | Operators.CompareString(strReturn, "10", false) == 0))
				{
					oApp.MsgBoxErr(oApp.Tr(ref oThis, 130240578429232938, "Dati matricola non trovati"));
					return false;
				}
				else if ((Operators.CompareString(strReturn, "11", false) == 0))
				{
					oApp.MsgBoxErr(oApp.Tr(ref oThis, 130240578800794098, "Chiave di attivazione servizi non di tipo 'UTENTE'"));
					return false;
				}
				else if ((Operators.CompareString(strReturn, "13", false) == 0))
				{
					
					// Code 13 writes the same 19 licence values as a successful activation, but
					// processing continues so a periodic check still records its call date.
					oCldMenu.AggActKey(oApp.Profilo.ToUpper(), NewLateBinding.LateGet(oRes, null, "Actkey", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "AltreOpzioni", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "CittaLic", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "CittaRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "EmailRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "IndirRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "Matricola", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "Moduli", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliExt", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliSup", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliSupExt", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliPtn", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "ModuliPtnExt", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "Multikey", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "NomeLic", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "NomeRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "PartitaIva", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "TelRiv", new object[0], null, null, null).ToString(), NewLateBinding.LateGet(oRes, null, "WebRiv", new object[0], null, null, null).ToString());
					oApp.MsgBoxInfo(oApp.Tr(ref oThis, 130240663924280900, "Chiave di attivazione servizi aggiornata"));
					
				}
				
				// Only the periodic check records today's date and the current cancellation flag.
				// These feed the two-day, 15-day and 30-day rules on the next run.
				if ((Operators.CompareString(strTipoRichiesta, "", false) == 0))
				{
					oApp.User.Nome = "FRIENDLY";
					oCldMenu.SaveSettingBus("RECENT", ".", ".", "WebsLastCall", DateTime.Now.ToShortDateString(), " ", "NNN", "NNN", "NNN");
					oCldMenu.SaveSettingBus("RECENT", ".", ".", "FriendlyDisdetto", strDisdetto, " ", "NNN", "NNN", "NNN");
					oApp.User.Nome = strUtente;
				}
				
				return true;
			}
			catch (Exception exc)
			{
				// Any unexpected failure is rethrown as NTSException carrying the text built by
				// GestError.
				throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", "", "", false));
			}
			finally
			{
				oApp.User.Nome = strUtente;
			}
		}
		
		//parametri generali
		public string GetMachineIP()
		{
			//parametri generali
			//IP
			System.Net.IPAddress[] arrIP;
			bool bIpFound = false;
			System.Net.IPAddress ip = null;
			System.Net.IPHostEntry host;
			host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
			arrIP = host.AddressList;
			for (int i = arrIP.Length - 1; i >= 0; i--)
			{
				if ((!arrIP[i].ToString().Contains(":")))
				{
					bIpFound = true;
					ip = arrIP[i];
					break;
				}
				
			}
			
			if (bIpFound)
			{
				return ip.ToString();
			}
			else
			{
				return "0.0.0.0";
			}
		}
		
		//legge il WSDL, genera e compila il proxy del servizio e ne chiama il metodo; in caso di errore null e il messaggio in strError
		public object CallWebService(string strUrl, string strNamespace, string strClass, string strMethod, object[] args, ref string strError)
		{
			// The WSDL is downloaded and compiled into a new in-memory assembly on every call, so
			// each request pays for a full proxy build.
			try
			{
				ServiceDescription oDescr;
				using (WebClient oClient = new WebClient())
				{
					using (Stream oStream = oClient.OpenRead(strUrl))
					{
						oDescr = ServiceDescription.Read(oStream);
					}
				}
				ServiceDescriptionImporter oImporter = new ServiceDescriptionImporter();
				// A SOAP client proxy is generated into the given namespace, with properties
				// instead of public fields for the data types. Callers read result members by
				// name, such as State or Actkey.
				oImporter.ProtocolName = "Soap";
				oImporter.Style = ServiceDescriptionImportStyle.Client;
				oImporter.CodeGenerationOptions = System.Xml.Serialization.CodeGenerationOptions.GenerateProperties;
				oImporter.AddServiceDescription(oDescr, null, null);
				CodeNamespace oNamespace = new CodeNamespace(strNamespace);
				CodeCompileUnit oUnit = new CodeCompileUnit();
				oUnit.Namespaces.Add(oNamespace);
				oImporter.Import(oNamespace, oUnit);
				
				// The generated proxy needs only these three framework assemblies; only the text
				// of the first compile error is reported.
				CompilerParameters oParams = new CompilerParameters(new string[] {"System.dll", "System.Xml.dll", "System.Web.Services.dll"});
				oParams.GenerateInMemory = true;
				CompilerResults oResults = new CSharpCodeProvider().CompileAssemblyFromDom(oParams, oUnit);
				if (oResults.Errors.HasErrors)
				{
					strError = oResults.Errors[0].ErrorText;
					return null;
				}
				// The namespace and class names must match the service name in the WSDL, or
				// CreateInstance returns null and the next line fails into the catch.
				object oProxy = oResults.CompiledAssembly.CreateInstance(strNamespace + "." + strClass);
				// GetMethod looks the method up by name alone and args must match its parameters
				// in order and type. A method that returns null cannot be told apart from a
				// failure, except through strError.
				return oProxy.GetType().GetMethod(strMethod).Invoke(oProxy, args);
			}
			catch (Exception exc)
			{
				// Reflection wraps an exception thrown inside the invoked method in an outer one,
				// so the inner message is preferred when present.
				strError = (exc.InnerException ?? exc).Message;
				return null;
			}
		}
		
		//prova il primo indirizzo e, se non risponde, il secondo
		public void CallWebService_InviaRichiesta(string strUrl, string strUrlBackup, string strMethod, object[] args, ref object oRes, ref string strMemo)
		{
			// The second address is tried only when the first returns null, and its error text
			// then overwrites the first one in strMemo.
			oRes = CallWebService(strUrl + "?WSDL", "WLService", "WLService", strMethod, args, ref strMemo);
			if (oRes == null)
			{
				oRes = CallWebService(strUrlBackup + "?WSDL", "WLService", "WLService", strMethod, args, ref strMemo);
			}
		}
		
		//parametri comuni (come per la revoca della disdetta), versione e disdetta
		public object[] CallWebService_Friendly(int nMatricola)
		{
			// The check request reuses the eight common values, then appends the program version
			// and the cancellation flag. strDisdetto must already be loaded when this is called.
			object[] pstrFriendly = new object[10];
			CallWebService_RevocaDisdetta(nMatricola).CopyTo(pstrFriendly, 0);
			pstrFriendly[8] = oApp.BUSNET_VERSION;
			pstrFriendly[9] = strDisdetto;
			return pstrFriendly;
		}
		
		public object[] CallWebService_ConfigurazioneAcquista(int nMatricola, string strActivationCode, string strTel, string strFax, string strEmail, string strProvincia, string strCap, string strCitta, string strIndirizzo, int nUtenti, string strRiveNTS, string strLegaleRapp, string strDescrAtt, string strAltro)
		{
			object[] pstrConfigurazioneAcquista = new object[20];
			object oThis = this;
			NTSEventArgs oEvent;
			
			try
			{
				// Positions are the parameter order of the remote purchase method. Slots 0 to 7
				// repeat the common header, and slots 8 to 19 carry the form data with the user
				// count as an int.
				pstrConfigurazioneAcquista[0] = "SERVICE_KEY_PLACEHOLDER";
				pstrConfigurazioneAcquista[1] = GetMachineIP();
				pstrConfigurazioneAcquista[2] = System.Environment.MachineName;
				pstrConfigurazioneAcquista[3] = System.Environment.UserName;
				pstrConfigurazioneAcquista[4] = System.Environment.OSVersion.VersionString;
				pstrConfigurazioneAcquista[5] = nMatricola.ToString();
				pstrConfigurazioneAcquista[6] = "FRI";
				pstrConfigurazioneAcquista[7] = CLN__STD.GetSettingReg("Business", strActKey, "PartitaIva", "");
				pstrConfigurazioneAcquista[8] = nUtenti;
				pstrConfigurazioneAcquista[9] = strCitta;
				pstrConfigurazioneAcquista[10] = strFax;
				pstrConfigurazioneAcquista[11] = strEmail;
				pstrConfigurazioneAcquista[12] = strTel;
				pstrConfigurazioneAcquista[13] = strRiveNTS;
				pstrConfigurazioneAcquista[14] = strIndirizzo;
				pstrConfigurazioneAcquista[15] = strCap;
				pstrConfigurazioneAcquista[16] = strProvincia;
				pstrConfigurazioneAcquista[17] = strLegaleRapp;
				pstrConfigurazioneAcquista[18] = strDescrAtt;
				pstrConfigurazioneAcquista[19] = strAltro;
			}
			catch (Exception exc)
			{
				// When GestErrorCallThrow is false the error is only raised as an event, and the
				// partly filled array is still returned and sent.
				if (CLN__STD.GestErrorCallThrow())
				{
					throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
				}
				else
				{
					oEvent = new NTSEventArgs("", CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
					ThrowRemoteEvent(ref oEvent);
				}
			}
			return pstrConfigurazioneAcquista;
		}
		
		
		public object[] CallWebService_AttivazioneLicenza(string strActivationCode, string strPI)
		{
			
			object[] pstrLicenzaAttiva = new object[9];
			object oThis = this;
			NTSEventArgs oEvent;
			
			try
			{
				// Unlike the other builders, slot 5 holds the activation code instead of the
				// serial, and slot 7 holds the VAT number passed in instead of the registry value.
				pstrLicenzaAttiva[0] = "SERVICE_KEY_PLACEHOLDER";
				pstrLicenzaAttiva[1] = GetMachineIP();
				pstrLicenzaAttiva[2] = System.Environment.MachineName;
				pstrLicenzaAttiva[3] = System.Environment.UserName;
				pstrLicenzaAttiva[4] = System.Environment.OSVersion.VersionString;
				pstrLicenzaAttiva[5] = strActivationCode;
				pstrLicenzaAttiva[6] = "FRI";
				pstrLicenzaAttiva[7] = strPI;
				pstrLicenzaAttiva[8] = oApp.BUSNET_VERSION;
			}
			catch (Exception exc)
			{
				if (CLN__STD.GestErrorCallThrow())
				{
					throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
				}
				else
				{
					oEvent = new NTSEventArgs("", CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
					ThrowRemoteEvent(ref oEvent);
				}
			}
			return pstrLicenzaAttiva;
		}
		
		//----------------------------------------------------------------------------
		public object[] CallWebService_RevocaDisdetta(int nMatricola)
		{
			//----------------------------------------------------------------------------
			object[] pstrFriendlyAcquisto = new object[8];
			// The eight values filled here form the common header that CallWebService_Friendly
			// copies in front of its own fields.
			object oThis = this;
			NTSEventArgs oEvent;
			
			try
			{
				//parametri comuni
				pstrFriendlyAcquisto[0] = "SERVICE_KEY_PLACEHOLDER";
				pstrFriendlyAcquisto[1] = GetMachineIP();
				pstrFriendlyAcquisto[2] = System.Environment.MachineName;
				pstrFriendlyAcquisto[3] = System.Environment.UserName;
				pstrFriendlyAcquisto[4] = System.Environment.OSVersion.VersionString;
				pstrFriendlyAcquisto[5] = nMatricola.ToString();
				pstrFriendlyAcquisto[6] = "FRI";
				// The VAT number comes from the registry under strActKey; an empty string is sent
				// when it is missing.
				pstrFriendlyAcquisto[7] = CLN__STD.GetSettingReg("Business", strActKey, "PartitaIva", "");
			}
			catch (Exception exc)
			{
				if (CLN__STD.GestErrorCallThrow())
				{
					throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
				}
				else
				{
					oEvent = new NTSEventArgs("", CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
					ThrowRemoteEvent(ref oEvent);
				}
			}
			
			return pstrFriendlyAcquisto;
		}
		
		public object[] CallWebService_LiveUpdate(int nMatricola, bool bOpzionali, bool bGravi, ref string strError)
		{
			int nFramework = 0;
			object[] pstrLiveUpdateGet = new object[13];
			object oThis = this;
			NTSEventArgs oEvent;
			
			string strFileLiveUpdate = "";
			string strFileName = "";
			string strDateLiveUpdate = "";
			try
			{
				// The live-update directory comes from the profile's Busagg registry key. The
				// directory and file name are joined by plain concatenation, so the stored
				// directory must not end with a backslash.
				strFileLiveUpdate = CLN__STD.GetSettingReg("Business", oApp.Profilo + "\\Busagg", "BusAggDir", "");
				
				if (CLN__STD.FRIENDLY)
				{
					strFileName = "\\friendlyaggserver.txt";
				}
				else
				{
					strFileName = "\\busaggserver.txt";
				}
				
				// A missing file sets strError and returns null, which InitFriend_CallWebService
				// checks before sending.
				if (! System.IO.File.Exists(strFileLiveUpdate + strFileName))
				{
					strError = oApp.Tr(ref oThis, 130402969709980681, "File |" + strFileLiveUpdate + strFileName + "| non trovato. L'aggiornamento sarà annullato.");
					return null;
				}
				
				using (StreamReader objReader = new System.IO.StreamReader(strFileLiveUpdate + strFileName))
				{
					while (! objReader.EndOfStream)
					{
						string strFile;
						strFile = objReader.ReadLine();
						
						// Each line is split on '=' and only the upper-cased key before it is
						// checked. Example: "fram= 45" gives key FRAM and value 45. A key with
						// spaces around it is not trimmed and is ignored, and a later matching
						// line overwrites an earlier one.
						string[] arrRow = strFile.Split(new char[]{'='});
						if ((arrRow.Length == 0))
						{
						}
						else
						{
							string strServer = arrRow[0].ToUpper();
							
							if (Operators.CompareString(strServer, "FRAM", false) == 0)
							{
								nFramework = CLN__STD.NTSCInt(arrRow[1].Trim());
							}
							else if (Operators.CompareString(strServer, "DATELHU", false) == 0)
							{
								strDateLiveUpdate = CLN__STD.NTSCStr(arrRow[1].Trim());
							}
							
						}
						
					}
				}
				
				//PARAMETRI GENERALI
				pstrLiveUpdateGet[0] = "SERVICE_KEY_PLACEHOLDER";
				pstrLiveUpdateGet[1] = GetMachineIP();
				pstrLiveUpdateGet[2] = System.Environment.MachineName;
				pstrLiveUpdateGet[3] = System.Environment.UserName;
				pstrLiveUpdateGet[4] = System.Environment.OSVersion.VersionString;
				pstrLiveUpdateGet[5] = nMatricola.ToString();
				// The product code sent depends on the same flag that chose the file name above.
				pstrLiveUpdateGet[6] = CLN__STD.FRIENDLY ? "FRI" : "BUS";
				pstrLiveUpdateGet[7] = CLN__STD.GetSettingReg("Business", strActKey, "PartitaIva", "");
				pstrLiveUpdateGet[8] = nFramework;
				pstrLiveUpdateGet[9] = strDateLiveUpdate;
				// The update type falls back to "S" when the registry entry is missing.
				pstrLiveUpdateGet[10] = CLN__STD.GetSettingReg("Business", oApp.Profilo + "\\Busagg", "BusAggLiveTipo", "S");
				// Slots 11 and 12 pass the two caller flags through as booleans; slot 8 holds the
				// framework number read from the file, 0 when absent.
				pstrLiveUpdateGet[11] = bOpzionali;
				pstrLiveUpdateGet[12] = bGravi;
			}
			catch (Exception exc)
			{
				if (CLN__STD.GestErrorCallThrow())
				{
					throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
				}
				else
				{
					oEvent = new NTSEventArgs("", CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
					ThrowRemoteEvent(ref oEvent);
				}
			}
			
			return pstrLiveUpdateGet;
		}
	}
}
