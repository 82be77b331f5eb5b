/*
 * Collects usage statistics and sends them to a remote web service, at most once per instance.
 * Init must run first, because it sets the application object, the data-access object and the
 * registry section that SendStat uses. SendStat reads log rows, database and company data into one
 * DataSet, adds a SISTEMA table built from license values, and posts the whole set as schema-less
 * XML. After a successful post it saves the current time as the last send date. The boolean
 * overload of InitFriend_CallWebService turns its flags into a one-letter code and delegates to
 * the full overload.
 */
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Devices;
using System;
using System.Collections;
using System.Data;
using System.IO;

namespace SytaVan
{
	public partial class CLE__MENU
	{
		public CLE__APP oApp;
		public CLD__MENU oCldMenu;
		/// <summary>
		/// Zero means no attempt yet; SendStat sets it to 1 on entry, or to -1 when neither host
		/// answers and the last send is over two months old.
		/// </summary>
		public int nSendStat;
		//sezione del registro con i dati della licenza del profilo
		public string strActKey = "";
		public string strDisdetto = "N";

		public event NTSEventHandler RemoteEvent;

		public virtual void Init(CLE__APP App)
		{
			oApp = App;
			oCldMenu = new CLD__MENU(oApp);
			// This registry section is where SendStat reads the license name, city, VAT number and
			// reseller.
			strActKey = oApp.Profilo + "\\ActKey";
		}

		public virtual void ThrowRemoteEvent(ref NTSEventArgs e)
		{
			// The event is raised only when there are subscribers.
			if (RemoteEvent != null)
			{
				RemoteEvent(this, e);
			}
		}

