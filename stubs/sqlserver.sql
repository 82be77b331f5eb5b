-- STAND-IN: what SQL Server has and the code reads, played on MariaDB (SQL Server can't run here).
-- stubs/start.sh runs this file once in each database (ARCPROC, BUSDEMO): MariaDB routines are per database.
-- msdb.backupset: the backup history; msdb.server_properties: what SERVERPROPERTY() answers (an Express edition).
CREATE DATABASE IF NOT EXISTS msdb;
CREATE TABLE IF NOT EXISTS msdb.backupset (database_name VARCHAR(128) NOT NULL, type CHAR(1) NOT NULL, backup_finish_date DATETIME NOT NULL);
DELETE FROM msdb.backupset;
INSERT INTO msdb.backupset VALUES ('BUSDEMO', 'D', '2026-12-01 22:00:00'), ('BUSDEMO', 'D', '2026-12-10 22:00:00'), ('BUSDEMO', 'L', '2026-12-11 13:00:00');
CREATE TABLE IF NOT EXISTS msdb.server_properties (name VARCHAR(50) NOT NULL PRIMARY KEY, value VARCHAR(50) NOT NULL);
REPLACE INTO msdb.server_properties VALUES ('EditionID', '-1592396055'), ('ProductVersion', '10.50.6000.34');

DROP FUNCTION IF EXISTS SERVERPROPERTY;
CREATE FUNCTION SERVERPROPERTY(strName VARCHAR(50)) RETURNS VARCHAR(50) READS SQL DATA
	RETURN (SELECT value FROM msdb.server_properties WHERE name = strName);

-- like SQL Server's: first the database and its size, then reserved, data, index_size, unused as "N KB"
DROP PROCEDURE IF EXISTS sp_spaceused;
DELIMITER //
CREATE PROCEDURE sp_spaceused()
BEGIN
	SELECT DATABASE() AS database_name,
		CONCAT(ROUND(SUM(data_length + index_length + data_free) / 1048576, 2), ' MB') AS database_size,
		CONCAT(ROUND(SUM(data_free) / 1048576, 2), ' MB') AS `unallocated space`
	FROM information_schema.TABLES WHERE table_schema = DATABASE();
	SELECT CONCAT((SUM(data_length) + SUM(index_length)) DIV 1024, ' KB') AS reserved,
		CONCAT(SUM(data_length) DIV 1024, ' KB') AS data,
		CONCAT(SUM(index_length) DIV 1024, ' KB') AS index_size,
		'0 KB' AS unused
	FROM information_schema.TABLES WHERE table_schema = DATABASE();
END //
DELIMITER ;
