/*
 * Shared application context passed to the entities and data classes: profile name, batch flag,
 * logged-on user, and two database descriptors whose fields CLD__BASE reads on every connection.
 * ActKey rebuilds the licence data from the registry section under the profile name on each read.
 * Tr and the message helpers produce user-facing text, and in batch mode the helpers print to the
 * console instead of showing a dialog.
 */
using System;
using System.Windows.Forms;

namespace SytaVan
{
	//CLASSE APPLICAZIONE: impostata da chi avvia il programma
	public class CLE__APP
	{
		public class UserData
		{
			public string Nome = "";
			public int CodGruppo;
		}

		public class DbData
		{
			public string Tipo = "";
			public string Server = "";
			public string Nome = "";
			public string NomeUt = "";
			public string PwdUt = "";
			//classe ADO.NET della connessione, es. "System.Data.SqlClient.SqlConnection, System.Data"
			public string ConnClass = "";
		}

		//dati della licenza, letti dalla sezione del registro scritta da AggActKey
		public class ActKeyData
		{
			public int Matricola;
			public string Demo;
			public int Utenti;
			public string DataScad;

			public ActKeyData(string strSezione)
			{
				// Missing registry values fall back to "0" or "", so the numeric fields read 0
				// when no licence has been written.
				Matricola = CLN__STD.NTSCInt(CLN__STD.GetSettingReg("Business", strSezione, "Matricola", "0"));
				Demo = CLN__STD.GetSettingReg("Business", strSezione, "Demo", "");
				Utenti = CLN__STD.NTSCInt(CLN__STD.GetSettingReg("Business", strSezione, "Utenti", "0"));
				DataScad = CLN__STD.GetSettingReg("Business", strSezione, "DataScad", "");
			}
		}

		public bool Batch;
		public bool AvvioRestrict;
		public string Profilo = "";
		public string InfoError = "";
		public string BUSNET_VERSION = "";
		public UserData User = new UserData();
		public DbData Db = new DbData();
		public DbData DbAp = new DbData();

		public ActKeyData ActKey
		{
			// A new object is built on every access, so it always reflects the current registry
			// values under the profile's ActKey section.
			get { return new ActKeyData(Profilo + "\\ActKey"); }
		}

		public string Tr(ref object oThis, long nId, string strTesto)
		{
			// The id is not used; the text is returned with every pipe removed.
			return strTesto.Replace("|", "");
		}

		public void MsgBoxErr(string strMsg)
		{
			MsgBox(strMsg, MessageBoxIcon.Error);
		}

		public void MsgBoxInfo(string strMsg)
		{
			MsgBox(strMsg, MessageBoxIcon.Information);
		}

		private void MsgBox(string strMsg, MessageBoxIcon oIcon)
		{
			// In batch mode no modal dialog is shown; the message is printed prefixed by the icon
			// name in upper case.
			if (Batch)
			{
				Console.WriteLine(oIcon.ToString().ToUpper() + ": " + strMsg);
				return;
			}
			MessageBox.Show(strMsg, Profilo, MessageBoxButtons.OK, oIcon);
		}
	}
}
