/*
 * Builds the application context from the application config file, joins a CLE__MENU to it, and
 * runs one menu operation picked by the first command-line argument, printing its result. Main
 * first fills a CLE__APP with profile, batch flag, version text and two database descriptors, and
 * sets the static CLN__STD.FRIENDLY flag. It then calls Init and attaches a RemoteEvent handler
 * before any menu call, so events raised during the command are printed too. The exit code is 2
 * for a missing or unknown command, 1 when an NTSException escapes the command, and 0 otherwise.
 */
using System;
using System.Configuration;
using System.Data;
using System.Reflection;
using SytaVan;

namespace MenuExample
{
	//esempio: fa la parte del form del menu e esegue un lavoro di CLE__MENU per riga di comando
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				// Usage text shown when no command is given; Main then stops before reading any
				// setting or opening a database.
				Console.WriteLine("comandi: login OP PWD | newoperator OP | changepwd OP OLD NEW | lastbackup DB [log] | freespace [arcproc] | version2012 [arcproc] | friendly [force] | buy CODE VAT TEL FAX EMAIL PROVINCE ZIP CITY ADDRESS USERS RESELLER LEGALREP ACTIVITY OTHER | activate CODE VAT | revoke | liveupdate [optional] [severe] | sendstat | ip");
				return 2;
			}
			CLE__APP oApp = new CLE__APP();
			oApp.Profilo = Setting("Profilo");
			// The Batch and Friendly settings must hold text that bool.Parse accepts, "true" or
			// "false" in any case; any other value, or a missing key, makes it throw here.
			oApp.Batch = bool.Parse(Setting("Batch"));
			oApp.BUSNET_VERSION = Setting("BusnetVersion");
			CLN__STD.FRIENDLY = bool.Parse(Setting("Friendly"));
			// Db and DbAp share server, user, password and connection class and differ only in
			// database name; CLD__MENU reads operators and options from DbAp.
			oApp.Db = NewDb(Setting("DbNome"));
			oApp.DbAp = NewDb(Setting("DbApNome"));

			CLE__MENU oMenu = new CLE__MENU();
			// Init gets the fully configured app before the handler is attached or any call is
			// made, the same order the tests use.
			oMenu.Init(oApp);
			oMenu.RemoteEvent += (sender, e) => Console.WriteLine("RemoteEvent " + e.TipoEvento + ": " + e.Message);

			// Optional first arguments default to "", so a flag such as "arcproc" or "force" is
			// false when it is absent.
			string strArg1 = args.Length > 1 ? args[1] : "";
			string strError = "";
			object oRes = null;
			try
			{
				switch (args[0])
				{
					case "login":
						string strNome = "";
						// oApp.User and oApp.Db.NomeUt are printed after the check because a
						// successful login can replace them with the operator's group and own
						// database login.
						Console.WriteLine("CheckOperatore: " + oMenu.CheckOperatore(args[1], args[2], ref strNome) + ", nome: " + strNome + ", gruppo: " + oApp.User.CodGruppo + ", utente db: " + oApp.Db.NomeUt);
						break;
					case "newoperator":
						DataTable dtt = new DataTable();
						Console.WriteLine("RitornaDatiNuovoOperatore: " + oMenu.RitornaDatiNuovoOperatore(args[1], ref dtt));
						foreach (DataRow dtr in dtt.Rows)
						{
							Console.WriteLine("  " + string.Join(" | ", dtr.ItemArray));
						}
						break;
					case "changepwd":
						// The new password is optional on the command line; when it is absent ""
						// is passed, and the tests expect an empty new password to be refused.
						Console.WriteLine("CheckSaveNewPwd: " + oMenu.CheckSaveNewPwd(args[1], args[2], args.Length > 3 ? args[3] : "", ref strError) + ", errore: " + strError);
						break;
					case "lastbackup":
						DateTime dtDataServer = DateTime.MinValue;
						// A third argument of exactly "log" selects the log backup; anything else,
						// or nothing, selects the full backup.
						Console.WriteLine("GetLastBackupDate: " + oMenu.GetLastBackupDate(strArg1, args.Length > 2 && args[2] == "log", ref dtDataServer) + ", data server: " + dtDataServer);
						break;
					case "freespace":
						decimal dUsedSpace = 0;
						// The result is a warning text, and the quotes make an empty result
						// visible.
						Console.WriteLine("CheckDbFreeSpace: '" + oMenu.CheckDbFreeSpace(strArg1 == "arcproc", ref dUsedSpace) + "', spazio usato: " + dUsedSpace);
						break;
					case "version2012":
						Console.WriteLine("CheckVersDbNet2012: " + oMenu.CheckVersDbNet2012(strArg1 == "arcproc"));
						break;
					case "friendly":
						// The four leading flags select the mode: force, buy, activate, revoke.
						// Only the first flag comes from the command line here, and all texts are
						// empty.
						Console.WriteLine("InitFriend_CallWebService: " + oMenu.InitFriend_CallWebService(strArg1 == "force", false, false, false, "", "", "", "", "", "", "", "", "", 0, "", "", "", ""));
						break;
					case "buy":
						// Arguments 1 to 14 map in usage order: nine texts, then USERS parsed as
						// int, then four more texts. A non-numeric USERS makes int.Parse throw a
						// FormatException, which the NTSException handler below does not catch.
						Console.WriteLine("InitFriend_CallWebService: " + oMenu.InitFriend_CallWebService(false, true, false, false, args[1], args[2], args[3], args[4], args[5], args[6], args[7], args[8], args[9], int.Parse(args[10]), args[11], args[12], args[13], args[14]));
						break;
					case "activate":
						Console.WriteLine("InitFriend_CallWebService: " + oMenu.InitFriend_CallWebService(false, false, true, false, args[1], args[2], "", "", "", "", "", "", "", 0, "", "", "", ""));
						break;
					case "revoke":
						Console.WriteLine("InitFriend_CallWebService: " + oMenu.InitFriend_CallWebService(false, false, false, true, "", "", "", "", "", "", "", "", "", 0, "", "", "", ""));
						break;
					case "liveupdate":
						// Array.IndexOf must be greater than 0 because index 0 holds the command
						// itself. For example, "liveupdate severe" gives an index of 1 for
						// "severe", so severe is true and optional is false.
						bool bRet = oMenu.InitFriend_CallWebService(false, "U", "", "", "", "", "", "", "", "", "", 0, "", "", "", "", Array.IndexOf(args, "optional") > 0, Array.IndexOf(args, "severe") > 0, ref oRes, ref strError);
						Console.WriteLine("InitFriend_CallWebService: " + bRet + ", errore: " + strError);
						if (oRes != null)
						{
							// The type of the returned object is not known here, so reflection
							// prints every public property with its value.
							foreach (PropertyInfo oProp in oRes.GetType().GetProperties())
							{
								Console.WriteLine("  " + oProp.Name + ": '" + oProp.GetValue(oRes, null) + "'");
							}
						}
						break;
					case "sendstat":
						Console.WriteLine("SendStat: " + oMenu.SendStat());
						break;
					case "ip":
						Console.WriteLine("GetMachineIP: " + oMenu.GetMachineIP());
						break;
					default:
						Console.WriteLine("comando sconosciuto: " + args[0]);
						return 2;
				}
			}
			catch (NTSException exc)
			{
				// Only NTSException becomes exit code 1; any other exception propagates out of
				// Main.
				Console.WriteLine("Errore: " + exc.Message);
				return 1;
			}
			return 0;
		}

		private static string Setting(string strKey)
		{
			// A key missing from appSettings yields null.
			return ConfigurationManager.AppSettings[strKey];
		}

		private static CLE__APP.DbData NewDb(string strNome)
		{
			// Every field except the database name comes from shared keys, so both descriptors
			// point at the same server with the same login.
			CLE__APP.DbData oDb = new CLE__APP.DbData();
			oDb.Tipo = Setting("DbTipo");
			oDb.Server = Setting("DbServer");
			oDb.Nome = strNome;
			oDb.NomeUt = Setting("DbUser");
			oDb.PwdUt = Setting("DbPwd");
			oDb.ConnClass = Setting("DbConnClass");
			return oDb;
		}
	}
}
