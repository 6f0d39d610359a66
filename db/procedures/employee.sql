-- Employee sign-in, password, hierarchy and headquarters.
DELIMITER $$

CREATE OR REPLACE PROCEDURE Login_Authenticate_Employee_By_EmployeeCode(IN p_EmployeeCode VARCHAR(50))
BEGIN
    SELECT e.EmployeeId, e.EmployeeCode, e.FirstName, e.LastName, d.DesignationName, e.isGPSEnable, e.ProfilePhoto,
           e.AssetPolicyAgree, IFNULL(e.HeadQuaterId, 0) AS HeadQuaterId, e.Status, l.LoginId, l.Password, l.IsFirstTimeLogin
    FROM EmployeeMaster e
    JOIN DesignationMaster d ON d.DesignationId = e.DesignationId
    JOIN Login l ON l.EmployeeId = e.EmployeeId
    WHERE e.EmployeeCode = p_EmployeeCode;
END$$

CREATE OR REPLACE PROCEDURE Login_Get_By_EmployeeId_4_App_Authentication(IN p_EmployeeId BIGINT)
BEGIN
    SELECT CONCAT(l.EmployeeId, '|', l.LoginId) FROM Login l WHERE l.EmployeeId = p_EmployeeId;
END$$

CREATE OR REPLACE PROCEDURE Login_Get_EmployeeId_By_EmployeeCode(IN p_EmployeeCode VARCHAR(50))
BEGIN
    SELECT l.EmployeeId FROM Login l JOIN EmployeeMaster e ON e.EmployeeId = l.EmployeeId WHERE e.EmployeeCode = p_EmployeeCode;
END$$

CREATE OR REPLACE PROCEDURE Login_Create_Password_4_First_Time(IN p_EmployeeId BIGINT, IN p_Password VARCHAR(200))
BEGIN
    UPDATE Login SET Password = p_Password, IsFirstTimeLogin = 0, PasswordChangedDate = NOW() WHERE EmployeeId = p_EmployeeId;
END$$

CREATE OR REPLACE PROCEDURE Login_ChangePassword(IN p_EmployeeId BIGINT, IN p_Password VARCHAR(200))
BEGIN
    UPDATE Login SET Password = p_Password, PasswordChangedDate = NOW() WHERE EmployeeId = p_EmployeeId;
END$$

CREATE OR REPLACE PROCEDURE EmployeeMaster_Get_EmployeeId_By_EmployeeCode(IN p_EmployeeCode VARCHAR(50))
BEGIN
    SELECT e.EmployeeId, CONCAT(e.FirstName, ' ', IFNULL(e.LastName, '')) AS EmployeeName, l.LoginId, l.Password, e.ContactNo
    FROM EmployeeMaster e JOIN Login l ON l.EmployeeId = e.EmployeeId
    WHERE e.EmployeeCode = p_EmployeeCode;
END$$

-- The RM and the ZM above an employee: the nearest parents with those designations.
CREATE OR REPLACE PROCEDURE EmployeeMaster_Get_RMZM_Detail(IN p_EmployeeId BIGINT)
BEGIN
    WITH RECURSIVE parents AS (
        SELECT p.EmployeeId, p.ParentEmployeeId, p.DesignationId, p.FirstName, p.LastName, 1 AS Level
        FROM EmployeeMaster e JOIN EmployeeMaster p ON p.EmployeeId = e.ParentEmployeeId
        WHERE e.EmployeeId = p_EmployeeId
        UNION ALL
        SELECT p.EmployeeId, p.ParentEmployeeId, p.DesignationId, p.FirstName, p.LastName, c.Level + 1
        FROM parents c JOIN EmployeeMaster p ON p.EmployeeId = c.ParentEmployeeId
        WHERE c.Level < 10
    )
    SELECT IFNULL((SELECT c.EmployeeId FROM parents c JOIN DesignationMaster d ON d.DesignationId = c.DesignationId
                   WHERE d.DesignationName = 'Region Manager' ORDER BY c.Level LIMIT 1), 0) AS RMEmployeeId,
           IFNULL((SELECT TRIM(CONCAT(c.FirstName, ' ', IFNULL(c.LastName, ''))) FROM parents c JOIN DesignationMaster d ON d.DesignationId = c.DesignationId
                   WHERE d.DesignationName = 'Region Manager' ORDER BY c.Level LIMIT 1), '') AS RMName,
           IFNULL((SELECT c.EmployeeId FROM parents c JOIN DesignationMaster d ON d.DesignationId = c.DesignationId
                   WHERE d.DesignationName = 'Zone Manager' ORDER BY c.Level LIMIT 1), 0) AS ZMEmployeeId,
           IFNULL((SELECT TRIM(CONCAT(c.FirstName, ' ', IFNULL(c.LastName, ''))) FROM parents c JOIN DesignationMaster d ON d.DesignationId = c.DesignationId
                   WHERE d.DesignationName = 'Zone Manager' ORDER BY c.Level LIMIT 1), '') AS ZMName;
