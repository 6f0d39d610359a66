-- Field visits: visits to retailers on the lines of a tour plan, their trail of places,
-- joint field work by QR scan, and the photos, showcase and meeting-with of a visit.
DELIMITER $$

-- The day's outing: a new one when VisitId is 0; gives its VisitId.
CREATE OR REPLACE PROCEDURE Visit_Save(IN p_VisitId BIGINT, IN p_VisitDate DATE, IN p_TravelMode VARCHAR(50),
    IN p_VehicleRegistrationNo VARCHAR(50), IN p_TravelledWithSenior TINYINT(1), IN p_Remark VARCHAR(1000),
    IN p_EmployeeId BIGINT, IN p_TourPlanId BIGINT)
BEGIN
    IF IFNULL(p_VisitId, 0) = 0 THEN
        INSERT INTO Visit (EmployeeId, TourPlanId, VisitDate, TravelMode, VehicleRegistrationNo, TravelledWithSenior, Remark)
        VALUES (p_EmployeeId, p_TourPlanId, p_VisitDate, p_TravelMode, p_VehicleRegistrationNo, IFNULL(p_TravelledWithSenior, 0), p_Remark);
        SELECT LAST_INSERT_ID() AS VisitId;
    ELSE
        UPDATE Visit SET TourPlanId = p_TourPlanId, VisitDate = p_VisitDate, TravelMode = p_TravelMode,
               VehicleRegistrationNo = p_VehicleRegistrationNo, TravelledWithSenior = IFNULL(p_TravelledWithSenior, 0), Remark = p_Remark
        WHERE VisitId = p_VisitId AND EmployeeId = p_EmployeeId;
        SELECT VisitId FROM Visit WHERE VisitId = p_VisitId AND EmployeeId = p_EmployeeId;
    END IF;
END$$

-- The detail of a visit is its tour-plan line: records the meeting option and remark there and
-- gives the line's id as the VisitDetailId.
CREATE OR REPLACE PROCEDURE Visit_Detail_Save(IN p_VisitDetailId BIGINT, IN p_VisitId BIGINT, IN p_BMMeetingOptionId INT,
    IN p_OtherRemark VARCHAR(1000), IN p_TourPlanDetailId BIGINT)
BEGIN
    UPDATE TourPlanDetail SET VisitId = p_VisitId, BMMeetingOptionId = p_BMMeetingOptionId, OtherRemark = p_OtherRemark
    WHERE TourPlanDetailId = p_TourPlanDetailId;
    SELECT TourPlanDetailId AS VisitDetailId FROM TourPlanDetail WHERE TourPlanDetailId = p_TourPlanDetailId;
END$$

-- A place of the visit's trail (a new one when VisitDetailLatLongId is 0); gives its id (the
-- callers of these saves read them as a reader, which needs a result).
CREATE OR REPLACE PROCEDURE Visit_Detail_Latitude_Longitude_Save(IN p_VisitDetailLatLongId BIGINT, IN p_VisitDetailId BIGINT,
    IN p_Latitude VARCHAR(30), IN p_Longitude VARCHAR(30), IN p_KMTravelled DOUBLE, IN p_FromTime VARCHAR(30), IN p_ToTime VARCHAR(30))
BEGIN
    IF IFNULL(p_VisitDetailLatLongId, 0) = 0 THEN
        INSERT INTO VisitDetailLatitudeLongitude (TourPlanDetailId, Latitude, Longitude, KMTravelled, FromTime, ToTime)
        SELECT TourPlanDetailId, p_Latitude, p_Longitude, IFNULL(p_KMTravelled, 0), p_FromTime, p_ToTime
        FROM TourPlanDetail WHERE TourPlanDetailId = p_VisitDetailId;
        SELECT LAST_INSERT_ID() AS VisitDetailLatLongId;
    ELSE
        UPDATE VisitDetailLatitudeLongitude SET Latitude = p_Latitude, Longitude = p_Longitude, KMTravelled = IFNULL(p_KMTravelled, 0),
               FromTime = p_FromTime, ToTime = p_ToTime
        WHERE VisitDetailLatLongId = p_VisitDetailLatLongId;
        SELECT p_VisitDetailLatLongId AS VisitDetailLatLongId;
    END IF;
