-- Database dell'applicazione: archivio procedure ARCPROC e database aziendale BUSDEMO, con pochi dati iniziali.
DROP DATABASE IF EXISTS ARCPROC;
CREATE DATABASE ARCPROC;
DROP DATABASE IF EXISTS BUSDEMO;
CREATE DATABASE BUSDEMO;

USE ARCPROC;

-- impostazioni: ts_opnome vuoto per quelle di tutti, l'operatore per quelle "RECENT"
CREATE TABLE TABSETT (
	ts_sez VARCHAR(50) NOT NULL,
	ts_sottosez VARCHAR(50) NOT NULL,
	ts_sottosez2 VARCHAR(50) NOT NULL,
	ts_opzione VARCHAR(50) NOT NULL,
	ts_opnome VARCHAR(20) NOT NULL,
	ts_valore VARCHAR(255) NULL,
	PRIMARY KEY (ts_sez, ts_sottosez, ts_sottosez2, ts_opzione, ts_opnome)
);

-- operatori: op_dbuser/op_dbpwd, se indicati, sono il login al database aziendale dell'operatore
CREATE TABLE OPERAT (
	op_nome VARCHAR(20) NOT NULL PRIMARY KEY,
	op_descr VARCHAR(50) NOT NULL,
	op_pwd VARCHAR(50) NOT NULL,
	op_codgruppo INT NOT NULL,
	op_dbuser VARCHAR(50) NOT NULL,
	op_dbpwd VARCHAR(50) NOT NULL,
	op_dtscadpwd DATETIME NULL,
	op_nuovo CHAR(1) NOT NULL
);
INSERT INTO OPERAT VALUES ('ADMIN', 'Amministratore', 'Admin2026', 1, '', '', '20991231', 'N');
INSERT INTO OPERAT VALUES ('MARIO', 'Mario Rossi', 'Mario2026', 2, 'bususer', 'Bususer2026', '20991231', 'N');
INSERT INTO OPERAT VALUES ('NUOVO', 'Nuovo operatore', 'Primo2026', 2, '', '', NULL, 'S');

CREATE TABLE SBSLOG (
	sb_progr INT NOT NULL PRIMARY KEY,
	sb_data DATETIME NOT NULL,
	sb_opnome VARCHAR(20) NOT NULL,
	sb_programma VARCHAR(50) NOT NULL,
	sb_porta INT NOT NULL,
	sb_idsession VARCHAR(50) NOT NULL
);
INSERT INTO SBSLOG VALUES (1, '2026-12-01T08:30:00', 'ADMIN', 'MENU', 1433, 'S1');
INSERT INTO SBSLOG VALUES (2, '2026-12-02T09:10:00', 'MARIO', 'MENU', 1433, 'S2');

CREATE TABLE AZIENDE (
	az_codazi VARCHAR(20) NOT NULL PRIMARY KEY,
	az_nomedb VARCHAR(50) NOT NULL,
	az_descr VARCHAR(50) NOT NULL
);
INSERT INTO AZIENDE VALUES ('DEMO', 'BUSDEMO', 'Azienda dimostrativa');

CREATE TABLE DBVERS (dv_versione VARCHAR(10) NOT NULL);
INSERT INTO DBVERS VALUES ('2012');

USE BUSDEMO;

CREATE TABLE TABDITT (
	tb_codditt VARCHAR(20) NOT NULL PRIMARY KEY,
	tb_descr VARCHAR(50) NOT NULL
);
INSERT INTO TABDITT VALUES ('DITTA1', 'Ditta Uno srl');
INSERT INTO TABDITT VALUES ('DITTA2', 'Ditta Due spa');

CREATE TABLE DBVERS (dv_versione VARCHAR(10) NOT NULL);
INSERT INTO DBVERS VALUES ('2011');