END$$

CREATE OR REPLACE PROCEDURE Hqmaster_Get_By_HQNameCode(IN p_HeadQuaterId INT)
BEGIN
    SELECT HQName FROM HQMaster WHERE HeadQuaterId = p_HeadQuaterId;
END$$

-- The headquarters' location that the employee set from the app (sign-in checks that there is one).
CREATE OR REPLACE PROCEDURE SetHQLocation_Get_4_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT l.HQLocationId, l.EmployeeId, l.HeadQuaterName, l.Address1, l.Address2, l.Landmark, st.StateName, ci.CityName,
           l.PinCode, ca.CityAreaName AS AreaName, l.Latitude, l.Longitude
    FROM SetHQLocation l
    LEFT JOIN StateMaster st ON st.StateId = l.StateId
    LEFT JOIN CityMaster ci ON ci.CityId = l.CityId
    LEFT JOIN CityAreaMaster ca ON ca.CityAreaId = l.CityAreaId
    WHERE l.EmployeeId = p_EmployeeId;
END$$

-- The active messages that the employee has not yet marked.
CREATE OR REPLACE PROCEDURE Popup_Message_Show_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT m.MessageId, m.Description FROM PopUpMessage m
    WHERE m.Status = 1
      AND NOT EXISTS (SELECT 1 FROM PopUpMessageEmployeeDetails pe WHERE pe.MessageId = m.MessageId AND pe.EmployeeId = p_EmployeeId)
    ORDER BY m.MessageId;
END$$

-- ---- profile, headquarters, asset policy; team hierarchy ----

-- One employee with the profile, designation, department, parent and headquarters.
CREATE OR REPLACE PROCEDURE EmployeeMaster_Get(IN p_EmployeeId BIGINT)
BEGIN
    SELECT e.EmployeeId, e.EmployeeCode, e.FirstName, e.MiddleName, e.LastName, e.DesignationId, d.DesignationName,
           e.DepartmentId, dp.DepartmentName, e.ParentEmployeeId, p.EmployeeCode AS ParentEmployeeCode,
           e.HeadQuaterId, h.HQName AS HqName, h.HQCode, e.ContactNo, e.EmailId AS OfficialEmailId, e.OtherEmailId,
           e.Gender, e.DateOfBirth, e.MaritalStatus, e.BloodGroup, e.SpouseName, e.Qualification, e.AadharCardNo,
           e.DateOfJoining, e.DateOfResignation, e.LastDateOfWork, e.PrimaryVehicleDetail,
           e.Address1, e.Address2, e.StateId, st.StateName, e.CityId, ci.CityName, e.PinCode, e.CityAreaId, ca.CityAreaName AS AreaName,
           e.PanCardNo, e.BankName, e.BankBranch, e.BankAccountNo, e.IFSCCode, e.EmergencyContactNo, e.UANPFNo, e.Remark,
           e.TotalExperience, e.LastCompany, e.LastDesignation, e.ProfilePhoto, e.Status, e.CreatedDate AS CreatedDateTime
    FROM EmployeeMaster e
    JOIN DesignationMaster d ON d.DesignationId = e.DesignationId
    LEFT JOIN DepartmentMaster dp ON dp.DepartmentId = e.DepartmentId
    LEFT JOIN EmployeeMaster p ON p.EmployeeId = e.ParentEmployeeId
    LEFT JOIN HQMaster h ON h.HeadQuaterId = e.HeadQuaterId
    LEFT JOIN StateMaster st ON st.StateId = e.StateId
    LEFT JOIN CityMaster ci ON ci.CityId = e.CityId
    LEFT JOIN CityAreaMaster ca ON ca.CityAreaId = e.CityAreaId
    WHERE e.EmployeeId = p_EmployeeId;
END$$