END$$

-- A step of the visit from the app (VisitStatus 1 started .. 4 meeting finished, 5/6 ended):
-- the line takes the status, the time of the step, the meeting option and remark given; the
-- place (and the kilometres from the start, on reaching) joins the trail. Gives the line's state.
CREATE OR REPLACE PROCEDURE Visit_Detail_Latitude_Longitude_From_APP_Save_new(IN p_TourPlanDetailId BIGINT,
    IN p_TourStartDateTime DATETIME, IN p_TourReachedDestinationDateTime DATETIME, IN p_TourMeetingStartedDateTime DATETIME,
    IN p_TourEndDateTime DATETIME, IN p_Latitude VARCHAR(30), IN p_Longitude VARCHAR(30), IN p_BMMeetingOptionId INT,
    IN p_VisitStatus INT, IN p_OtherRemark VARCHAR(1000), IN p_KMTravelled DOUBLE, IN p_IsGPSEnable TINYINT(1),
    IN p_IsBatteryStatus VARCHAR(20), IN p_TrackMode TINYINT(1))
BEGIN
    UPDATE TourPlanDetail
    SET VisitStatus = p_VisitStatus,
        TourStartDateTime = IFNULL(p_TourStartDateTime, TourStartDateTime),
        TourReachedDestinationDateTime = IFNULL(p_TourReachedDestinationDateTime, TourReachedDestinationDateTime),
        TourMeetingStartedDateTime = IFNULL(p_TourMeetingStartedDateTime, TourMeetingStartedDateTime),
        TourEndDateTime = IFNULL(p_TourEndDateTime, TourEndDateTime),
        BMMeetingOptionId = IF(IFNULL(p_BMMeetingOptionId, 0) = 0, BMMeetingOptionId, p_BMMeetingOptionId),
        OtherRemark = IF(IFNULL(p_OtherRemark, '') = '', OtherRemark, p_OtherRemark),
        IsMeetingFinished = IF(p_VisitStatus >= 4, 1, IsMeetingFinished)
    WHERE TourPlanDetailId = p_TourPlanDetailId;
    INSERT INTO VisitDetailLatitudeLongitude (TourPlanDetailId, VisitStatus, Latitude, Longitude, KMTravelled, IsGPSEnable, IsBatteryStatus, TrackMode)
    SELECT TourPlanDetailId, p_VisitStatus, p_Latitude, p_Longitude, IFNULL(p_KMTravelled, 0), p_IsGPSEnable, p_IsBatteryStatus, p_TrackMode
    FROM TourPlanDetail WHERE TourPlanDetailId = p_TourPlanDetailId;
    SELECT TourPlanDetailId, VisitStatus, IsMeetingFinished FROM TourPlanDetail WHERE TourPlanDetailId = p_TourPlanDetailId;
END$$

-- The same step from the first app; the parent the employee travels with joins the visit.
-- (Visit_Detail_Employee_Save_new is further down: MariaDB resolves the CALL when it runs.)
CREATE OR REPLACE PROCEDURE Visit_Detail_Latitude_Longitude_From_APP_Save(IN p_TourPlanDetailId BIGINT,
    IN p_TourStartDateTime DATETIME, IN p_Latitude VARCHAR(30), IN p_Longitude VARCHAR(30), IN p_TourEndDateTime DATETIME,
    IN p_VisitStatus INT, IN p_BMMeetingOptionId INT, IN p_OtherRemark VARCHAR(1000), IN p_EmployeeId BIGINT,
    IN p_TourReachedDestinationDateTime DATETIME, IN p_TourMeetingStartedDateTime DATETIME, IN p_KMTravelled DOUBLE,
    IN p_TravellingWithParentId BIGINT)
