-- Database functions the service calls as dbo.<name> (the dbo. prefix is dropped on the way to MariaDB).
-- Each body is one RETURN statement, so the file loads without DELIMITER both through the mariadb client
-- and as one batch through MySqlConnector.

-- DeviceFileId of the device's latest VAT (day-end) file with status SNT, or NULL when it has none.
CREATE OR REPLACE FUNCTION GetLastFileSNT(pDeviceId INT) RETURNS INT
RETURN (SELECT DeviceFileId FROM DeviceFiles
        WHERE DeviceId = pDeviceId AND FileType = 'VAT' AND FileStatus = 'SNT'
        ORDER BY CreateTime DESC, DeviceFileId DESC LIMIT 1);

-- 1 when none of the device's VATs differs from the rate its producer sets for the same VAT index, else 0.
CREATE OR REPLACE FUNCTION GetDeviceVATDifferences(pDeviceId INT) RETURNS BOOLEAN
RETURN NOT EXISTS (SELECT 1 FROM DeviceVats dv
        JOIN Devices d ON d.DeviceId = dv.DeviceId
        JOIN Products p ON p.ProductId = d.ProductId
        JOIN ProducerVats pv ON pv.ProducerId = p.ProducerId AND pv.VatIndex = dv.VatIndex
        JOIN Vats v ON v.VatId = pv.VatId
        WHERE dv.DeviceId = pDeviceId AND dv.VatRate <> v.Rate);

-- 1 when the device is among the first pCount enabled (RT or AdE) devices by DeviceId, else 0.
CREATE OR REPLACE FUNCTION CheckDeviceLicense(pCount INT, pDeviceId INT) RETURNS BOOLEAN
RETURN EXISTS (SELECT 1 FROM Devices WHERE DeviceId = pDeviceId AND (IsEnabled = 1 OR IsAdEEnabled = 1))
   AND (SELECT COUNT(*) FROM Devices WHERE DeviceId <= pDeviceId AND (IsEnabled = 1 OR IsAdEEnabled = 1)) <= pCount;