CREATE OR REPLACE PROCEDURE Employee_Profile_Update(IN p_EmployeeId BIGINT, IN p_FirstName VARCHAR(100), IN p_MiddleName VARCHAR(100),
    IN p_LastName VARCHAR(100), IN p_Gender VARCHAR(10), IN p_DateOfBirth DATE, IN p_MaritalStatus VARCHAR(20), IN p_BloodGroup VARCHAR(10),
    IN p_SpouseName VARCHAR(100), IN p_Qualification VARCHAR(100), IN p_AadharCardNo VARCHAR(20), IN p_DateOfJoining DATE,
    IN p_DateOfResignation DATE, IN p_LastDateOfWork DATE, IN p_OfficialEmailId VARCHAR(150), IN p_PrimaryVehicleDetail VARCHAR(100),
    IN p_ContactNo VARCHAR(20), IN p_Address1 VARCHAR(300), IN p_Address2 VARCHAR(300), IN p_StateId VARCHAR(20), IN p_CityId VARCHAR(20),
    IN p_PinCode VARCHAR(10), IN p_CityAreaId VARCHAR(20), IN p_OtherEmailId VARCHAR(150), IN p_PanCardNo VARCHAR(20), IN p_BankName VARCHAR(100),
    IN p_BankBranch VARCHAR(100), IN p_BankAccountNo VARCHAR(30), IN p_IFSCCode VARCHAR(20), IN p_EmergencyContactNo VARCHAR(20),
    IN p_UANPFNo VARCHAR(30), IN p_Remark VARCHAR(500), IN p_TotalExperience VARCHAR(20), IN p_LastCompany VARCHAR(100),
    IN p_LastDesignation VARCHAR(100), IN p_ProfilePhoto VARCHAR(200))
BEGIN
    -- The place ids come as the app sent them ('' for none); an empty photo name (no photo sent) keeps the photo there is.
    UPDATE EmployeeMaster SET FirstName = p_FirstName, MiddleName = p_MiddleName, LastName = p_LastName, Gender = p_Gender,
        DateOfBirth = p_DateOfBirth, MaritalStatus = p_MaritalStatus, BloodGroup = p_BloodGroup, SpouseName = p_SpouseName,
        Qualification = p_Qualification, AadharCardNo = p_AadharCardNo, DateOfJoining = p_DateOfJoining,
        DateOfResignation = p_DateOfResignation, LastDateOfWork = p_LastDateOfWork, EmailId = p_OfficialEmailId,
        PrimaryVehicleDetail = p_PrimaryVehicleDetail, ContactNo = p_ContactNo, Address1 = p_Address1, Address2 = p_Address2,
        StateId = NULLIF(CAST(NULLIF(TRIM(p_StateId), '') AS INT), 0), CityId = NULLIF(CAST(NULLIF(TRIM(p_CityId), '') AS INT), 0),
        PinCode = p_PinCode, CityAreaId = NULLIF(CAST(NULLIF(TRIM(p_CityAreaId), '') AS INT), 0),
        OtherEmailId = p_OtherEmailId, PanCardNo = p_PanCardNo, BankName = p_BankName, BankBranch = p_BankBranch,
        BankAccountNo = p_BankAccountNo, IFSCCode = p_IFSCCode, EmergencyContactNo = p_EmergencyContactNo, UANPFNo = p_UANPFNo,
        Remark = p_Remark, TotalExperience = p_TotalExperience, LastCompany = p_LastCompany, LastDesignation = p_LastDesignation,
        ProfilePhoto = IF(IFNULL(p_ProfilePhoto, '') = '', ProfilePhoto, p_ProfilePhoto)
    WHERE EmployeeId = p_EmployeeId;
END$$

-- The first column is the parent's EmployeeId (NULL for an employee without parent).
CREATE OR REPLACE PROCEDURE EmployeeMaster_Get_ParentEmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT e.ParentEmployeeId, TRIM(CONCAT(p.FirstName, ' ', IFNULL(p.LastName, ''))) AS ParentEmployeeName
    FROM EmployeeMaster e LEFT JOIN EmployeeMaster p ON p.EmployeeId = e.ParentEmployeeId
    WHERE e.EmployeeId = p_EmployeeId;
END$$

CREATE OR REPLACE PROCEDURE Employee_Email_Get_by_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT EmailId FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId;
END$$

CREATE OR REPLACE PROCEDURE EmployeeMaster_Get_ParentEmailId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT p.EmailId FROM EmployeeMaster e JOIN EmployeeMaster p ON p.EmployeeId = e.ParentEmployeeId WHERE e.EmployeeId = p_EmployeeId;
END$$