BEGIN
    CALL Visit_Detail_Latitude_Longitude_From_APP_Save_new(p_TourPlanDetailId, p_TourStartDateTime, p_TourReachedDestinationDateTime,
        p_TourMeetingStartedDateTime, p_TourEndDateTime, p_Latitude, p_Longitude, p_BMMeetingOptionId, p_VisitStatus, p_OtherRemark,
        p_KMTravelled, NULL, NULL, NULL);
    IF IFNULL(p_TravellingWithParentId, 0) > 0 THEN
        CALL Visit_Detail_Employee_Save_new(1, p_TourPlanDetailId, p_TravellingWithParentId);
    END IF;
END$$

-- "latitude|longitude" where the visit of the line started (its latest start).
-- Full name: Visit_Detail_Latitude_Longitude_From_APP_Get_TourStart_LatLong_By_TourPlanDetailId
CREATE OR REPLACE PROCEDURE Visit_Detail_Latitude_Longitude_From_APP_Get_TourStart__3cadc6fb(IN p_TourPlanDetailId BIGINT)
BEGIN
    SELECT CONCAT(IFNULL(Latitude, ''), '|', IFNULL(Longitude, '')) FROM VisitDetailLatitudeLongitude
    WHERE TourPlanDetailId = p_TourPlanDetailId AND VisitStatus = 1
    ORDER BY VisitDetailLatLongId DESC LIMIT 1;
END$$

