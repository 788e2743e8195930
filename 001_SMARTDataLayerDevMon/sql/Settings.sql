-- The global settings the jobs read by name and need to run, pointing at this machine's folders and servers.
-- A row is added only when no row of that name exists yet. The table is created here when the service has not
-- created it yet; the service adds the columns it lacks.
CREATE TABLE IF NOT EXISTS Settings (SettingId INT NOT NULL AUTO_INCREMENT, SettingName VARCHAR(500) NULL,
  SettingValue VARCHAR(500) NULL, AccountId INT NULL, PRIMARY KEY (SettingId));
INSERT INTO Settings (SettingName, SettingValue)
SELECT n, v FROM (
  SELECT 'FeesBalancingLastReportTime' AS n, DATE_FORMAT(NOW(), '%Y-%m-%d %H:%i:%s') AS v
  UNION ALL SELECT 'ServerPath', '/var/tmp/smart/reports'
  UNION ALL SELECT 'LastReceiptReportTime', NULL
  UNION ALL SELECT 'CSVFilePath', '/var/tmp/smart/csv/'
  UNION ALL SELECT 'DGFEReceiptSFTPURL', '127.0.0.1'
  UNION ALL SELECT 'DGFEReceiptSFTPPort', '2222'
  UNION ALL SELECT 'DGFEReceiptSFTPUsername', 'smartsftp'
  -- EncryptionManager.EncryptStringAES("smartsftp"), the password scripts/sshd.sh gives its user
  UNION ALL SELECT 'DGFEReceiptSFTPPassword', 'w+KW2pIZ1SnunqS3oZ4jeQ=='
  UNION ALL SELECT 'DGFEReceiptSFTPRemoteDirectory', '/home/smartsftp'
  UNION ALL SELECT 'SavingDeviceFilesToLocalFolder', 'true'
  UNION ALL SELECT 'DeviceFileServerPath', '/var/tmp/smart/devicefiles'
  UNION ALL SELECT 'CertificatesPath', '/var/tmp/smart/certificates'
  UNION ALL SELECT 'ERPAPIDownload', 'True'
  UNION ALL SELECT 'ERPAPIBaseUrl', 'http://127.0.0.1:5080'
  UNION ALL SELECT 'ERPAPILastDownloadTime', NULL
) d WHERE NOT EXISTS (SELECT 1 FROM Settings s WHERE s.SettingName = d.n);
