/*
 * Generic data access for the data classes. Each call opens a new connection from a DbData
 * descriptor by creating the ADO.NET connection type named in ConnClass, and disposes it when the
 * call is done. NewCommand binds parameters by scanning the SQL for @names, so callers pass values
 * in the order each name first appears. OpenQuery, LoadDataSet and Execute all go through OpenConn
 * and NewCommand. GetSettingBus and SaveSettingBus keep option values in TABSETT of DbAp.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace SytaVan
{
	//CLASSE DATI BASE: le connessioni sono costruite a ogni uso dalle impostazioni correnti di oApp
	public class CLD__BASE
	{
		/// <summary>
		/// Fields of this shared app are read again at every OpenConn, so a login that changes
		/// oApp.Db.NomeUt changes all later connections.
		/// </summary>
		public CLE__APP oApp;

		public CLD__BASE(CLE__APP App)
		{
			oApp = App;
		}

		public virtual DbConnection OpenConn(CLE__APP.DbData oDb, string strNomeDb)
		{
			// The throwOnError argument of Type.GetType makes an unresolvable ConnClass fail here
			// with an exception instead of a null type.
			DbConnection dbConn = (DbConnection)Activator.CreateInstance(Type.GetType(oDb.ConnClass, true));
			// The database name is passed separately from the descriptor, so one descriptor can
			// reach another database on the same server, as GetLastBackup does with msdb.
			dbConn.ConnectionString = "Server=" + oDb.Server + ";Database=" + strNomeDb + ";User ID=" + oDb.NomeUt + ";Password=" + oDb.PwdUt;
			dbConn.Open();
			return dbConn;
		}

		//i valori vanno, nell'ordine, ai parametri @nome del testo SQL
		public virtual DbCommand NewCommand(DbConnection dbConn, string strSql, object[] arrValori)
		{
			DbCommand dbCmd = dbConn.CreateCommand();
			dbCmd.CommandText = strSql;
			int i = 0;
			// Example: for "@a = @b OR @a" with values {x, y}, @a is bound to x and @b to y, and
			// the repeated @a is skipped. arrValori may be null only when the SQL contains no
			// @name, and it must hold at least as many values as there are distinct names.
			foreach (Match oMatch in Regex.Matches(strSql, "@\\w+"))
			{
				if (dbCmd.Parameters.Contains(oMatch.Value))
				{
					continue;
				}
				DbParameter dbPar = dbCmd.CreateParameter();
				dbPar.ParameterName = oMatch.Value;
				dbPar.Value = arrValori[i];
				dbCmd.Parameters.Add(dbPar);
				i += 1;
			}
			return dbCmd;
		}

		public virtual DataTable OpenQuery(CLE__APP.DbData oDb, string strNomeDb, string strSql, params object[] arrValori)
		{
			DataSet ds = new DataSet();
			Fill(oDb, strNomeDb, ds, "Table", strSql, arrValori);
			// The result table is named "Table" in Fill so it can be picked out of the DataSet
			// here.
			return ds.Tables["Table"];
		}

		//riempie ds con i risultati del comando, la prima tabella come strTabella
		public virtual void Fill(CLE__APP.DbData oDb, string strNomeDb, DataSet ds, string strTabella, string strSql, object[] arrValori)
		{
			using (DbConnection dbConn = OpenConn(oDb, strNomeDb))
			{
				// The adapter comes from the factory that matches the connection's own provider,
				// so any ConnClass works without naming its adapter.
				DbDataAdapter dbAdapter = DbProviderFactories.GetFactory(dbConn).CreateDataAdapter();
				dbAdapter.SelectCommand = NewCommand(dbConn, strSql, arrValori);
				dbAdapter.Fill(ds, strTabella);
			}
		}

		public virtual int Execute(CLE__APP.DbData oDb, string strSql, params object[] arrValori)
		{
			// Execute always targets the descriptor's own database, unlike the query methods that
			// take a database name.
			using (DbConnection dbConn = OpenConn(oDb, oDb.Nome))
			{
				return NewCommand(dbConn, strSql, arrValori).ExecuteNonQuery();
			}
		}

		//aggiunge le righe alla tabella strTabella di ds; false se la lettura non riesce
		public virtual bool LoadDataSet(CLE__APP.DbData oDb, string strNomeDb, ref DataSet ds, string strTabella, string strSql, params object[] arrValori)
		{
			try
			{
				Fill(oDb, strNomeDb, ds, strTabella, strSql, arrValori);
				return true;
			}
			catch (Exception)
			{
				// Any failure, including a failed connection, is reported only as false.
				return false;
			}
		}

		//le impostazioni con prima chiave "RECENT" sono dell'operatore corrente, le altre di tutti
		public virtual string GetSettingBus(string strSez, string strSottosez, string strSottosez2, string strOpzione, string strDefault, string strTipo, string strDefaultS)
		{
			// The fifth value is the operator name for the RECENT section and "" otherwise. A
			// missing row returns strDefault; a null ts_valore returns "".
			DataTable dtt = OpenQuery(oApp.DbAp, oApp.DbAp.Nome, "SELECT ts_valore FROM TABSETT WHERE ts_sez = @sez AND ts_sottosez = @sottosez AND ts_sottosez2 = @sottosez2 AND ts_opzione = @opzione AND ts_opnome = @opnome", strSez, strSottosez, strSottosez2, strOpzione, GetSettingOperatore(strSez));
			if (dtt.Rows.Count == 0)
			{
				return strDefault;
			}
			return CLN__STD.NTSCStr(dtt.Rows[0]["ts_valore"]);
		}

		public virtual void SaveSettingBus(string strSez, string strSottosez, string strSottosez2, string strOpzione, string strValore, string strTipo, string strFlag1, string strFlag2, string strFlag3)
		{
			object[] arrValori = new object[] {strValore, strSez, strSottosez, strSottosez2, strOpzione, GetSettingOperatore(strSez)};
			// One array serves both statements because the INSERT column order matches the UPDATE
			// parameter order; the INSERT runs only when the UPDATE touched zero rows.
			if (Execute(oApp.DbAp, "UPDATE TABSETT SET ts_valore = @valore WHERE ts_sez = @sez AND ts_sottosez = @sottosez AND ts_sottosez2 = @sottosez2 AND ts_opzione = @opzione AND ts_opnome = @opnome", arrValori) == 0)
			{
				Execute(oApp.DbAp, "INSERT INTO TABSETT (ts_valore, ts_sez, ts_sottosez, ts_sottosez2, ts_opzione, ts_opnome) VALUES (@valore, @sez, @sottosez, @sottosez2, @opzione, @opnome)", arrValori);
			}
		}

		private string GetSettingOperatore(string strSez)
		{
			// An empty ts_opnome marks a setting shared by all operators.
			return strSez == "RECENT" ? oApp.User.Nome : "";
		}
	}
}
