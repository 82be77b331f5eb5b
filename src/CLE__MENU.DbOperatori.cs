using System;
using Microsoft.VisualBasic;
using System.Data;
using Microsoft.VisualBasic.CompilerServices;

namespace SytaVan
{
	public partial class CLE__MENU
	{
		#region '*--Descrizione proprietà, metodi ed eventi -->

		#region 'CatReport

		#region '*GetLastBackupDate

		//*-Data creazione      :
		//Utilizzo              : Ritorna la data dell'ultimo backup del database
		//*-Ingresso            :
		public virtual string GetLastBackupDate(string strNomeDB, bool bLog, ref DateTime dtDataServer)
		{
			// On a handled error that does not throw, "" is returned.
			string functionReturnValue = "";
			try
			{
				// The server date comes back through dtDataServer.
				functionReturnValue = Conversions.ToString(CLN__STD.NTSCDate(oCldMenu.GetLastBackup(strNomeDB, bLog, ref dtDataServer)));
			}
			catch (Exception exc)
			{
				object oThis = this;
				if (CLN__STD.GestErrorCallThrow())
				{
					throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
				}
				else
				{
					NTSEventArgs e = new NTSEventArgs("", CLN__STD.GestError(exc, ref oThis, "", this.oApp.InfoError, "", false));
					ThrowRemoteEvent(ref e);
				}
				return functionReturnValue;
			}
			return functionReturnValue;
		}
		
		/// <summary>
		/// Returns a warning text when the SQL Server database used space goes over the set
		/// percentage, otherwise "". dUsedSpace is set to bytes, or left at 0 when the check is
		/// skipped before the size is read.
		/// </summary>
		public string CheckDbFreeSpace(bool bArcproc, ref decimal dUsedSpace)
		{
			string functionReturnValue = "";
			int iMinPerc = 0;
			string strMat = "";
			decimal dTotalSpace = 0;
			DataTable dtb = new DataTable();
			DataSet dst = new DataSet();

			try
			{
				dUsedSpace = 0;
				// Batch, restricted startup and web runs never get the warning, and dUsedSpace
				// stays 0.
				if (oApp.Batch || oApp.AvvioRestrict || CLN__STD.IsWebApp())
				{
					functionReturnValue = "";
					return functionReturnValue;
				}
				
				// bArcproc picks which connection is checked, DbAp or Db. Only the SQLServer type
				// is checked.
				if (bArcproc)
				{
					if (oApp.DbAp.Tipo != "SQLServer")
					{
						functionReturnValue = "";
						return functionReturnValue;
					}
				}
				else
				{
					if (oApp.Db.Tipo != "SQLServer")
					{
						functionReturnValue = "";
						return functionReturnValue;
					}
				}
				// A setting of 0 (or text that Val reads as 0) turns the check off; the default is
				// 90.
				iMinPerc = CLN__STD.NTSCInt(Conversion.Val(oCldMenu.GetSettingBus("OPZIONI", ".", ".", "DBCheckFreeSpace", "90", " ", "90")));
				if (iMinPerc == 0)
				{
					functionReturnValue = "";
					return functionReturnValue;
				}
				
				// A failed query or no rows means no warning rather than an error.
				if (!oCldMenu.GetTipoSqlServer(bArcproc, ref dtb, ref dst))
				{
					functionReturnValue = "";
					return functionReturnValue;
				}
				
				if (dtb.Rows.Count == 0)
				{
					functionReturnValue = "";
					return functionReturnValue;
				}
				
				strMat = CLN__STD.NTSCStr(dtb.Rows[0]["editionid"]);
				// dTotalSpace stays 0 for any other editionid, which makes the check below return
				// "". Only these two values get a size limit.
				if (strMat == "-1592396055" || strMat == "-133711905")
				{
					string[] arrSqlServerVers = CLN__STD.NTSCStr(dtb.Rows[0]["version"]).Split(".".ToCharArray());
					string strVers = arrSqlServerVers[0];
					// The major version is the first dot-separated part of "version". 4294967296
					// bytes is 4 × 1024³.
					if (strVers == "9")
					{
						dTotalSpace = 4294967296m;
					}
					else if (strVers == "10")
					{
						// For major version 10 the minor part decides. Minor 0 keeps the 4 × 1024³
						// limit, and any other minor uses 10737418240 bytes (10 × 1024³).
						if (CLN__STD.NTSCInt(arrSqlServerVers[1]) == 0)
						{
							dTotalSpace = 4294967296m;
						}
						else
						{
							
							dTotalSpace = 10737418240m;
						}
					}
					else
					{
						// Every major version other than 9 and 10 gets the 10 × 1024³ limit.
						dTotalSpace = 10737418240m;
					}
				}
				
				// "data" and "index_size" come as text such as "2048 KB". The unit is stripped and
				// the value times 1024 gives bytes, so "2048 KB" + "1024 KB" gives 3,145,728.
				dUsedSpace = CLN__STD.NTSCDec(CLN__STD.NTSCStr(dst.Tables["DBSIZE"].Rows[0]["data"]).Replace("KB", "").Trim()) * 1024 + CLN__STD.NTSCDec(CLN__STD.NTSCStr(dst.Tables["DBSIZE"].Rows[0]["index_size"]).Replace("KB", "").Trim()) * 1024;
				
				// This guard also stops the division below from dividing by zero.
				if (dTotalSpace == 0)
				{
					functionReturnValue = "";
					return functionReturnValue;
				}
				
				// Integer percentage of dTotalSpace in use; it warns only when strictly above
				// iMinPerc. For example, 9,000,000,000 bytes used of 10,737,418,240 gives 83,
				// which is under the default 90 and returns "".
				if (CLN__STD.NTSCInt((dUsedSpace * 100) / dTotalSpace) > iMinPerc)
				{
					strMat = "Si è superato il limite del " + Convert.ToString(iMinPerc) + "% di spazio disponibile nel database '" + (bArcproc ? oApp.DbAp.Nome : oApp.Db.Nome) + "'";
				}
				else
				{
					strMat = "";
				}
				functionReturnValue = strMat;
				return functionReturnValue;
			}
			catch (Exception exc)
			{
				object oThis = this;
				throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
			}
			finally
			{
				// The finally block also runs on the early returns, so both containers are emptied
				// on every path.
				dtb.Clear();
				dst.Clear();
			}
		}
		#endregion

