/*
 * Queries behind the menu's login, password, backup, server-size, version and statistics checks,
 * built on CLD__BASE. Operator and option data come from DbAp, and backup history comes from msdb
 * through Db's login. Server properties, sp_spaceused and DBVERS are read from Db or DbAp
 * according to the bArcproc flag. Results go back through return codes and ref parameters, and the
 * statistics loaders append named tables into one DataSet supplied by the caller.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.VisualBasic.CompilerServices;

namespace SytaVan
{
	//CLASSE DATI MENU
	public class CLD__MENU : CLD__BASE
	{
		public CLD__MENU(CLE__APP App) : base(App)
		{
		}

		//1 password corretta, 0 operatore inesistente o password errata, 2 password corretta ma scaduta
		public virtual int CheckOperatore(string strOp, string strPwd, ref string strError, ref string strCheckClient, ref int nCheck, ref string strDbUser, ref string strDbPwd, ref int nCodGruppo, ref string strOpNome)
		{
			// Tr takes its object by ref, so this is boxed into a local first.
			object oThis = this;
			DataTable dtt = OpenQuery(oApp.DbAp, oApp.DbAp.Nome, "SELECT * FROM OPERAT WHERE op_nome = @op", strOp);
			if (dtt.Rows.Count == 0)
			{
				// Tr removes the pipes, so the caller sees "Operatore NESSUNO inesistente." for an
				// unknown operator named NESSUNO.
				strError = oApp.Tr(ref oThis, 134417030275227488, "Operatore |" + strOp + "| inesistente.");
				return 0;
			}
			DataRow dtr = dtt.Rows[0];
			// This is an ordinal, case-sensitive string comparison; a null stored password reads
			// as "".
			if (CLN__STD.NTSCStr(dtr["op_pwd"]) != strPwd)
			{
				strError = oApp.Tr(ref oThis, 134417030275227489, "Password errata.");
				return 0;
			}
			// The group and description are filled only after the password matches, so a refused
			// login leaves the caller's values unchanged.
			nCodGruppo = CLN__STD.NTSCInt(dtr["op_codgruppo"]);
			strOpNome = CLN__STD.NTSCStr(dtr["op_descr"]);
			// An empty op_dbuser leaves the caller's database login untouched; otherwise the user
			// and password are both replaced.
			if (CLN__STD.NTSCStr(dtr["op_dbuser"]) != "")
			{
				strDbUser = CLN__STD.NTSCStr(dtr["op_dbuser"]);
				strDbPwd = CLN__STD.NTSCStr(dtr["op_dbpwd"]);
			}
			// The option text "1" converts to true and "0" to false. Expiry needs a date strictly
			// before today, so a password that expires today still returns 1. A null or unreadable
			// date reads as 1900 and counts as expired.
			if (Conversions.ToBoolean(GetSettingBus("OPZIONI", ".", ".", "GestScadPwd", "0", " ", "0")) && CLN__STD.NTSCDate(dtr["op_dtscadpwd"]) < DateTime.Today)
			{
				return 2;
			}
			return 1;
		}

		//nGGScad 0: la password non scade
		public virtual bool SaveOperatorePwd(string strOp, string strPwd, int nGGScad)
		{
			// A value of 0 stores the MaxValue date, meaning no expiry; a negative value stores a
			// past date, which the tests use to force expiry. The call also clears the
			// new-operator flag and returns true only if a row was updated.
			return Execute(oApp.DbAp, "UPDATE OPERAT SET op_pwd = @pwd, op_dtscadpwd = @scad, op_nuovo = 'N' WHERE op_nome = @op", strPwd, nGGScad == 0 ? DateTime.MaxValue.Date : DateTime.Today.AddDays(nGGScad), strOp) > 0;
		}

		//true se l'operatore non ha ancora una password propria
		public virtual bool RitornaDatiNuovoOperatore(string strOp, ref DataTable dttTmp)
		{
			dttTmp = OpenQuery(oApp.DbAp, oApp.DbAp.Nome, "SELECT * FROM OPERAT WHERE op_nome = @op", strOp);
			// dttTmp is replaced by the query result, even when the operator does not exist.
			return dttTmp.Rows.Count > 0 && CLN__STD.NTSCStr(dttTmp.Rows[0]["op_nuovo"]) == "S";
		}

		//data dell'ultimo backup completo (D) o del log (L) del database, "" se non ce n'è
		public virtual string GetLastBackup(string strNomeDB, bool bLog, ref DateTime dtDataServer)
		{
			// MAX over no matching rows still yields one row with a null dtfine, so Rows[0] exists
			// and the method returns "" for a database with no backups.
			DataTable dtt = OpenQuery(oApp.Db, "msdb", "SELECT MAX(backup_finish_date) AS dtfine, CURRENT_TIMESTAMP AS dtserver FROM backupset WHERE database_name = @db AND type = @tipo", strNomeDB, bLog ? "L" : "D");
			dtDataServer = CLN__STD.NTSCDate(dtt.Rows[0]["dtserver"]);
			return CLN__STD.NTSCStr(dtt.Rows[0]["dtfine"]);
		}

		//edizione e versione del server in dtb, spazio occupato (DBSIZE) in dst; false se la lettura non riesce
		public virtual bool GetTipoSqlServer(bool bArcproc, ref DataTable dtb, ref DataSet dst)
		{
			CLE__APP.DbData oDb = bArcproc ? oApp.DbAp : oApp.Db;
			try
			{
				using (DbConnection dbConn = OpenConn(oDb, oDb.Nome))
				{
					// Null values are passed because neither statement contains an @name; Load
					// appends to whatever dtb already holds.
					using (DbDataReader dbReader = NewCommand(dbConn, "SELECT SERVERPROPERTY('EditionID') AS editionid, SERVERPROPERTY('ProductVersion') AS version", null).ExecuteReader())
					{
						dtb.Load(dbReader);
					}
					// sp_spaceused returns two result sets, which are loaded in order as DBINFO
					// and DBSIZE; the data and index sizes sit in DBSIZE.
					DbCommand dbCmd = NewCommand(dbConn, "sp_spaceused", null);
					dbCmd.CommandType = CommandType.StoredProcedure;
					using (DbDataReader dbReader = dbCmd.ExecuteReader())
					{
						dst.Load(dbReader, LoadOption.OverwriteChanges, "DBINFO", "DBSIZE");
					}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public virtual bool CheckVersDbNet2012(bool bArcproc)
		{
			CLE__APP.DbData oDb = bArcproc ? oApp.DbAp : oApp.Db;
			DataTable dtt = OpenQuery(oDb, oDb.Nome, "SELECT dv_versione FROM DBVERS");
			// Trim lets a padded fixed-width value still match; an empty DBVERS gives false.
			return dtt.Rows.Count > 0 && CLN__STD.NTSCStr(dtt.Rows[0]["dv_versione"]).Trim() == "2012";
		}

		public virtual bool GetSbsLogForStat(string strData, ref DataSet ds)
		{
			// strData goes through NTSCDate, so text that cannot be read becomes 1900 and selects
			// nearly every row.
			return LoadDataSet(oApp.DbAp, oApp.DbAp.Nome, ref ds, "SBSLOG", "SELECT * FROM SBSLOG WHERE sb_data > @data", CLN__STD.NTSCDate(strData));
		}

		public virtual bool GetDbForStat(ref DataSet ds)
		{
			return LoadDataSet(oApp.DbAp, oApp.DbAp.Nome, ref ds, "AZIENDE", "SELECT az_codazi, az_nomedb, az_descr FROM AZIENDE");
		}

		//aggiunge alla tabella DITTE le ditte del database dell'azienda, con il suo codice
		public virtual bool GetDitteForStat(ref DataRow dtrAzienda, ref DataSet ds)
		{
			// @codazi becomes a constant column that tags each company with its code. The database
			// name comes from the AZIENDE row, while the server and login come from Db.
			return LoadDataSet(oApp.Db, CLN__STD.NTSCStr(dtrAzienda["az_nomedb"]), ref ds, "DITTE", "SELECT @codazi AS codazi, tb_codditt, tb_descr FROM TABDITT", CLN__STD.NTSCStr(dtrAzienda["az_codazi"]));
		}

		//scrive i dati della licenza nella sezione del registro del profilo
		public virtual void AggActKey(string strProfilo, params string[] arrValori)
		{
			// arrValori must supply at least these 19 values in this order; extra values are
			// ignored, and fewer make the loop throw IndexOutOfRangeException.
			string[] arrNomi = new string[] {"Actkey", "AltreOpzioni", "CittaLic", "CittaRiv", "EmailRiv", "IndirRiv", "Matricola", "Moduli", "ModuliExt", "ModuliSup", "ModuliSupExt", "ModuliPtn", "ModuliPtnExt", "Multikey", "NomeLic", "NomeRiv", "PartitaIva", "TelRiv", "WebRiv"};
			for (int i = 0; i < arrNomi.Length; i++)
			{
				CLN__STD.SaveSettingReg("Business", strProfilo + "\\ActKey", arrNomi[i], arrValori[i]);
			}
		}
	}
}