-- The meeting of an employee on joint field work is finished with the visit's.
-- Full name: Visit_Detail_Latitude_Longitude_From_APP_Update_Meeting_Status_4_JointFieldWork
CREATE OR REPLACE PROCEDURE Visit_Detail_Latitude_Longitude_From_APP_Update_Meeting_3ee5e6a7(IN p_TourPlanDetailId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    UPDATE TourPlanDetailEmployee SET IsMeetingFinished = 1
    WHERE TourPlanDetailId = p_TourPlanDetailId AND EmployeeId = p_EmployeeId;
END$$

-- Whether the employee is already on the line with that status (the callers ask for 1, approved).
CREATE OR REPLACE PROCEDURE Visit_Employee_Detail_Get(IN p_IsApproved INT, IN p_TourPlanDetailId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT COUNT(*) FROM TourPlanDetailEmployee
    WHERE IsApproved = p_IsApproved AND TourPlanDetailId = p_TourPlanDetailId AND EmployeeId = p_EmployeeId;
END$$

-- The employee joins the visit of the line (joint field work) with that status; a link that the
-- plan already had takes it.
CREATE OR REPLACE PROCEDURE Visit_Detail_Employee_Save_new(IN p_IsApproved INT, IN p_TourPlanDetailId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    INSERT INTO TourPlanDetailEmployee (TourPlanDetailId, TourPlanId, EmployeeId, IsApproved)
    SELECT d.TourPlanDetailId, d.TourPlanId, p_EmployeeId, p_IsApproved FROM TourPlanDetail d WHERE d.TourPlanDetailId = p_TourPlanDetailId
    ON DUPLICATE KEY UPDATE IsApproved = p_IsApproved;
END$$

-- The QR code is known and not scanned yet.
CREATE OR REPLACE PROCEDURE Check_Employee_QRCode_Elibigility(IN p_QRCode VARCHAR(100))
BEGIN
    SELECT COUNT(*) FROM EmployeeQRCode WHERE QRCode = p_QRCode AND IsScanned = 0;
END$$

CREATE OR REPLACE PROCEDURE QRCode_Scan_Update(IN p_QRCode VARCHAR(100))
BEGIN
    UPDATE EmployeeQRCode SET IsScanned = 1, ScannedDate = NOW() WHERE QRCode = p_QRCode;
END$$

-- The scanned employee has a tour plan (own, or linked to in v2) on the day of the line.
CREATE OR REPLACE PROCEDURE Check_Employee_TourVisit_Elibigility(IN p_EmployeeId BIGINT, IN p_TourPlanDetailId BIGINT)
BEGIN
    SELECT COUNT(*) FROM TourPlanDetail d
    JOIN TourPlan o ON o.TourPlanId = d.TourPlanId
    JOIN TourPlan p ON p.TourPlanDate = o.TourPlanDate
    WHERE d.TourPlanDetailId = p_TourPlanDetailId
      AND TourPlan_Of_Employee(p.TourPlanId, p_EmployeeId);
END$$

CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_By_TourPlanDetailId(IN p_TourPlanDetailId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.TourPlanId, tp.EmployeeId, tp.TourPlanDate, d.BusinessPartnerId, d.IsStockist, d.CustomerTypeId,
           d.VisitStatus, d.IsMeetingFinished, d.BMMeetingOptionId, d.OtherRemark
    FROM TourPlanDetail d JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    WHERE d.TourPlanDetailId = p_TourPlanDetailId;
END$$

-- The employees of the visit of the line: the employee of the plan (v1) and those linked to the
-- line and not rejected, the highest designation first (the BM last).
CREATE OR REPLACE PROCEDURE TourPlanVisit_Employee_Detail_Get(IN p_TourPlanDetailId BIGINT)
BEGIN
    SELECT e.EmployeeId FROM EmployeeMaster e
    WHERE e.EmployeeId IN (SELECT de.EmployeeId FROM TourPlanDetailEmployee de WHERE de.TourPlanDetailId = p_TourPlanDetailId AND de.IsApproved <> 2)
       OR e.EmployeeId = (SELECT tp.EmployeeId FROM TourPlanDetail d JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
                          WHERE d.TourPlanDetailId = p_TourPlanDetailId)
    ORDER BY e.DesignationId DESC, e.EmployeeId;
END$$

-- An employee with the name of the designation.
CREATE OR REPLACE PROCEDURE EmployeeMaster_Details_Get_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT e.EmployeeId, e.EmployeeCode, e.FirstName, e.LastName, e.ParentEmployeeId, e.HeadQuaterId, e.ContactNo, e.EmailId,
           d.DesignationName
    FROM EmployeeMaster e JOIN DesignationMaster d ON d.DesignationId = e.DesignationId
    WHERE e.EmployeeId = p_EmployeeId;
END$$

-- The retailer visits of the day (TourPlanDate "yyyy/MM/dd") that the employee (an RM or ZM) is
-- on, with the employee's meeting status on each.
CREATE OR REPLACE PROCEDURE Get_Visit_Infor_By_Parent(IN p_EmployeeId BIGINT, IN p_TourPlanDate VARCHAR(20))
BEGIN
    SELECT d.TourPlanDetailId, d.TourPlanId, d.BusinessPartnerId, de.IsMeetingFinished
    FROM TourPlanDetailEmployee de
    JOIN TourPlanDetail d ON d.TourPlanDetailId = de.TourPlanDetailId
    JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    WHERE de.EmployeeId = p_EmployeeId AND de.IsApproved <> 2 AND d.IsStockist = 0 AND d.BusinessPartnerId IS NOT NULL
      AND tp.TourPlanDate = STR_TO_DATE(p_TourPlanDate, '%Y/%m/%d')
    ORDER BY d.TourPlanDetailId;
END$$

-- The employee's visits (the lines with a visit of the employee's plans, or that the employee is
-- on), latest day first: the meeting
-- status and option, who was met, the last place reported and the kilometres travelled.
CREATE OR REPLACE PROCEDURE Visit_Get_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, tp.TourPlanId, d.VisitId, IFNULL(v.VisitDate, tp.TourPlanDate) AS VisitDate,
           d.BusinessPartnerId, d.IsStockist, d.BusinessName, v.TravelMode, v.VehicleRegistrationNo,
           d.VisitStatus, d.IsMeetingFinished, d.BMMeetingOptionId, mo.OptionName, d.OtherRemark, d.VisitMeetingPersonName, d.IsMeetingWithOwner,
           DATE_FORMAT(d.TourStartDateTime, '%d/%m/%Y %H:%i:%s') AS TourStartDateTime,
           DATE_FORMAT(d.TourEndDateTime, '%d/%m/%Y %H:%i:%s') AS TourEndDateTime,
           (SELECT l.Latitude FROM VisitDetailLatitudeLongitude l WHERE l.TourPlanDetailId = d.TourPlanDetailId
            ORDER BY l.VisitDetailLatLongId DESC LIMIT 1) AS Latitude,
           (SELECT l.Longitude FROM VisitDetailLatitudeLongitude l WHERE l.TourPlanDetailId = d.TourPlanDetailId
            ORDER BY l.VisitDetailLatLongId DESC LIMIT 1) AS Longitude,
           (SELECT IFNULL(SUM(l.KMTravelled), 0) FROM VisitDetailLatitudeLongitude l WHERE l.TourPlanDetailId = d.TourPlanDetailId) AS KMTravelled
    FROM TourPlan tp
    JOIN TourPlanDetailParty d ON d.TourPlanId = tp.TourPlanId
    LEFT JOIN Visit v ON v.VisitId = d.VisitId
    LEFT JOIN BMMeetingOptions mo ON mo.BMMeetingOptionsId = d.BMMeetingOptionId
    WHERE (tp.EmployeeId = p_EmployeeId
           OR EXISTS (SELECT 1 FROM TourPlanDetailEmployee de WHERE de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_EmployeeId))
      AND (d.VisitStatus > 0 OR d.VisitId IS NOT NULL)
    ORDER BY VisitDate DESC, d.TourPlanDetailId;
END$$

-- A photo of the visit (its file is under pobPhotos).
CREATE OR REPLACE PROCEDURE Visit_Detail_POB_Photos_Save(IN p_TourPlanDetailId BIGINT, IN p_RetailerPhotoName VARCHAR(300),
    IN p_EmployeeId BIGINT, IN p_PhotoType VARCHAR(50))
BEGIN
    INSERT INTO VisitPOBPhoto (TourPlanDetailId, EmployeeId, RetailerPhotoName, PhotoType)
    VALUES (p_TourPlanDetailId, p_EmployeeId, p_RetailerPhotoName, p_PhotoType);
END$$

CREATE OR REPLACE PROCEDURE Visit_Detail_Product_Showcase_Save(IN p_TourPlanDetailId BIGINT, IN p_EmployeeId BIGINT, IN p_ProductId BIGINT,
    IN p_COAName VARCHAR(200), IN p_VideoId VARCHAR(100), IN p_VideoStartTime VARCHAR(30), IN p_VideoEndTime VARCHAR(30), IN p_ImageName VARCHAR(200))
BEGIN
    INSERT INTO VisitProductShowcase (TourPlanDetailId, EmployeeId, ProductId, COAName, VideoId, VideoStartTime, VideoEndTime, ImageName)
    VALUES (p_TourPlanDetailId, p_EmployeeId, p_ProductId, p_COAName, p_VideoId, p_VideoStartTime, p_VideoEndTime, p_ImageName);
END$$

-- Whom the employee met on the visit of the line.
CREATE OR REPLACE PROCEDURE Visit_Detail_Meeting_With_Save(IN p_VisitMeetingPersonName VARCHAR(200), IN p_IsMeetingWithOwner TINYINT(1),
    IN p_TourPlanDetailId BIGINT)
BEGIN
    UPDATE TourPlanDetail SET VisitMeetingPersonName = p_VisitMeetingPersonName, IsMeetingWithOwner = IFNULL(p_IsMeetingWithOwner, 0)
    WHERE TourPlanDetailId = p_TourPlanDetailId;
END$$

DELIMITER ;