		#region '*CheckVersDb

		//*-Data creazione      :
		//Utilizzo              : Verifica se la versione del db è la 2012
		//*-Ingresso            :
		public virtual bool CheckVersDbNet2012(bool bArcproc)
		{
			bool functionReturnValue = false;
			try
			{
				// When errors are raised as a remote event instead of thrown, false is returned.
				functionReturnValue = oCldMenu.CheckVersDbNet2012(bArcproc);
			}
			catch (Exception exc)
			{
				object oThis = this;
				if (CLN__STD.GestErrorCallThrow())
				{
					throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
				}
				else
				{
					NTSEventArgs e = new NTSEventArgs("", CLN__STD.GestError(exc, ref oThis, "", this.oApp.InfoError, "", false));
					ThrowRemoteEvent(ref e);
				}
			}
			return functionReturnValue;
		}
		#endregion
		#endregion

		#region 'NuovoOperatore

		//*-Data creazione      :
		//Utilizzo              : Ritorna TRUE se esiste un nuovo operatore, FALSE se non esiste
		//*-Ingresso            : codice dell'operatore che ha fatto il login
		//                   - variabile in cui salvare i dati del nuovo operatore
		public bool RitornaDatiNuovoOperatore(string strOpNome, ref DataTable dttTmp)
		{
			try
			{
				return oCldMenu.RitornaDatiNuovoOperatore(strOpNome, ref dttTmp);
			}
			catch (Exception exc)
			{
				object oThis = this;
				throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
			}
		}

		#endregion

		#region 'CheckOperatore

		//*-Data creazione      :
		//Utilizzo              : Confronta la password corrente dell'operatore con quella scritta nell'apposita casella.
		//*-Ingresso            : codice dell'operatore che fa il log
		//                   - password scritta dall'operatore
		public int CheckOperatore(string strOp, string strPwd)
		{
			int functionReturnValue = 0;
			try
			{
				string strError = "";
				// strError gets the operator name here but is thrown away.
				functionReturnValue = CheckOperatore(strOp, strPwd, ref strError);
			}
			catch (Exception exc)
			{
				object oThis = this;
				if (CLN__STD.GestErrorCallThrow())
				{
					throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
				}
				else
				{
					NTSEventArgs e = new NTSEventArgs("", CLN__STD.GestError(exc, ref oThis, "", this.oApp.InfoError, "", false));
					ThrowRemoteEvent(ref e);
				}
				return functionReturnValue;
			}
			return functionReturnValue;
		}

		//*-Data creazione      :
		//Utilizzo              : Confronta la password corrente dell'operatore con quella scritta nell'apposita casella.
		//*-Ingresso            : codice dell'operatore che fa il log
		//                   - password scritta dall'operatore
		//                   - nome dell'operatore restituito
		public int CheckOperatore(string strOp, string strPwd, ref string strOpNomeOut)
		{
			string strError = "";

			try
			{
				string strTmpCheckClient = "";
				int iTmpCheck = 0;
				string strTmpDB = oApp.Db.NomeUt;
				string strTmpDBPwd = oApp.Db.PwdUt;
				int iCodGruppo = oApp.User.CodGruppo;

				// The data layer may change the db user, its password and the group. They are
				// written back to oApp so that later connections use them.
				int iRet = oCldMenu.CheckOperatore(strOp, strPwd, ref strError, ref strTmpCheckClient, ref iTmpCheck, ref strTmpDB, ref strTmpDBPwd, ref iCodGruppo, ref strOpNomeOut);
				oApp.User.CodGruppo = iCodGruppo;
				oApp.Db.PwdUt = strTmpDBPwd;
				oApp.Db.NomeUt = strTmpDB;
				return iRet;
			}
			catch (Exception exc)
			{
				object oThis = this;
				throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
			}
		}
		