-- The devices handed to the employee.
CREATE OR REPLACE PROCEDURE AssetDeviceMaster_Get_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT AssetDeviceId, EmployeeId, DeviceName, DeviceID, SerialNo, IMEINo, MACID, Model, PartNo
    FROM AssetDeviceMaster WHERE EmployeeId = p_EmployeeId ORDER BY AssetDeviceId;
END$$

-- 1 when the employee has accepted the asset policy, else 0.
CREATE OR REPLACE PROCEDURE Login_Employee_Policy_Check(IN p_EmployeeId BIGINT)
BEGIN
    SELECT AssetPolicyAgree FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId;
END$$

CREATE OR REPLACE PROCEDURE Asset_Policy_Agree(IN p_EmployeeId BIGINT, IN p_AssetPolicyAgree TINYINT(1))
BEGIN
    UPDATE EmployeeMaster SET AssetPolicyAgree = p_AssetPolicyAgree WHERE EmployeeId = p_EmployeeId;
END$$

-- Sets (or replaces) the employee's headquarters location.
CREATE OR REPLACE PROCEDURE SetHQLocation_Save_4_EmployeeId(IN p_HeadQuaterName VARCHAR(100), IN p_Address1 VARCHAR(300),
    IN p_Address2 VARCHAR(300), IN p_Landmark VARCHAR(200), IN p_StateId BIGINT, IN p_CityId BIGINT, IN p_PinCode VARCHAR(10),
    IN p_AreaTerritoryId BIGINT, IN p_CityAreaId BIGINT, IN p_Latitude VARCHAR(30), IN p_Longitude VARCHAR(30), IN p_EmployeeId BIGINT)
BEGIN
    INSERT INTO SetHQLocation (EmployeeId, HeadQuaterName, Address1, Address2, Landmark, StateId, CityId, PinCode, AreaTerritoryId,
                               CityAreaId, Latitude, Longitude)
    VALUES (p_EmployeeId, p_HeadQuaterName, p_Address1, p_Address2, p_Landmark, p_StateId, p_CityId, p_PinCode, p_AreaTerritoryId,
            p_CityAreaId, p_Latitude, p_Longitude)
    ON DUPLICATE KEY UPDATE HeadQuaterName = VALUES(HeadQuaterName), Address1 = VALUES(Address1), Address2 = VALUES(Address2),
        Landmark = VALUES(Landmark), StateId = VALUES(StateId), CityId = VALUES(CityId), PinCode = VALUES(PinCode),
        AreaTerritoryId = VALUES(AreaTerritoryId), CityAreaId = VALUES(CityAreaId), Latitude = VALUES(Latitude),
        Longitude = VALUES(Longitude), CreatedDate = NOW();
END$$

-- A notification from one employee to another (p_MessageId 0: a new one).
CREATE OR REPLACE PROCEDURE Notification_Details_Save(IN p_MessageId BIGINT, IN p_SenderEmployeeId BIGINT, IN p_MessageText VARCHAR(500),
    IN p_EventName VARCHAR(200), IN p_ReceiverEmployeeId BIGINT)
BEGIN
    INSERT INTO Notification (SenderEmployeeId, MessageText, EventName, ReceiverEmployeeId)
    VALUES (p_SenderEmployeeId, p_MessageText, p_EventName, p_ReceiverEmployeeId);
END$$

-- The patches (markets) of the employee's territory.
CREATE OR REPLACE PROCEDURE Get_Patch_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT TerritoryMarketDetailId, TerritoryMarketName FROM TerritoryMarketDetail
    WHERE EmployeeId = p_EmployeeId AND Status = 1 ORDER BY TerritoryMarketName;
END$$

-- The employees who report directly to the parent.
CREATE OR REPLACE PROCEDURE EmployeeMaster_Get_By_ParentEployeeID(IN p_ParentEmployeeId BIGINT)
BEGIN
    SELECT e.EmployeeId, e.EmployeeCode, e.FirstName, e.LastName,
           CONCAT(TRIM(CONCAT(e.FirstName, ' ', IFNULL(e.LastName, ''))), ' (', e.EmployeeCode, ')') AS EmployeeDetail,
           e.DesignationId, d.DesignationName, e.HeadQuaterId, h.HQName, e.ContactNo, e.Status
    FROM EmployeeMaster e
    JOIN DesignationMaster d ON d.DesignationId = e.DesignationId
    LEFT JOIN HQMaster h ON h.HeadQuaterId = e.HeadQuaterId
    WHERE e.ParentEmployeeId = p_ParentEmployeeId
    ORDER BY e.FirstName, e.LastName;