		public bool SendStat()
		{
			IEnumerator enumerator = default(IEnumerator);
			DataSet dataSet = new DataSet();
			string strError = "";
			string strStatService = "http://www.sytavan.eu/SBC_WebService/service1.asmx";
			string strStatServiceBackup = "https://www.sytavan.it/SBC_WebService/service1.asmx";
			try
			{
				// Only the first call per instance does any work; later calls return true at once.
				if (this.nSendStat != 0)
				{
					return true;
				}
				this.nSendStat = 1;
				if (this.oApp.Batch)
				{
					return true;
				}
				if (CLN__STD.FRIENDLY)
				{
					return true;
				}
				// The listed Matricola values and demo keys skip sending and still report success.
				if (this.oApp.ActKey.Matricola == 2 || this.oApp.ActKey.Matricola == 92 || this.oApp.ActKey.Matricola == 3 || Operators.CompareString(this.oApp.ActKey.Demo, "S", false) == 0)
				{
					return true;
				}
				string strLastSend = Conversions.ToString(CLN__STD.NTSCDate(this.oCldMenu.GetSettingBus(".", ".", ".", "SendStat", "", " ", "").Trim()));
				// Throttle: a last send at noon on day 10 blocks until noon on day 13.
				if (DateTime.Compare(CLN__STD.NTSCDate(strLastSend).AddDays(3.0), DateTime.Now) > 0)
				{
					return true;
				}
				// Loads only log entries after the last send date, so the strLastSend value decides
				// the window.
				if (!this.oCldMenu.GetSbsLogForStat(strLastSend, ref dataSet))
				{
					return false;
				}
				// ts is removed only if present, but the other three columns must exist or Remove
				// throws.
				if (dataSet.Tables["SBSLOG"].Columns.Contains("ts"))
				{
					dataSet.Tables["SBSLOG"].Columns.Remove("ts");
				}
				dataSet.Tables["SBSLOG"].Columns.Remove("sb_progr");
				dataSet.Tables["SBSLOG"].Columns.Remove("sb_porta");
				dataSet.Tables["SBSLOG"].Columns.Remove("sb_idsession");
				// Non-short-circuit &: sending goes on once the last send is a month old or 100 or
				// more log rows have piled up.
				if (DateTime.Compare(DateTime.Now.AddMonths(-1), CLN__STD.NTSCDate(strLastSend)) < 0 & dataSet.Tables["SBSLOG"].Rows.Count < 100)
				{
					return true;
				}
				try
				{
					Network network = new Network();
					if (!(network.Ping("www.sytavan.eu") || network.Ping("www.sytavan.it")))
					{
						// An unreachable host fails only if the last send is after 01/01/2010 and
						// over two months old; otherwise it counts as success.
						if (DateTime.Compare(CLN__STD.NTSCDate(strLastSend), CLN__STD.NTSCDate(CLN__STD.IntSetDate("01/01/2010"))) > 0)
						{
							if (DateTime.Compare(CLN__STD.NTSCDate(strLastSend).AddMonths(2), DateTime.Now) < 0)
							{
								this.nSendStat = -1;
								return false;
							}
							return true;
						}
						return true;
					}
				}
				catch (Exception)
				{
					// A ping that throws is treated as success and nothing is sent.
					return true;
				}
				if (!this.oCldMenu.GetDbForStat(ref dataSet))
				{
					return false;
				}
				try
				{
					enumerator = dataSet.Tables["AZIENDE"].Rows.GetEnumerator();
					while (enumerator.MoveNext())
					{
						DataRow dataRow = (DataRow)enumerator.Current;
						// Each AZIENDE row adds its own company data into the same DataSet.
						this.oCldMenu.GetDitteForStat(ref dataRow, ref dataSet);
					}
				}
				finally
				{
					if (enumerator is IDisposable)
					{
						(enumerator as IDisposable).Dispose();
					}
				}
				dataSet.Tables.Add(new DataTable());
				dataSet.Tables[dataSet.Tables.Count - 1].TableName = "SISTEMA";
				dataSet.Tables["SISTEMA"].Columns.Add("VerBus");
				dataSet.Tables["SISTEMA"].Columns.Add("Clie");
				dataSet.Tables["SISTEMA"].Columns.Add("Citta");
				dataSet.Tables["SISTEMA"].Columns.Add("Piva");
				dataSet.Tables["SISTEMA"].Columns.Add("Rive");
				dataSet.Tables["SISTEMA"].Columns.Add("Utenti");
				dataSet.Tables["SISTEMA"].Columns.Add("Key");
				dataSet.Tables["SISTEMA"].Columns.Add("Scad");
				dataSet.Tables["SISTEMA"].Rows.Add(new object[]
				{
					this.oApp.BUSNET_VERSION,
					CLN__STD.GetSettingReg("Business", this.strActKey, "NomeLic", ""),
					CLN__STD.GetSettingReg("Business", this.strActKey, "CittaLic", ""),
					CLN__STD.GetSettingReg("Business", this.strActKey, "PartitaIva", ""),
					CLN__STD.GetSettingReg("Business", this.strActKey, "NomeRiv", ""),
					this.oApp.ActKey.Utenti,
					this.oApp.ActKey.Matricola,
					this.oApp.ActKey.DataScad
				});
				dataSet.Tables["SISTEMA"].AcceptChanges();
				dataSet.AcceptChanges();
				object[] arrArgs = new object[1];
				StringWriter stringWriter = new StringWriter();
				dataSet.WriteXml(stringWriter, XmlWriteMode.IgnoreSchema);
				arrArgs[0] = stringWriter.ToString();
				stringWriter.Close();
				stringWriter.Dispose();
				// The secure backup endpoint is tried first, and the other endpoint only if that
				// returns null.
				object oRes = this.CallWebService(strStatServiceBackup + "?WSDL", "Service1", "Service1", "Sbc_Method", arrArgs, ref strError);
				if (oRes == null)
				{
					oRes = this.CallWebService(strStatService + "?WSDL", "Service1", "Service1", "Sbc_Method", arrArgs, ref strError);
				}
				if (Operators.ConditionalCompareObjectEqual(oRes, null, false))
				{
					// No date is saved here, so the next run tries again.
					return false;
				}
				this.oCldMenu.SaveSettingBus(".", ".", ".", "SendStat", DateTime.Now.ToString(), " ", "NNN", "NNN", "NNN");
				return true;
			}
			catch (Exception ex)
			{
				object oThis = this;
				// Every exception is wrapped in NTSException, and the finally block still clears
				// the DataSet.
				throw new NTSException(CLN__STD.GestError(ex, ref oThis, "", "", "", false));
			}
			finally
			{
				dataSet.Clear();
			}
		}
		public bool InitFriend_CallWebService(bool bForzaChiamata, bool bAcquista, bool bAttivaLicenza, bool bRevocaDisd, string strActivationCode, string strPI, string strTel, string strFax, string strEmail, string strProvincia, string strCap, string strCitta, string strIndirizzo, int nUtenti, string strRiveNTS, string strLegaleRapp, string strDescrAtt, string strAltro)
		{
			string text = "";
			// The flags are checked in order, so bAcquista beats bAttivaLicenza, which beats
			// bRevocaDisd. With none set, the code is empty.
			if (bAcquista)
			{
				text = "A";
			}
			else if (bAttivaLicenza)
			{
				text = "L";
			}
			else if (bRevocaDisd)
			{
				text = "R";
			}
			object obj = null;
			string text2 = "";
			return this.InitFriend_CallWebService(bForzaChiamata, text, strActivationCode, strPI, strTel, strFax, strEmail, strProvincia, strCap, strCitta, strIndirizzo, nUtenti, strRiveNTS, strLegaleRapp, strDescrAtt, strAltro, false, false, ref obj, ref text2);
		}
	}
}
