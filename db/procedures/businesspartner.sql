-- Business partners (retailers) kept by employees, the retailer's profile read and save
-- and the lookups of places by name that Helper uses.
DELIMITER $$

-- The id of the state of that name; a state not yet known is added (created by the employee).
CREATE OR REPLACE PROCEDURE StateMaster_Get_Id_By_StateName(IN p_StateName VARCHAR(100), IN p_EmployeeId BIGINT)
BEGIN
    DECLARE v_Id BIGINT DEFAULT NULL;
    IF TRIM(IFNULL(p_StateName, '')) = '' THEN
        SELECT 0;
    ELSE
        SELECT StateId INTO v_Id FROM StateMaster WHERE StateName = TRIM(p_StateName) ORDER BY StateId LIMIT 1;
        IF v_Id IS NULL THEN
            INSERT INTO StateMaster (StateName, CreatedBy) VALUES (TRIM(p_StateName), IFNULL(p_EmployeeId, 0));
            SET v_Id = LAST_INSERT_ID();
        END IF;
        SELECT v_Id;
    END IF;
END$$

CREATE OR REPLACE PROCEDURE CityMaster_Get_Id_By_CityName(IN p_CityName VARCHAR(100), IN p_StateId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    DECLARE v_Id BIGINT DEFAULT NULL;
    IF TRIM(IFNULL(p_CityName, '')) = '' THEN
        SELECT 0;
    ELSE
        SELECT CityId INTO v_Id FROM CityMaster WHERE CityName = TRIM(p_CityName) AND StateId = p_StateId ORDER BY CityId LIMIT 1;
        IF v_Id IS NULL THEN
            INSERT INTO CityMaster (StateId, CityName, CreatedBy) VALUES (p_StateId, TRIM(p_CityName), IFNULL(p_EmployeeId, 0));
            SET v_Id = LAST_INSERT_ID();
        END IF;
        SELECT v_Id;
    END IF;
END$$

CREATE OR REPLACE PROCEDURE CityAreaMaster_Get_Id_By_CityAreaName(IN p_CityAreaName VARCHAR(100), IN p_CityId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    DECLARE v_Id BIGINT DEFAULT NULL;
    IF TRIM(IFNULL(p_CityAreaName, '')) = '' THEN
        SELECT 0;
    ELSE
        SELECT CityAreaId INTO v_Id FROM CityAreaMaster WHERE CityAreaName = TRIM(p_CityAreaName) AND CityId = p_CityId ORDER BY CityAreaId LIMIT 1;
        IF v_Id IS NULL THEN
            INSERT INTO CityAreaMaster (CityId, CityAreaName, CreatedBy) VALUES (p_CityId, TRIM(p_CityAreaName), IFNULL(p_EmployeeId, 0));
            SET v_Id = LAST_INSERT_ID();
        END IF;
        SELECT v_Id;
    END IF;
END$$

-- Adds a retailer (BusinessPartnerId 0) or updates one, and gives its id. An update that passes
-- EmployeeId 0 (the retailer's own profile update) keeps the retailer's employee.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Save(
    IN p_BusinessPartnerId BIGINT, IN p_Code VARCHAR(50), IN p_FirstName VARCHAR(100), IN p_MiddleName VARCHAR(100),
    IN p_LastName VARCHAR(100), IN p_CustomerType INT, IN p_RegistrationDate DATETIME, IN p_SchemeOpted TINYINT(1),
    IN p_BusinessName VARCHAR(200), IN p_Phone1 VARCHAR(20), IN p_Phone2 VARCHAR(20), IN p_Address1 VARCHAR(300),
    IN p_Address2 VARCHAR(300), IN p_Landmark VARCHAR(200), IN p_StateId BIGINT, IN p_CityId BIGINT, IN p_PinCode VARCHAR(10),
    IN p_AreaTerritoryId BIGINT, IN p_CityAreaId BIGINT, IN p_Latitude VARCHAR(30), IN p_Longitude VARCHAR(30),
    IN p_PANCardNo VARCHAR(20), IN p_DLNo VARCHAR(50), IN p_Remark VARCHAR(500), IN p_EmployeeId BIGINT, IN p_EmailId VARCHAR(150),
    IN p_BestDaytoVisit VARCHAR(100), IN p_BusinessCapacity VARCHAR(100), IN p_Clasification VARCHAR(50),
    IN p_CreditDays VARCHAR(20), IN p_CreditLimit VARCHAR(20), IN p_SiteLocation VARCHAR(300), IN p_CaptureLocation VARCHAR(300),
    IN p_SchemeId BIGINT)
BEGIN
    IF IFNULL(p_BusinessPartnerId, 0) > 0 THEN
        UPDATE BusinessPartnerMaster SET Code = p_Code, FirstName = p_FirstName, MiddleName = p_MiddleName, LastName = p_LastName,
            CustomerTypeId = p_CustomerType, RegistrationDate = p_RegistrationDate, SchemeOpted = p_SchemeOpted,
            BusinessName = p_BusinessName, Phone1 = p_Phone1, Phone2 = p_Phone2, Address1 = p_Address1, Address2 = p_Address2,
            Landmark = p_Landmark, StateId = p_StateId, CityId = p_CityId, PinCode = p_PinCode, AreaTerritoryId = p_AreaTerritoryId,
            CityAreaId = p_CityAreaId, Latitude = p_Latitude, Longitude = p_Longitude, PANCardNo = p_PANCardNo, DLNo = p_DLNo,
            Remark = p_Remark, EmployeeId = IF(IFNULL(p_EmployeeId, 0) > 0, p_EmployeeId, EmployeeId), EmailId = p_EmailId,
            BestDaytoVisit = p_BestDaytoVisit, BusinessCapacity = p_BusinessCapacity, Classification = p_Clasification,
            CreditDays = CAST(NULLIF(TRIM(p_CreditDays), '') AS INT), CreditLimit = CAST(NULLIF(TRIM(p_CreditLimit), '') AS DECIMAL(18,2)),
            SiteLocation = p_SiteLocation, CaptureLocation = p_CaptureLocation, SchemeId = NULLIF(p_SchemeId, 0)
        WHERE BusinessPartnerId = p_BusinessPartnerId;
        SELECT p_BusinessPartnerId;
    ELSE
        INSERT INTO BusinessPartnerMaster (Code, FirstName, MiddleName, LastName, CustomerTypeId, RegistrationDate, SchemeOpted,
            BusinessName, Phone1, Phone2, Address1, Address2, Landmark, StateId, CityId, PinCode, AreaTerritoryId, CityAreaId,
            Latitude, Longitude, PANCardNo, DLNo, Remark, EmployeeId, EmailId, BestDaytoVisit, BusinessCapacity, Classification,
            CreditDays, CreditLimit, SiteLocation, CaptureLocation, SchemeId)
        VALUES (p_Code, p_FirstName, p_MiddleName, p_LastName, p_CustomerType, IFNULL(p_RegistrationDate, NOW()), IFNULL(p_SchemeOpted, 0),
            p_BusinessName, p_Phone1, p_Phone2, p_Address1, p_Address2, p_Landmark, p_StateId, p_CityId, p_PinCode, p_AreaTerritoryId,
            p_CityAreaId, p_Latitude, p_Longitude, p_PANCardNo, p_DLNo, p_Remark, p_EmployeeId, p_EmailId, p_BestDaytoVisit,
            p_BusinessCapacity, p_Clasification, CAST(NULLIF(TRIM(p_CreditDays), '') AS INT),
            CAST(NULLIF(TRIM(p_CreditLimit), '') AS DECIMAL(18,2)), p_SiteLocation, p_CaptureLocation, NULLIF(p_SchemeId, 0));
        SELECT LAST_INSERT_ID();
    END IF;
END$$

-- The sign-in of a new retailer: its Login row, still without a password of its own.
CREATE OR REPLACE PROCEDURE BusinessPartner_Login_Save(IN p_BusinessPartnerId BIGINT, IN p_Password VARCHAR(200), IN p_Remark VARCHAR(200))
BEGIN
    INSERT INTO Login (BusinessPartnerId, Password, IsFirstTimeLogin)
    SELECT p_BusinessPartnerId, p_Password, 1 FROM DUAL
    WHERE NOT EXISTS (SELECT 1 FROM Login WHERE BusinessPartnerId = p_BusinessPartnerId);
END$$

CREATE OR REPLACE PROCEDURE BusinessPartner_Schemes_Save(IN p_BusinessPartnerId BIGINT, IN p_SchemeId BIGINT, IN p_SchemeCode VARCHAR(50),
    IN p_SchemeCodeDate DATETIME, IN p_IsRedeemed TINYINT(1))
BEGIN
    INSERT INTO BusinessPartnerSchemes (BusinessPartnerId, SchemeId, SchemeCode, SchemeCodeDate, IsRedeemed)
    VALUES (p_BusinessPartnerId, p_SchemeId, p_SchemeCode, p_SchemeCodeDate, IFNULL(p_IsRedeemed, 0));
END$$

-- A retailer put in a market of the territory (a stockist when its customer type is 2).
CREATE OR REPLACE PROCEDURE Territory_MarketDetail_BusinessPartner_Save(IN p_TerritoryMarketDetailId BIGINT, IN p_BusinessPartnerId BIGINT,
    IN p_CustomerTypeId INT, IN p_IsStockist TINYINT(1))
BEGIN
    INSERT INTO TerritoryMarketBusinessPartner (TerritoryMarketDetailId, BusinessPartnerId, CustomerTypeId, IsStockist)
    VALUES (p_TerritoryMarketDetailId, p_BusinessPartnerId, p_CustomerTypeId, IFNULL(p_IsStockist, 0));
END$$

-- A retailer approved by the employee who registers it during a field visit.
CREATE OR REPLACE PROCEDURE BusinessPartner_Approve_During_FieldVisit(IN p_BusinessPartnerId BIGINT)
BEGIN
    UPDATE BusinessPartnerMaster SET IsApproved = 1, ApprovalDateTime = NOW() WHERE BusinessPartnerId = p_BusinessPartnerId;
END$$

-- How many other retailers have this code, or this business name in the same state and city.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_CheckDuplicate(IN p_BusinessPartnerId BIGINT, IN p_Code VARCHAR(50),
    IN p_BusinessName VARCHAR(200), IN p_StateId BIGINT, IN p_CityId BIGINT)
BEGIN
    SELECT COUNT(*) FROM BusinessPartnerMaster
    WHERE BusinessPartnerId <> IFNULL(p_BusinessPartnerId, 0)
      AND (Code = p_Code OR (BusinessName = p_BusinessName AND StateId = p_StateId AND CityId = p_CityId));
END$$

-- How many other retailers have this business name and this mobile number.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_CheckDuplicate_BName_N_MobileNo(IN p_BusinessPartnerId BIGINT,
    IN p_BusinessName VARCHAR(200), IN p_Phone1 VARCHAR(20))
BEGIN
    SELECT COUNT(*) FROM BusinessPartnerMaster
    WHERE BusinessPartnerId <> IFNULL(p_BusinessPartnerId, 0)
      AND BusinessName = TRIM(p_BusinessName) AND Phone1 = TRIM(p_Phone1);
END$$

-- Whether the admin has locked the retailer's location (the caller refuses a change when it has).
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Check_Location_Unlocked(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT LockLocation FROM BusinessPartnerMaster WHERE BusinessPartnerId = p_BusinessPartnerId;
END$$

-- One retailer with the names of its customer type and places.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT * FROM BusinessPartnerWithNames WHERE BusinessPartnerId = p_BusinessPartnerId;
END$$

-- 1 when the employee is a BM (designation 1).
CREATE OR REPLACE PROCEDURE Is_Employee_BM(IN p_EmployeeId BIGINT)
BEGIN
    SELECT IF(DesignationId = 1, 1, 0) FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId;
END$$

-- The employee's request to delete a retailer: refused (0) when the retailer has orders, else the
-- retailer is marked for the admin to delete (1).
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Delete(IN p_BusinessPartnerId BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM Orders WHERE BusinessPartnerId = p_BusinessPartnerId) THEN
        SELECT 0;
    ELSE
        UPDATE BusinessPartnerMaster SET IsDelete = 1 WHERE BusinessPartnerId = p_BusinessPartnerId;
        SELECT 1;
    END IF;
END$$

-- The number of the employee's retailers of that customer type (the base of the next auto code).
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get_Count_By_CustomerTypeId(IN p_CustomerTypeId INT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT COUNT(*) FROM BusinessPartnerMaster WHERE CustomerTypeId = p_CustomerTypeId AND EmployeeId = p_EmployeeId;
END$$

-- The employee's active retailers, 25 a page (PageIndex 1 is the first), one retailer when
-- BusinessPartnerId > 0, those matching SearchText (code, names, phone or area) when it is set.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get_List_4_App_By_EmployeeId(IN p_BusinessPartnerId BIGINT, IN p_EmployeeId BIGINT,
    IN p_PageIndex INT, IN p_PageSize INT, IN p_SearchText VARCHAR(200))
BEGIN
    DECLARE v_Size INT DEFAULT IF(IFNULL(p_PageSize, 0) > 0, p_PageSize, 25);
    DECLARE v_Skip INT DEFAULT (GREATEST(IFNULL(p_PageIndex, 1), 1) - 1) * v_Size;
    SELECT COUNT(*) OVER () AS RecordCount, bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.CustomerTypeName,
           bp.BusinessName, bp.EmailId, bp.Latitude, bp.Longitude, bp.StateName, bp.CityName, bp.Landmark, bp.CityAreaName AS AreaName,
           bp.Phone1, bp.IsApproved, bp.BestDaytoVisit, bp.IsDelete
    FROM BusinessPartnerWithNames bp
    WHERE bp.EmployeeId = p_EmployeeId AND bp.Status = 1
      AND (IFNULL(p_BusinessPartnerId, 0) = 0 OR bp.BusinessPartnerId = p_BusinessPartnerId)
      AND (IFNULL(p_SearchText, '') = '' OR CONCAT_WS(' ', bp.Code, bp.BusinessName, bp.FirstName, bp.LastName, bp.Phone1, bp.CityAreaName)
           LIKE CONCAT('%', p_SearchText, '%'))
    ORDER BY bp.BusinessName, bp.BusinessPartnerId
    LIMIT v_Skip, v_Size;
END$$

-- The same list filtered by the preferred day to visit ('' all), the approval status (0 pending,
-- 1 approved, 2 rejected, any other value all) and the customer type (0 all).
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_Filter_New(IN p_BusinessPartnerId BIGINT,
    IN p_EmployeeId BIGINT, IN p_PageIndex INT, IN p_PageSize INT, IN p_BusinessPartnerName VARCHAR(200),
    IN p_PreferedDay VARCHAR(100), IN p_IsApprovedStatus INT, IN p_CustomerTypeId INT)
BEGIN
    DECLARE v_Size INT DEFAULT IF(IFNULL(p_PageSize, 0) > 0, p_PageSize, 25);
    DECLARE v_Skip INT DEFAULT (GREATEST(IFNULL(p_PageIndex, 1), 1) - 1) * v_Size;
    SELECT COUNT(*) OVER () AS RecordCount, bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.CustomerTypeName,
           bp.BusinessName, bp.EmailId, bp.StateName, bp.CityName, bp.Landmark, bp.CityAreaName AS AreaName, bp.Phone1,
           bp.IsApproved, bp.BestDaytoVisit
    FROM BusinessPartnerWithNames bp
    WHERE bp.EmployeeId = p_EmployeeId AND bp.Status = 1
      AND (IFNULL(p_BusinessPartnerId, 0) = 0 OR bp.BusinessPartnerId = p_BusinessPartnerId)
      AND (IFNULL(p_BusinessPartnerName, '') = '' OR bp.BusinessName LIKE CONCAT('%', p_BusinessPartnerName, '%'))
      AND (IFNULL(p_PreferedDay, '') = '' OR bp.BestDaytoVisit LIKE CONCAT('%', p_PreferedDay, '%'))
      AND (IFNULL(p_IsApprovedStatus, -1) NOT IN (0, 1, 2) OR bp.IsApproved = p_IsApprovedStatus)
      AND (IFNULL(p_CustomerTypeId, 0) = 0 OR bp.CustomerTypeId = p_CustomerTypeId)
    ORDER BY bp.BusinessName, bp.BusinessPartnerId
    LIMIT v_Skip, v_Size;
END$$

-- The RM's view of a BM's filtered list (EmployeeId is the BM's id).
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_Filter_New_RM(IN p_BusinessPartnerId BIGINT,
    IN p_EmployeeId BIGINT, IN p_PageIndex INT, IN p_PageSize INT, IN p_BusinessPartnerName VARCHAR(200),
    IN p_PreferedDay VARCHAR(100), IN p_IsApprovedStatus INT, IN p_CustomerTypeId INT)
BEGIN
    CALL BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_Filter_New(p_BusinessPartnerId, p_EmployeeId, p_PageIndex, p_PageSize,
        p_BusinessPartnerName, p_PreferedDay, p_IsApprovedStatus, p_CustomerTypeId);
END$$

-- All the employee's active retailers, without paging.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get_All_List_4_App_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.BusinessName, bp.CustomerTypeName, bp.EmailId,
           bp.CityAreaName AS AreaName, bp.StateName
    FROM BusinessPartnerWithNames bp
    WHERE bp.EmployeeId = p_EmployeeId AND bp.Status = 1
    ORDER BY bp.BusinessName, bp.BusinessPartnerId;
END$$

-- The employee's active retailers to pick for a field visit, matching SearchText when it is set.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_4_FieldVisit(IN p_EmployeeId BIGINT, IN p_SearchText VARCHAR(200))
BEGIN
    SELECT bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.CustomerTypeName, bp.BusinessName, bp.Phone1,
           bp.IsApproved, bp.CustomerTypeId, bp.CityAreaName AS AreaName, bp.StateName
    FROM BusinessPartnerWithNames bp
    WHERE bp.EmployeeId = p_EmployeeId AND bp.Status = 1
      AND (IFNULL(p_SearchText, '') = '' OR CONCAT_WS(' ', bp.Code, bp.BusinessName, bp.FirstName, bp.LastName, bp.Phone1, bp.CityAreaName)
           LIKE CONCAT('%', p_SearchText, '%'))
    ORDER BY bp.BusinessName, bp.BusinessPartnerId;
END$$

-- BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_4_FieldVisit_By_RMZM: the active retailers of
-- the RM's or ZM's team (the employees below, at any depth) and his own, for a field visit.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get_List_4_App_By_EmployeeId_4_Fi_89ae3457(IN p_EmployeeId BIGINT, IN p_SearchText VARCHAR(200))
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId)
    SELECT bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.CustomerTypeName, bp.BusinessName, bp.Phone1,
           bp.IsApproved, bp.CustomerTypeId
    FROM BusinessPartnerWithNames bp
    JOIN team t ON t.EmployeeId = bp.EmployeeId
    WHERE bp.Status = 1
      AND (IFNULL(p_SearchText, '') = '' OR CONCAT_WS(' ', bp.Code, bp.BusinessName, bp.FirstName, bp.LastName, bp.Phone1, bp.CityAreaName)
           LIKE CONCAT('%', p_SearchText, '%'))
    ORDER BY bp.BusinessName, bp.BusinessPartnerId;
END$$

-- The BM's retailers waiting for the parent's approval.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get_Pending_List_4_App_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT bp.BusinessPartnerId, bp.FirstName, bp.LastName, bp.BusinessName, bp.CustomerTypeName, bp.CityAreaName AS AreaName
    FROM BusinessPartnerWithNames bp
    WHERE bp.EmployeeId = p_EmployeeId AND bp.Status = 1 AND bp.IsApproved = 0
    ORDER BY bp.BusinessPartnerId;
END$$

-- The parent's decision on a retailer: IsApproved 1 approved, 2 rejected, with the reason.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Update_ApprovalStatus_By_ParentEmployeeId(IN p_BusinessPartnerId BIGINT,
    IN p_IsApproved INT, IN p_Remark VARCHAR(500))
BEGIN
    UPDATE BusinessPartnerMaster SET IsApproved = p_IsApproved, ApprovalRemark = p_Remark, ApprovalDateTime = NOW()
    WHERE BusinessPartnerId = p_BusinessPartnerId;
END$$

CREATE OR REPLACE PROCEDURE BusinessPartner_EmployeeId_Get_By_BusinessPartnerId(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT EmployeeId FROM BusinessPartnerMaster WHERE BusinessPartnerId = p_BusinessPartnerId;
END$$

-- The target of the scheme that the retailer opted for (its slab, EligibilityCriteriaPrice, for the
-- year), what
-- is left of it after the retailer's orders of this year, the month's share (a twelfth) and what is
-- left of it after this month's orders, and that remainder spread over the weeks left in the month.
CREATE OR REPLACE PROCEDURE BusinessPartner_Target_remaining_year_month_weekwise(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT t.YearTarget, GREATEST(t.YearTarget - t.YearOrders, 0) AS RemainYearTarget, t.MonthTarget,
           GREATEST(t.MonthTarget - t.MonthOrders, 0) AS RemainMonthTarget,
           ROUND(GREATEST(t.MonthTarget - t.MonthOrders, 0) / CEIL((DAY(LAST_DAY(CURDATE())) - DAY(CURDATE()) + 1) / 7), 2) AS WeekTarget,
           t.SchemeId
    FROM (SELECT s.SchemeId, s.EligibilityCriteriaPrice AS YearTarget, ROUND(s.EligibilityCriteriaPrice / 12, 2) AS MonthTarget,
                 (SELECT IFNULL(SUM(o.TotalAmount), 0) FROM Orders o WHERE o.BusinessPartnerId = bp.BusinessPartnerId
                     AND YEAR(o.CreatedDateTime) = YEAR(CURDATE())) AS YearOrders,
                 (SELECT IFNULL(SUM(o.TotalAmount), 0) FROM Orders o WHERE o.BusinessPartnerId = bp.BusinessPartnerId
                     AND YEAR(o.CreatedDateTime) = YEAR(CURDATE()) AND MONTH(o.CreatedDateTime) = MONTH(CURDATE())) AS MonthOrders
          FROM BusinessPartnerMaster bp JOIN SchemeMaster s ON s.SchemeId = bp.SchemeId
          WHERE bp.BusinessPartnerId = p_BusinessPartnerId) t;
END$$

-- The areas of the employee's retailers (for the app's offline use).
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_AreaName_Get(IN p_EmployeeId BIGINT)
BEGIN
    SELECT DISTINCT ca.CityAreaName AS AreaName, bp.CityAreaId, c.CityName, bp.IsApproved, bp.EmployeeId
    FROM BusinessPartnerMaster bp
    JOIN CityAreaMaster ca ON ca.CityAreaId = bp.CityAreaId
    LEFT JOIN CityMaster c ON c.CityId = bp.CityId
    WHERE bp.EmployeeId = p_EmployeeId AND bp.Status = 1
    ORDER BY AreaName;
END$$

-- The areas of the retailers of the employee's team (the employees below him, at any depth).
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_AreaName_Get_By_ParentEmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId AND Level > 0)
    SELECT DISTINCT ca.CityAreaName AS AreaName, bp.CityAreaId, c.CityName, bp.IsApproved, bp.EmployeeId
    FROM BusinessPartnerMaster bp
    JOIN team t ON t.EmployeeId = bp.EmployeeId
    JOIN CityAreaMaster ca ON ca.CityAreaId = bp.CityAreaId
    LEFT JOIN CityMaster c ON c.CityId = bp.CityId
    WHERE bp.Status = 1
    ORDER BY AreaName;
END$$

-- The areas of the retailers kept in the headquarters of the employee's team (the employees below
-- him, at any depth), whoever keeps them there now.
CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_AreaName_Get_By_Parent_HeadQuater(IN p_EmployeeId BIGINT)
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId AND Level > 0)
    SELECT DISTINCT ca.CityAreaName AS AreaName, bp.CityAreaId AS AreaId, c.CityName, bp.IsApproved, bp.EmployeeId, e.HeadQuaterId
    FROM BusinessPartnerMaster bp
    JOIN EmployeeMaster e ON e.EmployeeId = bp.EmployeeId
    JOIN CityAreaMaster ca ON ca.CityAreaId = bp.CityAreaId
    LEFT JOIN CityMaster c ON c.CityId = bp.CityId
    WHERE bp.Status = 1 AND e.HeadQuaterId IN (SELECT HeadQuaterId FROM team)
    ORDER BY AreaName;
END$$

-- The distinct area names of the employee's retailers.
CREATE OR REPLACE PROCEDURE BusinessPartner_Get_Distinct_Area_EmployeeWise(IN p_EmployeeId BIGINT)
BEGIN
    SELECT DISTINCT ca.CityAreaName AS AreaName
    FROM BusinessPartnerMaster bp JOIN CityAreaMaster ca ON ca.CityAreaId = bp.CityAreaId
    WHERE bp.EmployeeId = p_EmployeeId AND bp.Status = 1
    ORDER BY AreaName;
END$$

-- The same for several employees: EmployeeId is their list as the caller writes it ('12','15').
CREATE OR REPLACE PROCEDURE BusinessPartner_Get_Distinct_Area_EmployeeWise_By_Parent(IN p_EmployeeId VARCHAR(4000))
BEGIN
    SELECT DISTINCT ca.CityAreaName AS AreaName
    FROM BusinessPartnerMaster bp JOIN CityAreaMaster ca ON ca.CityAreaId = bp.CityAreaId
    WHERE FIND_IN_SET(CONCAT('''', bp.EmployeeId, ''''), REPLACE(IFNULL(p_EmployeeId, ''), ' ', '')) > 0 AND bp.Status = 1
    ORDER BY AreaName;
END$$

DELIMITER ;