END$$

-- The employees of one designation (all when none is given) at any level under the parent.
CREATE OR REPLACE PROCEDURE EmployeeMaster_Get_By_ParentEployeeID_4_API(IN p_ParentEmployeeId BIGINT, IN p_DesignationName VARCHAR(50))
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_ParentEmployeeId AND Level > 0)
    SELECT e.EmployeeId, e.EmployeeCode, e.FirstName, e.LastName,
           CONCAT(TRIM(CONCAT(e.FirstName, ' ', IFNULL(e.LastName, ''))), ' (', e.EmployeeCode, ')') AS EmployeeDetail,
           e.DesignationId, d.DesignationName, e.ParentEmployeeId, e.HeadQuaterId, h.HQName, e.Status
    FROM team t
    JOIN EmployeeMaster e ON e.EmployeeId = t.EmployeeId
    JOIN DesignationMaster d ON d.DesignationId = e.DesignationId
    LEFT JOIN HQMaster h ON h.HeadQuaterId = e.HeadQuaterId
    WHERE IFNULL(p_DesignationName, '') = '' OR d.DesignationName = p_DesignationName
    ORDER BY e.FirstName, e.LastName;
END$$

-- The BMs at any level under the employee, headquarters-wise.
CREATE OR REPLACE PROCEDURE BusinessManager_List_Get_by_Parent_EmployeeId_N_Headquater(IN p_EmployeeId BIGINT)
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId AND Level > 0)
    SELECT e.EmployeeId, e.EmployeeCode, TRIM(CONCAT(e.FirstName, ' ', IFNULL(e.LastName, ''))) AS EmployeeName,
           CONCAT(IFNULL(h.HQName, ''), ' - ', TRIM(CONCAT(e.FirstName, ' ', IFNULL(e.LastName, ''))), ' (', e.EmployeeCode, ')') AS EmployeeDetail,
           e.HeadQuaterId, h.HQName, h.HQCode, e.ParentEmployeeId
    FROM team t
    JOIN EmployeeMaster e ON e.EmployeeId = t.EmployeeId
    JOIN DesignationMaster d ON d.DesignationId = e.DesignationId
    LEFT JOIN HQMaster h ON h.HeadQuaterId = e.HeadQuaterId
    WHERE e.DesignationId = 1
    ORDER BY h.HQName, EmployeeName;
END$$

-- For an NSM: the employees of the entity type (BM, RM, ZM or NSM, the designation's name or id;
-- BMs when none is given) at any level under the employee, headquarters-wise.
CREATE OR REPLACE PROCEDURE BusinessManager_List_Get_by_Parent_EmployeeId_N_Headquater_4_NSM(IN p_EmployeeId BIGINT, IN p_EntityType VARCHAR(50))
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId AND Level > 0)
    SELECT e.EmployeeId, e.EmployeeCode, TRIM(CONCAT(e.FirstName, ' ', IFNULL(e.LastName, ''))) AS EmployeeName,
           CONCAT(IFNULL(h.HQName, ''), ' - ', TRIM(CONCAT(e.FirstName, ' ', IFNULL(e.LastName, ''))), ' (', e.EmployeeCode, ')') AS EmployeeDetail,
           e.DesignationId, d.DesignationName, e.HeadQuaterId, h.HQName, h.HQCode, e.ParentEmployeeId
    FROM team t
    JOIN EmployeeMaster e ON e.EmployeeId = t.EmployeeId
    JOIN DesignationMaster d ON d.DesignationId = e.DesignationId
    LEFT JOIN HQMaster h ON h.HeadQuaterId = e.HeadQuaterId
    WHERE e.DesignationId = CASE UPPER(TRIM(IFNULL(p_EntityType, ''))) WHEN '' THEN 1 WHEN 'BM' THEN 1 WHEN 'RM' THEN 2 WHEN 'ZM' THEN 3 WHEN 'NSM' THEN 4 END
       OR d.DesignationName = TRIM(p_EntityType) OR CAST(d.DesignationId AS CHAR) = TRIM(p_EntityType)
    ORDER BY h.HQName, EmployeeName;
END$$

DELIMITER ;
