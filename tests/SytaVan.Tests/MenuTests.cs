/*
 * Integration tests that drive CLE__MENU against live databases reached through MySqlConnector,
 * each building its app in NewMenu the way the example's Main does and collecting RemoteEvent
 * messages. Several tests change shared data (operator passwords, TABSETT options, a server
 * property, registry keys) and restore it in finally blocks, so the other tests still find the
 * state they expect. Some tests call CLD__MENU methods directly through oCldMenu, both to set up
 * data and to check the values the menu stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MySqlConnector;
using SytaVan;
using Xunit;

namespace SytaVan.Tests
{
	//against the stand-ins started by stubs/start.sh, CLE__MENU joined by Init as the example does
	public class MenuTests
	{
		/// <summary>
		/// xUnit creates a new class instance for each test, so this list starts empty in every
		/// test.
		/// </summary>
		private readonly List<string> lstEventi = new List<string>();

		private CLE__MENU NewMenu(bool bBatch)
		{
			CLE__APP oApp = new CLE__APP();
			oApp.Profilo = "BUSINESS";
			// When bBatch is true, message boxes print to the console, which the Friendly test
			// captures.
			oApp.Batch = bBatch;
			oApp.BUSNET_VERSION = "2012.1";
			oApp.Db = NewDb("BUSDEMO");
			oApp.DbAp = NewDb("ARCPROC");
			// FRIENDLY is static, so it is reset here to keep a value set by one test from leaking
			// into the next.
			CLN__STD.FRIENDLY = false;
			CLE__MENU oMenu = new CLE__MENU();
			oMenu.Init(oApp);
			oMenu.RemoteEvent += (sender, e) => lstEventi.Add(e.Message);
			return oMenu;
		}

		private static CLE__APP.DbData NewDb(string strNome)
		{
			CLE__APP.DbData oDb = new CLE__APP.DbData();
			oDb.Tipo = "SQLServer";
			oDb.Server = "127.0.0.1";
			oDb.Nome = strNome;
			oDb.NomeUt = "sytavan";
			oDb.PwdUt = "Sytavan2026";
			// CLD__BASE.OpenConn loads this type by name.
			oDb.ConnClass = "MySqlConnector.MySqlConnection, MySqlConnector";
			return oDb;
		}

		private static void SetOpzione(CLE__MENU oMenu, string strOpzione, string strValore)
		{
			// The OPZIONI section is not RECENT, so the option is written for all operators.
			oMenu.oCldMenu.SaveSettingBus("OPZIONI", ".", ".", strOpzione, strValore, " ", "NNN", "NNN", "NNN");
		}

		[Fact]
		public void Login_TakesGroupNameAndDbLoginThatLaterConnectionsUse()
		{
			CLE__MENU oMenu = NewMenu(true);
			string strNome = "";
			// The expected database login proves that CheckOperatore replaced oApp.Db.NomeUt. The
			// CheckVersDbNet2012 call then opens Db with that login, and the empty event list
			// shows that the connection succeeded.
			Assert.Equal(1, oMenu.CheckOperatore("MARIO", "Mario2026", ref strNome));
			Assert.Equal("Mario Rossi", strNome);
			Assert.Equal(2, oMenu.oApp.User.CodGruppo);
			Assert.Equal("bususer", oMenu.oApp.Db.NomeUt);
			Assert.False(oMenu.CheckVersDbNet2012(false));
			Assert.Empty(lstEventi);
		}

		[Fact]
		public void Login_UnknownOperatorAndWrongPasswordAreRefusedWithTheirMessage()
		{
			CLE__MENU oMenu = NewMenu(true);
			string strError = "", strClient = "", strDbUser = "", strDbPwd = "", strNome = "";
			int nCheck = 0, nGruppo = 0;
			// The data-class overload is called directly to read the message that Tr produced.
			Assert.Equal(0, oMenu.oCldMenu.CheckOperatore("NESSUNO", "x", ref strError, ref strClient, ref nCheck, ref strDbUser, ref strDbPwd, ref nGruppo, ref strNome));
			Assert.Equal("Operatore NESSUNO inesistente.", strError);
			Assert.Equal(0, oMenu.oCldMenu.CheckOperatore("ADMIN", "admin2026", ref strError, ref strClient, ref nCheck, ref strDbUser, ref strDbPwd, ref nGruppo, ref strNome));
			Assert.Equal("Password errata.", strError);
			Assert.Equal(0, oMenu.CheckOperatore("ADMIN", "Admin"));
		}

		[Fact]
		public void Login_ExpiredPasswordGives2OnlyWhenExpiryIsManaged()
		{
			CLE__MENU oMenu = NewMenu(true);
			try
			{
				// An expiry of -1 days stores yesterday's date, so the result depends only on the
				// GestScadPwd option: 1 when it is off, 2 when it is on.
				Assert.True(oMenu.oCldMenu.SaveOperatorePwd("ADMIN", "Admin2026", -1));
				Assert.Equal(1, oMenu.CheckOperatore("ADMIN", "Admin2026"));
				SetOpzione(oMenu, "GestScadPwd", "1");
				Assert.Equal(2, oMenu.CheckOperatore("ADMIN", "Admin2026"));
			}
			finally
			{
				// The restore uses 180 days, the expiry the other tests rely on.
				SetOpzione(oMenu, "GestScadPwd", "0");
				oMenu.oCldMenu.SaveOperatorePwd("ADMIN", "Admin2026", 180);
			}
		}

		[Fact]
		public void ChangePassword_RulesRefuseInOrderAndAGoodChangeLogsIn()
		{
			CLE__MENU oMenu = NewMenu(true);
			string strError = "";
			try
			{
				// Each row pairs a candidate with a fragment of its expected message. Each
				// candidate satisfies the rules checked before its own, so each assertion also
				// proves the order of the checks.
				SetOpzione(oMenu, "PwdComplessa", "1");
				string[,] arrCasi = new string[,]
				{
					{"", "Indicare la nuova Password."},
					{"ab cd1234", "spazi"},
					{"Ab1", "almeno di '8' caratteri"},
					{"abcdefgh", "almeno un numero"},
					{"12345678", "lettere minuscola"},
					{"abcd1234", "lettere maiuscola"},
					{"Mario2026", "uguale alla Password corrente"}
				};
				for (int i = 0; i < arrCasi.GetLength(0); i++)
				{
					Assert.False(oMenu.CheckSaveNewPwd("MARIO", "Mario2026", arrCasi[i, 0], ref strError));
					Assert.Contains(arrCasi[i, 1], strError);
				}
				Assert.True(oMenu.CheckSaveNewPwd("MARIO", "Mario2026", "Nuova2027", ref strError));
				Assert.Equal(1, oMenu.CheckOperatore("MARIO", "Nuova2027"));
				Assert.Equal(0, oMenu.CheckOperatore("MARIO", "Mario2026"));
				DataTable dttOp = null;
				oMenu.oCldMenu.RitornaDatiNuovoOperatore("MARIO", ref dttOp);
				// With GestScadPwd off, a changed password never expires; with it on, the test
				// expects an expiry 180 days from today.
				Assert.Equal(DateTime.MaxValue.Date, CLN__STD.NTSCDate(dttOp.Rows[0]["op_dtscadpwd"]));
				SetOpzione(oMenu, "GestScadPwd", "1");
				Assert.True(oMenu.CheckSaveNewPwd("MARIO", "Nuova2027", "Terza2027", ref strError));
				oMenu.oCldMenu.RitornaDatiNuovoOperatore("MARIO", ref dttOp);
				Assert.Equal(DateTime.Today.AddDays(180), CLN__STD.NTSCDate(dttOp.Rows[0]["op_dtscadpwd"]));
			}
			finally
			{
				SetOpzione(oMenu, "GestScadPwd", "0");
				SetOpzione(oMenu, "PwdComplessa", "0");
				oMenu.oCldMenu.SaveOperatorePwd("MARIO", "Mario2026", 180);
			}
		}

		[Fact]
		public void NewOperator_IsToldWithItsData()
		{
			CLE__MENU oMenu = NewMenu(true);
			DataTable dtt = new DataTable();
			// The seeded NUOVO operator is still flagged as new; ADMIN is not.
			Assert.True(oMenu.RitornaDatiNuovoOperatore("NUOVO", ref dtt));
			Assert.Equal("Nuovo operatore", dtt.Rows[0]["op_descr"]);
			Assert.False(oMenu.RitornaDatiNuovoOperatore("ADMIN", ref dtt));
		}

		[Fact]
		public void LastBackup_FullOrLogAndServerDate()
		{
			CLE__MENU oMenu = NewMenu(true);
			DateTime dtServer = DateTime.MinValue;
			// Each expected finish time is the latest seeded backupset row of that type. The
			// server date must fall within five minutes of the local clock, and an unknown
			// database yields "", which reads as 1900.
			Assert.Equal(new DateTime(2026, 12, 10, 22, 0, 0), CLN__STD.NTSCDate(oMenu.GetLastBackupDate("BUSDEMO", false, ref dtServer)));
			Assert.True(Math.Abs((dtServer - DateTime.Now).TotalMinutes) < 5);
			Assert.Equal(new DateTime(2026, 12, 11, 13, 0, 0), CLN__STD.NTSCDate(oMenu.GetLastBackupDate("BUSDEMO", true, ref dtServer)));
			Assert.Equal(new DateTime(1900, 1, 1), CLN__STD.NTSCDate(oMenu.GetLastBackupDate("NESSUNO", false, ref dtServer)));
		}

		[Fact]
		public void FreeSpace_WarnsOnExpressOnlyAndMeasuresDataPlusIndex()
		{
			// Batch is false here, as the CheckDbFreeSpace call runs with the app out of batch
			// mode.
			CLE__MENU oMenu = NewMenu(false);
			decimal dUsed = 0;
			DataTable dtb = new DataTable();
			DataSet dst = new DataSet();
			try
			{
				// With the option at -1, a warning naming BUSDEMO is expected. The used space must
				// equal (data + index_size) × 1024, with the "KB" suffixes removed. For example,
				// "2048 KB" and "512 KB" give 2560 × 1024 = 2621440.
				SetOpzione(oMenu, "DBCheckFreeSpace", "-1");
				Assert.Contains("nel database 'BUSDEMO'", oMenu.CheckDbFreeSpace(false, ref dUsed));
				Assert.True(oMenu.oCldMenu.GetTipoSqlServer(false, ref dtb, ref dst));
				DataRow dtr = dst.Tables["DBSIZE"].Rows[0];
				Assert.Equal(1024 * (CLN__STD.NTSCDec(dtr["data"].ToString().Replace("KB", "")) + CLN__STD.NTSCDec(dtr["index_size"].ToString().Replace("KB", ""))), dUsed);
				Assert.True(dUsed > 0);

				// After this EditionID value is written, no warning is expected.
				ExecStandIn("UPDATE msdb.server_properties SET value = '1804890536' WHERE name = 'EditionID'");
				Assert.Equal("", oMenu.CheckDbFreeSpace(false, ref dUsed));
				// With the option at 0, the result is empty and the used space is reset to 0.
				SetOpzione(oMenu, "DBCheckFreeSpace", "0");
				Assert.Equal("", oMenu.CheckDbFreeSpace(false, ref dUsed));
				Assert.Equal(0, dUsed);
				// A DbAp type other than SQLServer also yields an empty result for the arcproc
				// check.
				oMenu.oApp.DbAp.Tipo = "Oracle";
				Assert.Equal("", oMenu.CheckDbFreeSpace(true, ref dUsed));
			}
			finally
			{
				// The original EditionID value, the database type and the option are restored so
				// the other tests see the seeded state.
				ExecStandIn("UPDATE msdb.server_properties SET value = '-1592396055' WHERE name = 'EditionID'");
				oMenu.oApp.DbAp.Tipo = "SQLServer";
				SetOpzione(oMenu, "DBCheckFreeSpace", "90");
			}
		}

		private static void ExecStandIn(string strSql)
		{
			// This connection edits the server-properties table directly, outside CLD__BASE and
			// the app descriptors.
			using (MySqlConnection dbConn = new MySqlConnection("Server=127.0.0.1;Database=msdb;User ID=sytavan;Password=Sytavan2026"))
			{
				dbConn.Open();
				new MySqlCommand(strSql, dbConn).ExecuteNonQuery();
			}
		}

		[Fact]
		public void Version2012_OfArcprocAndCompanyDb()
		{
			CLE__MENU oMenu = NewMenu(true);
			// Only the ARCPROC database holds version 2012 in DBVERS.
			Assert.True(oMenu.CheckVersDbNet2012(true));
			Assert.False(oMenu.CheckVersDbNet2012(false));
		}

		[Fact]
		public void Error_FromOutsideGoesOutAsRemoteEvent()
		{
			CLE__MENU oMenu = NewMenu(true);
			// A wrong password makes the connection fail. The menu returns false and raises
			// exactly one RemoteEvent, which starts with the class name as GestError formats it.
			oMenu.oApp.Db.PwdUt = "sbagliata";
			Assert.False(oMenu.CheckVersDbNet2012(false));
			Assert.StartsWith("CLE__MENU: ", Assert.Single(lstEventi));
		}

		private static bool Friendly(CLE__MENU oMenu, bool bAcquista, bool bAttiva, bool bRevoca)
		{
			// Every mode uses the same code, VAT number and one user; only the three flags vary.
			return oMenu.InitFriend_CallWebService(false, bAcquista, bAttiva, bRevoca, "ATT1", "IT01234567890", "", "", "", "", "", "", "", 1, "", "", "", "");
		}

		[Fact]
		public void Friendly_IsRefusedAndARecentCheckIsNotRepeated()
		{
			CLE__MENU oMenu = NewMenu(true);
			TextWriter oConsole = Console.Out;
			StringWriter oMsgBox = new StringWriter();
			// The console is swapped so the batch-mode message box text can be checked after the
			// call.
			Console.SetOut(oMsgBox);
			try
			{
				Assert.False(Friendly(oMenu, false, false, false));
			}
			finally
			{
				Console.SetOut(oConsole);
			}
			Assert.Contains("Chiave criptata non corretta", oMsgBox.ToString());
			oMenu.oApp.User.Nome = "FRIENDLY";
			try
			{
				// RECENT settings are keyed on User.Nome, so the last-call date is stored for the
				// FRIENDLY operator; a call made right after is then expected to succeed.
				oMenu.oCldMenu.SaveSettingBus("RECENT", ".", ".", "WebsLastCall", DateTime.Now.ToShortDateString(), " ", "NNN", "NNN", "NNN");
				oMenu.oApp.User.Nome = "";
				Assert.True(Friendly(oMenu, false, false, false));
			}
			finally
			{
				oMenu.oApp.User.Nome = "FRIENDLY";
				// The old date is written back under the same operator name, so the next run
				// repeats the check.
				oMenu.oCldMenu.SaveSettingBus("RECENT", ".", ".", "WebsLastCall", "01/01/1900", " ", "NNN", "NNN", "NNN");
			}
		}

		[Fact]
		public void Friendly_PurchaseActivationAndRevocationAreRefused()
		{
			CLE__MENU oMenu = NewMenu(true);
			Assert.False(Friendly(oMenu, true, false, false));
			Assert.False(Friendly(oMenu, false, true, false));
			Assert.False(Friendly(oMenu, false, false, true));
		}

		[Fact]
		public void LiveUpdate_NeedsTheUpdateFileThenGivesTheServiceAnswer()
		{
			CLE__MENU oMenu = NewMenu(true);
			string strDir = Path.Combine(Path.GetTempPath(), "sytavan-busagg");
			object oRes = null;
			string strError = "";
			try
			{
				// BusAggDir points the update at a temporary folder. Without busaggserver.txt the
				// call fails with a "non trovato" error; once the file is written, the call
				// succeeds and the result's State is "0".
				CLN__STD.SaveSettingReg("Business", "BUSINESS\\Busagg", "BusAggDir", strDir);
				Directory.CreateDirectory(strDir);
				File.Delete(Path.Combine(strDir, "busaggserver.txt"));
				Assert.False(oMenu.InitFriend_CallWebService(false, "U", "", "", "", "", "", "", "", "", "", 0, "", "", "", "", true, false, ref oRes, ref strError));
				Assert.Contains("busaggserver.txt non trovato", strError);

				File.WriteAllText(Path.Combine(strDir, "busaggserver.txt"), "FRAM=4\nDATELHU=01/12/2026\n");
				strError = "";
				Assert.True(oMenu.InitFriend_CallWebService(false, "U", "", "", "", "", "", "", "", "", "", 0, "", "", "", "", true, false, ref oRes, ref strError));
				Assert.Equal("", strError);
				Assert.Equal("0", oRes.GetType().GetProperty("State").GetValue(oRes, null));
			}
			finally
			{
				CLN__STD.SaveSettingReg("Business", "BUSINESS\\Busagg", "BusAggDir", "");
			}
		}

		[Fact]
		public void SendStat_DeliversOneXmlOncePerProcess()
		{
			CLE__MENU oMenu = NewMenu(false);
			// Clearing the shared SendStat value resets the last-sent marker before the first
			// send.
			oMenu.oCldMenu.SaveSettingBus(".", ".", ".", "SendStat", "", " ", "NNN", "NNN", "NNN");
			DateTime dtInizio = DateTime.Now.AddSeconds(-1);
			// The window starts one second early so a file written in the same second still
			// counts.
			Func<FileInfo[]> Inviati = () => new DirectoryInfo(Path.GetTempPath()).GetFiles("sbcstat_*.xml").Where(oFile => oFile.LastWriteTime >= dtInizio).ToArray();

			Assert.True(oMenu.SendStat());
			FileInfo oInviato = Assert.Single(Inviati());
			DataSet ds = new DataSet();
			ds.ReadXml(oInviato.FullName);
			// The XML must hold exactly these four tables, without the sb_progr column, and the
			// first company carries the code DEMO.
			Assert.Equal(new[] {"AZIENDE", "DITTE", "SBSLOG", "SISTEMA"}, ds.Tables.Cast<DataTable>().Select(dtt => dtt.TableName).OrderBy(s => s));
			Assert.False(ds.Tables["SBSLOG"].Columns.Contains("sb_progr"));
			Assert.Equal("DEMO", ds.Tables["DITTE"].Rows[0]["codazi"]);
			Assert.True((DateTime.Now - CLN__STD.NTSCDate(oMenu.oCldMenu.GetSettingBus(".", ".", ".", "SendStat", "", " ", ""))).TotalMinutes < 5);

			// Even with the marker cleared again, the second call still returns true, and the test
			// expects no new file to be written.
			oMenu.oCldMenu.SaveSettingBus(".", ".", ".", "SendStat", "", " ", "NNN", "NNN", "NNN");
			Assert.True(oMenu.SendStat());
			Assert.Single(Inviati());
		}

		[Fact]
		public void MachineIP_IsIPv4()
		{
			// The returned text must parse as an IPv4 address.
			Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(NewMenu(true).GetMachineIP()).AddressFamily);
		}
	}
}
