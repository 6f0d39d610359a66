-- Employee sign-in, password, hierarchy and headquarters (jobs J01, J02, J04).
DELIMITER $$

CREATE OR REPLACE PROCEDURE Login_Authenticate_Employee_By_EmployeeCode(IN p_EmployeeCode VARCHAR(50))
BEGIN
    SELECT e.EmployeeId, e.EmployeeCode, e.FirstName, e.LastName, d.DesignationName, e.isGPSEnable, e.ProfilePhoto,
           e.AssetPolicyAgree, e.HeadQuaterId, e.Status, l.LoginId, l.Password, l.IsFirstTimeLogin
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
                   WHERE d.DesignationName = 'RM' ORDER BY c.Level LIMIT 1), 0) AS RMEmployeeId,
           IFNULL((SELECT TRIM(CONCAT(c.FirstName, ' ', IFNULL(c.LastName, ''))) FROM parents c JOIN DesignationMaster d ON d.DesignationId = c.DesignationId
                   WHERE d.DesignationName = 'RM' ORDER BY c.Level LIMIT 1), '') AS RMName,
           IFNULL((SELECT c.EmployeeId FROM parents c JOIN DesignationMaster d ON d.DesignationId = c.DesignationId
                   WHERE d.DesignationName = 'ZM' ORDER BY c.Level LIMIT 1), 0) AS ZMEmployeeId,
           IFNULL((SELECT TRIM(CONCAT(c.FirstName, ' ', IFNULL(c.LastName, ''))) FROM parents c JOIN DesignationMaster d ON d.DesignationId = c.DesignationId
                   WHERE d.DesignationName = 'ZM' ORDER BY c.Level LIMIT 1), '') AS ZMName;
END$$

CREATE OR REPLACE PROCEDURE Hqmaster_Get_By_HQNameCode(IN p_HeadQuaterId INT)
BEGIN
    SELECT HQName FROM HQMaster WHERE HeadQuaterId = p_HeadQuaterId;
END$$

CREATE OR REPLACE PROCEDURE SetHQLocation_Get_4_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT HQLocationId, EmployeeId, Latitude, Longitude FROM SetHQLocation WHERE EmployeeId = p_EmployeeId;
END$$

-- The active messages that the employee has not yet marked.
CREATE OR REPLACE PROCEDURE Popup_Message_Show_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT m.MessageId, m.Description FROM PopUpMessage m
    WHERE m.Status = 1
      AND NOT EXISTS (SELECT 1 FROM PopUpMessageEmployeeDetails pe WHERE pe.MessageId = m.MessageId AND pe.EmployeeId = p_EmployeeId)
    ORDER BY m.MessageId;
END$$

DELIMITER ;