		#endregion
		


		#endregion

		#region '*CheckSaveNewPwd

		//*-Data creazione      :
		//Utilizzo              : Controlla la nuova password dell'operatore e la salva.
		//*-Ingresso            : codice dell'operatore
		//                   - password corrente dell'operatore
		//                   - nuova password scritta dall'operatore
		public bool CheckSaveNewPwd(string strOp, string strOldPwd, string strNewPwd, ref string strError)
		{
			int i = 0;
			bool bNumero = false;
			bool bMaiuscola = false;
			bool bMinuscola = false;
			int iGGScadPwd = 0;
			int iMinLungPwd = 0;
			bool bPwdComplessa = false;
			bool gestScadPwd = false;
			object oThis = this;

			try
			{
				iGGScadPwd = CLN__STD.NTSCInt(oCldMenu.GetSettingBus("OPZIONI", ".", ".", "GGScadPwd", "180", " ", "180"));
				iMinLungPwd = CLN__STD.NTSCInt(oCldMenu.GetSettingBus("OPZIONI", ".", ".", "MinLungPwd", "8", " ", "8"));
				bPwdComplessa = Conversions.ToBoolean(oCldMenu.GetSettingBus("OPZIONI", ".", ".", "PwdComplessa", "0", " ", "0"));
				gestScadPwd = Conversions.ToBoolean(oCldMenu.GetSettingBus("OPZIONI", ".", ".", "GestScadPwd", "0", " ", "0"));

				// The rules run in a fixed order and stop at the first failure. That failure's
				// message goes in strError.
				if (Operators.CompareString(strNewPwd, "", false) == 0)
				{
					strError = oApp.Tr(ref oThis, 127792277334062500, "Indicare la nuova Password.");
					return false;
				}
				
				// Only the plain space character is refused; tabs are not checked.
				if (!(Strings.InStr(1, strNewPwd, " ", CompareMethod.Binary) == 0))
				{
					strError = oApp.Tr(ref oThis, 127792277369531250, "La nuova Password non può contenere spazi.");
					return false;
				}
				// A minimum length of 0 turns the length rule off. Strings.Len counts UTF-16
				// characters.
				if (!(iMinLungPwd == 0))
				{
					if (Strings.Len(strNewPwd) < iMinLungPwd)
					{
						strError = oApp.Tr(ref oThis, 127792277412187500, "La lunghezza della nuova password deve essere almeno di '|" + Convert.ToString(iMinLungPwd) + "|' caratteri.\r\nRipetere l'inserimento.");
						return false;
					}
				}


				// Each loop looks for any character in an ASCII range: 48–57 digits, 65–90
				// capitals, 97–122 small letters. Accented letters do not count.
				if (bPwdComplessa)
				{
					i = 48;
					do
					{
						if (!(Strings.InStr(1, strNewPwd, Convert.ToString(Strings.Chr(i)), CompareMethod.Binary) == 0))
						{
							bNumero = true;
							break;
						}
						i += 1;
					} while (i <= 57);
					i = 65;
					do
					{
						if (!(Strings.InStr(1, strNewPwd, Convert.ToString(Strings.Chr(i)), CompareMethod.Binary) == 0))
						{
							bMaiuscola = true;
							break;
						}
						i += 1;
					} while (i <= 90);

					i = 97;
					do
					{
						if (!(Strings.InStr(1, strNewPwd, Convert.ToString(Strings.Chr(i)), CompareMethod.Binary) == 0))
						{
							bMinuscola = true;
							break;
						}
						i += 1;
					} while (i <= 122);

					if (!bNumero)
					{
						strError = oApp.Tr(ref oThis, 127792277492031250, "La nuova password deve contenere almeno un numero.\r\nRipetere l'inserimento.");
						return false;
					}
					if (!bMinuscola)
					{
						strError = oApp.Tr(ref oThis, 127792277515781250, "La nuova password deve contenere almeno una lettere minuscola.\r\nRipetere l'inserimento.");
						return false;
					}

					if (!bMaiuscola)
					{
						strError = oApp.Tr(ref oThis, 127792277542968750, "La nuova password deve contenere almeno una lettere maiuscola.\r\nRipetere l'inserimento.");
						return false;
					}
				}

				// The comparison is binary, so a change only in letter case counts as a new
				// password.
				if (Operators.CompareString(strOldPwd, strNewPwd, false) == 0)
				{
					strError = oApp.Tr(ref oThis, 127792277635000000, "Attenzione!\r\nLa nuova Password indicata è uguale alla Password corrente.\r\nRipetere l'inserimento.");
					return false;
				}

				// iGGScadPwd (default 180) goes with the save only when password expiry is managed;
				// otherwise 0 saves the password with no expiry. The result of SaveOperatorePwd is
				// returned as it is.
				return oCldMenu.SaveOperatorePwd(strOp, strNewPwd, gestScadPwd ? iGGScadPwd : 0);

			}
			catch (Exception exc)
			{
				throw new NTSException(CLN__STD.GestError(exc, ref oThis, "", oApp.InfoError, "", false));
			}
		}

		#endregion

	}

}
