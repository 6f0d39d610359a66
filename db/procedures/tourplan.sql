-- Tour plans of a BM: save, duplicate checks, lists, deletes, deviations, plans made during
-- a field visit, and the search of retailers and stockists to plan. See db/schema/tourplan.sql: the
-- employee of a v1 plan is TourPlan.EmployeeId, the employees of a v2 plan are in TourPlanEmployee;
-- "the employee's plans" below are both (TourPlan_Of_Employee). A line is a stockist (StockistMaster) when
-- IsStockist is set (the view TourPlanDetailParty joins a line to its retailer or stockist).
-- Lists of ids or area names that the C# quotes ('12','13') are matched as whole quoted items.
DELIMITER $$

-- 1 when the plan is the employee's: its v1 employee (TourPlan.EmployeeId) or linked to it (TourPlanEmployee).
CREATE OR REPLACE FUNCTION TourPlan_Of_Employee(p_TourPlanId BIGINT, p_EmployeeId BIGINT) RETURNS INT READS SQL DATA
RETURN EXISTS (SELECT 1 FROM TourPlan WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId)
    OR EXISTS (SELECT 1 FROM TourPlanEmployee WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId)$$

-- ---------------------------------------------------------------- saving a plan
-- A plan (a day) is saved, new when the id is 0; gives its id. The v1 app sends the employee, place
-- and customer type; the v2 app the type of plan (its employees are linked by TourPlan_Employee_Save_v2).
CREATE OR REPLACE PROCEDURE TourPlan_Save(IN p_TourPlanId BIGINT, IN p_TourPlanName VARCHAR(200), IN p_EmployeeId BIGINT,
    IN p_PreferredDay VARCHAR(20), IN p_TourPlanDate DATE, IN p_Remark VARCHAR(1000), IN p_StateId BIGINT, IN p_CityId BIGINT,
    IN p_CityAreaId BIGINT, IN p_CustomerTypeId INT, IN p_RMEmployeeId BIGINT, IN p_ZMEmployeeId BIGINT, IN p_TourPlanType INT,
    IN p_TerritoryMarketDetailId BIGINT, IN p_OtherFieldWorkId INT, IN p_OtherFieldWorkRemark VARCHAR(1000), IN p_WeekOfMonth INT)
BEGIN
    IF IFNULL(p_TourPlanId, 0) > 0 THEN
        UPDATE TourPlan SET TourPlanName = COALESCE(p_TourPlanName, TourPlanName), EmployeeId = COALESCE(p_EmployeeId, EmployeeId),
               PreferredDay = COALESCE(p_PreferredDay, PreferredDay), TourPlanDate = COALESCE(p_TourPlanDate, TourPlanDate),
               WeekOfMonth = COALESCE(p_WeekOfMonth, WeekOfMonth), Remark = COALESCE(p_Remark, Remark),
               StateId = COALESCE(p_StateId, StateId), CityId = COALESCE(p_CityId, CityId), CityAreaId = COALESCE(p_CityAreaId, CityAreaId),
               CustomerTypeId = COALESCE(p_CustomerTypeId, CustomerTypeId),
               RMEmployeeId = IF(IFNULL(p_RMEmployeeId, 0) > 0, p_RMEmployeeId, RMEmployeeId),
               ZMEmployeeId = IF(IFNULL(p_ZMEmployeeId, 0) > 0, p_ZMEmployeeId, ZMEmployeeId),
               TourPlanType = COALESCE(p_TourPlanType, TourPlanType), TerritoryMarketDetailId = COALESCE(p_TerritoryMarketDetailId, TerritoryMarketDetailId),
               OtherFieldWorkId = COALESCE(p_OtherFieldWorkId, OtherFieldWorkId), OtherFieldWorkRemark = COALESCE(p_OtherFieldWorkRemark, OtherFieldWorkRemark)
        WHERE TourPlanId = p_TourPlanId;
        SELECT TourPlanId FROM TourPlan WHERE TourPlanId = p_TourPlanId;
    ELSE
        INSERT INTO TourPlan (TourPlanName, EmployeeId, PreferredDay, TourPlanDate, WeekOfMonth, Remark, StateId, CityId, CityAreaId,
                              CustomerTypeId, RMEmployeeId, ZMEmployeeId, TourPlanType, TerritoryMarketDetailId, OtherFieldWorkId, OtherFieldWorkRemark)
        VALUES (p_TourPlanName, p_EmployeeId, p_PreferredDay, p_TourPlanDate, p_WeekOfMonth, p_Remark, p_StateId, p_CityId, p_CityAreaId,
                p_CustomerTypeId, p_RMEmployeeId, p_ZMEmployeeId, IFNULL(p_TourPlanType, 0), p_TerritoryMarketDetailId, p_OtherFieldWorkId,
                p_OtherFieldWorkRemark);
        SELECT LAST_INSERT_ID() AS TourPlanId;
    END IF;
END$$

-- v1: a retailer's line of a plan (kept once per retailer), with its status and the RM/ZM who join it.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Save(IN p_TourPlanId BIGINT, IN p_BusinessPartnerId BIGINT, IN p_IsApproved INT,
    IN p_RMEmployeeId BIGINT, IN p_ZMEmployeeId BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM TourPlanDetail WHERE TourPlanId = p_TourPlanId AND BusinessPartnerId = p_BusinessPartnerId AND IsStockist = 0) THEN
        UPDATE TourPlanDetail SET IsApproved = IFNULL(p_IsApproved, 0),
               RMEmployeeId = IF(IFNULL(p_RMEmployeeId, 0) > 0, p_RMEmployeeId, RMEmployeeId),
               ZMEmployeeId = IF(IFNULL(p_ZMEmployeeId, 0) > 0, p_ZMEmployeeId, ZMEmployeeId)
        WHERE TourPlanId = p_TourPlanId AND BusinessPartnerId = p_BusinessPartnerId AND IsStockist = 0;
    ELSE
        INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId, CustomerTypeId, IsStockist, IsApproved, RMEmployeeId, ZMEmployeeId)
        SELECT p_TourPlanId, p_BusinessPartnerId, bp.CustomerTypeId, 0, IFNULL(p_IsApproved, 0), p_RMEmployeeId, p_ZMEmployeeId
        FROM BusinessPartnerMaster bp WHERE bp.BusinessPartnerId = p_BusinessPartnerId;
    END IF;
END$$

-- v2: the line of a plan for a retailer or stockist (kept once each); gives its id.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Save_v2(IN p_TourPlanId BIGINT, IN p_BusinessPartnerId BIGINT, IN p_CustomerTypeId INT,
    IN p_IsStockist TINYINT(1))
BEGIN
    DECLARE v_TourPlanDetailId BIGINT;
    SET v_TourPlanDetailId = (SELECT TourPlanDetailId FROM TourPlanDetail
                              WHERE TourPlanId = p_TourPlanId AND BusinessPartnerId = p_BusinessPartnerId AND IsStockist = IFNULL(p_IsStockist, 0)
                              ORDER BY TourPlanDetailId LIMIT 1);
    IF v_TourPlanDetailId IS NULL THEN
        INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId, CustomerTypeId, IsStockist)
        VALUES (p_TourPlanId, p_BusinessPartnerId,
                COALESCE(p_CustomerTypeId, IF(IFNULL(p_IsStockist, 0) = 1, 2,
                         (SELECT CustomerTypeId FROM BusinessPartnerMaster WHERE BusinessPartnerId = p_BusinessPartnerId))),
                IFNULL(p_IsStockist, 0));
        SET v_TourPlanDetailId = LAST_INSERT_ID();
    END IF;
    SELECT v_TourPlanDetailId AS TourPlanDetailId;
END$$

-- v2: an employee is linked to a plan; saving it again sets it back to pending approval.
CREATE OR REPLACE PROCEDURE TourPlan_Employee_Save_v2(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT, IN p_Remark VARCHAR(1000))
BEGIN
    INSERT INTO TourPlanEmployee (TourPlanId, EmployeeId, IsApproved, Remark)
    SELECT TourPlanId, p_EmployeeId, 0, p_Remark FROM TourPlan WHERE TourPlanId = p_TourPlanId
    ON DUPLICATE KEY UPDATE IsApproved = 0, Remark = COALESCE(p_Remark, TourPlanEmployee.Remark), ApprovedParentId = NULL, ApprovalDateTime = NULL;
END$$

-- v2: an employee is linked to a line of a plan, with the employee's status of it.
CREATE OR REPLACE PROCEDURE TourPlan_Details_Employee_Save_v2(IN p_TourPlanDetailId BIGINT, IN p_EmployeeId BIGINT, IN p_IsApproved INT,
    IN p_TourPlanId BIGINT)
BEGIN
    INSERT INTO TourPlanDetailEmployee (TourPlanDetailId, TourPlanId, EmployeeId, IsApproved)
    SELECT d.TourPlanDetailId, d.TourPlanId, p_EmployeeId, IFNULL(p_IsApproved, 0) FROM TourPlanDetail d WHERE d.TourPlanDetailId = p_TourPlanDetailId
    ON DUPLICATE KEY UPDATE IsApproved = IFNULL(p_IsApproved, 0);
END$$

-- v2: after a save, the employee's links to lines of the plan that are no longer there go.
CREATE OR REPLACE PROCEDURE TourPlan_Details_Employee_Delete_v2(IN p_EmployeeId BIGINT, IN p_TourPlanId BIGINT)
BEGIN
    DELETE de FROM TourPlanDetailEmployee de
    LEFT JOIN TourPlanDetail d ON d.TourPlanDetailId = de.TourPlanDetailId AND d.TourPlanId = de.TourPlanId
    WHERE de.EmployeeId = p_EmployeeId AND de.TourPlanId = p_TourPlanId AND d.TourPlanDetailId IS NULL;
END$$

-- The lines of a plan go (before they are saved again).
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Delete_By_TourPlanId(IN p_TourPlanId BIGINT)
BEGIN
    DELETE FROM TourPlanDetailEmployee
    WHERE TourPlanDetailId IN (SELECT TourPlanDetailId FROM TourPlanDetail WHERE TourPlanId = p_TourPlanId);
    DELETE FROM TourPlanDetail WHERE TourPlanId = p_TourPlanId;
END$$

-- v2: a rejected plan of the employee (and its rejected lines) goes back to pending; gives its id.
CREATE OR REPLACE PROCEDURE TourPlan_Employee_Update_Rejected_Status_V2(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    UPDATE TourPlanEmployee SET IsApproved = 0, ApprovalDateTime = NULL
    WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId AND IsApproved = 2;
    UPDATE TourPlanDetailEmployee SET IsApproved = 0 WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId AND IsApproved = 2;
    UPDATE TourPlan SET IsApproved = 0, ApprovalDateTime = NULL WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId AND IsApproved = 2;
    SELECT TourPlanId FROM TourPlan WHERE TourPlanId = p_TourPlanId;
END$$

-- A plan goes with its lines and their employees (v1 and v2 alike).
CREATE OR REPLACE PROCEDURE TourPlan_Delete_By_TourPlanId(IN p_TourPlanId BIGINT)
BEGIN
    DELETE FROM TourPlanDetailEmployee WHERE TourPlanId = p_TourPlanId;
    DELETE FROM TourPlanDetail WHERE TourPlanId = p_TourPlanId;
    DELETE FROM TourPlanEmployee WHERE TourPlanId = p_TourPlanId;
    DELETE FROM TourPlan WHERE TourPlanId = p_TourPlanId;
END$$

CREATE OR REPLACE PROCEDURE TourPlan_Delete_By_TourPlanId_v2(IN p_TourPlanId BIGINT)
BEGIN
    CALL TourPlan_Delete_By_TourPlanId(p_TourPlanId);
END$$

-- ---------------------------------------------------------------- duplicates and the plan of a day
-- v1: how many other plans the employee has on the day.
CREATE OR REPLACE PROCEDURE TourPlan_CheckDuplicate(IN p_TourPlanId BIGINT, IN p_TourPlanName VARCHAR(200), IN p_EmployeeId BIGINT,
    IN p_PreferredDay VARCHAR(20), IN p_TourPlanDate DATE)
BEGIN
    SELECT COUNT(*) AS TourPlanCount FROM TourPlan tp
    WHERE tp.TourPlanDate = p_TourPlanDate AND tp.TourPlanId <> IFNULL(p_TourPlanId, 0)
      AND TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId);
END$$

-- v2: the id of another plan that the employee has on the day (0: none).
CREATE OR REPLACE PROCEDURE TourPlan_CheckDuplicate_v2(IN p_TourPlanId BIGINT, IN p_TourPlanName VARCHAR(200), IN p_EmployeeId BIGINT,
    IN p_PreferredDay VARCHAR(20), IN p_TourPlanDate DATE)
BEGIN
    SELECT IFNULL(MIN(tp.TourPlanId), 0) AS TourPlanId FROM TourPlan tp
    WHERE tp.TourPlanDate = p_TourPlanDate AND tp.TourPlanId <> IFNULL(p_TourPlanId, 0)
      AND TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId);
END$$

-- The employee's plan of the day (none: no row), for a deviation.
CREATE OR REPLACE PROCEDURE TourPlan_Exists_4_Deviation(IN p_EmployeeId BIGINT, IN p_TourPlanDate DATE)
BEGIN
    SELECT tp.TourPlanId FROM TourPlan tp
    WHERE tp.TourPlanDate = p_TourPlanDate
      AND TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId)
    ORDER BY tp.TourPlanId LIMIT 1;
END$$

CREATE OR REPLACE PROCEDURE TourPlan_Exists_4_Deviation_new(IN p_EmployeeId BIGINT, IN p_TourPlanDate DATE)
BEGIN
    CALL TourPlan_Exists_4_Deviation(p_EmployeeId, p_TourPlanDate);
END$$

-- The employee's plan of a day given as dd/MM/yyyy.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_Date_And_EmployeeId_new(IN p_TourPlanDate VARCHAR(20), IN p_EmployeeId BIGINT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate, tp.TourPlanType FROM TourPlan tp
    WHERE tp.TourPlanDate = STR_TO_DATE(p_TourPlanDate, '%d/%m/%Y')
      AND TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId)
    ORDER BY tp.TourPlanId LIMIT 1;
END$$

-- The id of a BM's plan of the day (none: no row).
CREATE OR REPLACE PROCEDURE TourPlan_Get_TourPlanId_By_TourPlanDate(IN p_EmployeeId BIGINT, IN p_TourPlanDate DATE)
BEGIN
    CALL TourPlan_Exists_4_Deviation(p_EmployeeId, p_TourPlanDate);
END$$

-- The other work (leave, meeting, ...) that the employee's plan of the day is, if it is one.
CREATE OR REPLACE PROCEDURE TourPlan_Get_4_OtherFieldWork_By_TPD_EmployeeId(IN p_TourPlanDate DATE, IN p_EmployeeId BIGINT)
BEGIN
    SELECT o.OtherFieldWorkName, tp.TourPlanId FROM TourPlan tp
    JOIN OtherFieldWork o ON o.OtherFieldWorkId = tp.OtherFieldWorkId
    WHERE tp.TourPlanDate = p_TourPlanDate AND tp.TourPlanType = 1
      AND TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId);
END$$

-- How many plans of other work the employee has on the day.
CREATE OR REPLACE PROCEDURE TourPlan_Get_4_OtherFieldWork_By_TPD_EmployeeId_4_Attendence(IN p_TourPlanDay INT, IN p_TourPlanMonth INT,
    IN p_TourPlanYear INT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT COUNT(*) AS OtherFieldWorkCount FROM TourPlan tp
    WHERE DAY(tp.TourPlanDate) = p_TourPlanDay AND MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear
      AND tp.TourPlanType = 1
      AND TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId);
END$$

-- ---------------------------------------------------------------- lists and a plan
-- v1: the employee's plans of a month.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_EmployeeId_4_App(IN p_EmployeeId BIGINT, IN p_iMonth INT, IN p_iYear INT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.PreferredDay, tp.TourPlanDate, tp.WeekOfMonth,
           (SELECT COUNT(*) FROM TourPlanDetail d WHERE d.TourPlanId = tp.TourPlanId) AS BPCount,
           COALESCE(te.IsApproved, tp.IsApproved) AS IsApproved, st.StateName, ci.CityName
    FROM TourPlan tp
    LEFT JOIN TourPlanEmployee te ON te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_EmployeeId
    LEFT JOIN StateMaster st ON st.StateId = tp.StateId
    LEFT JOIN CityMaster ci ON ci.CityId = tp.CityId
    WHERE (tp.EmployeeId = p_EmployeeId OR te.TourPlanEmployeeId IS NOT NULL)
      AND MONTH(tp.TourPlanDate) = p_iMonth AND YEAR(tp.TourPlanDate) = p_iYear
    ORDER BY tp.TourPlanDate;
END$$

-- v2: the employee's plans of a month, with the employee's status, the approver's remark and the
-- number of the employee's lines.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_EmployeeId_4_App_v2_news(IN p_EmployeeId BIGINT, IN p_iMonth INT, IN p_iYear INT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.PreferredDay, tp.TourPlanDate, tp.WeekOfMonth, tp.TourPlanType, o.OtherFieldWorkName,
           COALESCE(te.CreatedDateTime, tp.CreatedDateTime) AS CreatedDateTime,
           IF(te.TourPlanEmployeeId IS NULL,
              (SELECT COUNT(*) FROM TourPlanDetail d WHERE d.TourPlanId = tp.TourPlanId),
              (SELECT COUNT(*) FROM TourPlanDetailEmployee de WHERE de.TourPlanId = tp.TourPlanId AND de.EmployeeId = p_EmployeeId)) AS BusinessPartnerCount,
           COALESCE(te.IsApproved, tp.IsApproved) AS IsApproved, IFNULL(COALESCE(te.Remark, tp.Remark), '') AS Remark
    FROM TourPlan tp
    LEFT JOIN TourPlanEmployee te ON te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_EmployeeId
    LEFT JOIN OtherFieldWork o ON o.OtherFieldWorkId = tp.OtherFieldWorkId
    WHERE (tp.EmployeeId = p_EmployeeId OR te.TourPlanEmployeeId IS NOT NULL)
      AND MONTH(tp.TourPlanDate) = p_iMonth AND YEAR(tp.TourPlanDate) = p_iYear
    ORDER BY tp.TourPlanDate;
END$$

-- v1: a plan.
CREATE OR REPLACE PROCEDURE TourPlan_Get_by_TourPlanId_4_APP(IN p_TourPlanId BIGINT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.EmployeeId, tp.PreferredDay, tp.TourPlanDate, tp.WeekOfMonth, tp.Remark,
           tp.StateId, st.StateName, tp.CityId, ci.CityName, tp.CityAreaId, ca.CityAreaName, tp.CustomerTypeId, ct.CustomerTypeName,
           tp.IsApproved, tp.ApprovalDateTime
    FROM TourPlan tp
    LEFT JOIN StateMaster st ON st.StateId = tp.StateId
    LEFT JOIN CityMaster ci ON ci.CityId = tp.CityId
    LEFT JOIN CityAreaMaster ca ON ca.CityAreaId = tp.CityAreaId
    LEFT JOIN CustomerTypeMaster ct ON ct.CustomerTypeId = tp.CustomerTypeId
    WHERE tp.TourPlanId = p_TourPlanId;
END$$

-- v1: the employee's plan of a day.
CREATE OR REPLACE PROCEDURE TourPlan_Get_by_TourPlanDate_4_APP(IN p_TourPlanDate DATE, IN p_EmployeeId BIGINT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.EmployeeId, tp.PreferredDay, tp.TourPlanDate, tp.WeekOfMonth, tp.Remark,
           tp.StateId, st.StateName, tp.CityId, ci.CityName, tp.CityAreaId, ca.CityAreaName, tp.CustomerTypeId, ct.CustomerTypeName,
           COALESCE(te.IsApproved, tp.IsApproved) AS IsApproved, COALESCE(te.ApprovalDateTime, tp.ApprovalDateTime) AS ApprovalDateTime
    FROM TourPlan tp
    LEFT JOIN TourPlanEmployee te ON te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_EmployeeId
    LEFT JOIN StateMaster st ON st.StateId = tp.StateId
    LEFT JOIN CityMaster ci ON ci.CityId = tp.CityId
    LEFT JOIN CityAreaMaster ca ON ca.CityAreaId = tp.CityAreaId
    LEFT JOIN CustomerTypeMaster ct ON ct.CustomerTypeId = tp.CustomerTypeId
    WHERE tp.TourPlanDate = p_TourPlanDate AND (tp.EmployeeId = p_EmployeeId OR te.TourPlanEmployeeId IS NOT NULL)
    ORDER BY tp.TourPlanId LIMIT 1;
END$$

-- v2: the employee's plan of a day.
CREATE OR REPLACE PROCEDURE TourPlan_Get_by_TourPlanDate_4_APP_v2(IN p_TourPlanDate DATE, IN p_EmployeeId BIGINT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate, tp.TourPlanType, COALESCE(te.IsApproved, tp.IsApproved) AS IsApproved
    FROM TourPlan tp
    LEFT JOIN TourPlanEmployee te ON te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_EmployeeId
    WHERE tp.TourPlanDate = p_TourPlanDate AND (tp.EmployeeId = p_EmployeeId OR te.TourPlanEmployeeId IS NOT NULL)
    ORDER BY tp.TourPlanId LIMIT 1;
END$$

-- v2: a plan, with the employee's status and the approver's remark.
CREATE OR REPLACE PROCEDURE TourPlan_Get_by_TourPlanId_4_APP_v2_New(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.PreferredDay, tp.TourPlanDate, tp.WeekOfMonth, tp.TourPlanType,
           tp.TerritoryMarketDetailId, m.TerritoryMarketName, tp.OtherFieldWorkId, o.OtherFieldWorkName, tp.OtherFieldWorkRemark,
           COALESCE(te.IsApproved, tp.IsApproved) AS IsApproved, COALESCE(te.Remark, tp.Remark) AS Remark
    FROM TourPlan tp
    LEFT JOIN TourPlanEmployee te ON te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_EmployeeId
    LEFT JOIN TerritoryMarketDetail m ON m.TerritoryMarketDetailId = tp.TerritoryMarketDetailId
    LEFT JOIN OtherFieldWork o ON o.OtherFieldWorkId = tp.OtherFieldWorkId
    WHERE tp.TourPlanId = p_TourPlanId;
END$$

-- ---------------------------------------------------------------- the lines of a plan
-- v1: the lines of a plan, to edit it.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_by_TourPlanId_4_APP_4_Edit(IN p_TourPlanId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.TourPlanId, d.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.BusinessName,
           bp.CustomerTypeId, bp.CustomerTypeName, bp.BestDaytoVisit, d.IsApproved, bp.CityAreaName AS AreaName, bp.StateName
    FROM TourPlanDetail d JOIN BusinessPartnerWithNames bp ON bp.BusinessPartnerId = d.BusinessPartnerId
    WHERE d.TourPlanId = p_TourPlanId AND d.IsStockist = 0
    ORDER BY d.TourPlanDetailId;
END$$

-- v1: the lines of a plan, to visit them.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_by_TourPlanId_4_APP(IN p_TourPlanId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.TourPlanId, d.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.BusinessName,
           bp.CustomerTypeId, bp.CustomerTypeName, bp.IsApproved AS BPIsApproved, d.IsApproved, bp.Latitude, bp.Longitude,
           bp.Phone1 AS Mobile, bp.CityAreaName AS AreaName, bp.StateName, d.VisitStatus, d.IsMeetingFinished
    FROM TourPlanDetail d JOIN BusinessPartnerWithNames bp ON bp.BusinessPartnerId = d.BusinessPartnerId
    WHERE d.TourPlanId = p_TourPlanId AND d.IsStockist = 0
    ORDER BY d.TourPlanDetailId;
END$$

-- v2: the employee's lines of a plan (retailers and stockists), with the employee's status of each.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_by_TourPlanId_4_APP_4_Edit_BM(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.TourPlanId, d.BusinessPartnerId, d.Code, d.FirstName, d.LastName, d.BusinessName, d.CustomerTypeId,
           d.CustomerTypeName, d.IsStockist, de.IsApproved, d.AreaName, d.StateName
    FROM TourPlanDetailParty d
    JOIN TourPlanDetailEmployee de ON de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_EmployeeId
    WHERE d.TourPlanId = p_TourPlanId
    ORDER BY d.TourPlanDetailId;
END$$

-- v2: the employee's lines of a plan, to visit them.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_by_TourPlanId_4_APP_v2_BM_NEW(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.TourPlanId, d.BusinessPartnerId, d.Code, d.FirstName, d.LastName, d.BusinessName,
           d.CustomerTypeId AS CustomerType, d.BPIsApproved, d.Latitude, d.Longitude, d.Mobile, d.CustomerTypeName,
           GREATEST(d.IsMeetingFinished, de.IsMeetingFinished) AS IsMeetingFinished, d.AreaName, d.StateName, de.IsApproved
    FROM TourPlanDetailParty d
    JOIN TourPlanDetailEmployee de ON de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_EmployeeId
    WHERE d.TourPlanId = p_TourPlanId
    ORDER BY d.TourPlanDetailId;
END$$

-- 1 when every line of the employee in the plan has its meeting finished, else 0.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_Meeting_N_TourPlan_Count(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT IF(COUNT(*) > 0 AND SUM(GREATEST(d.IsMeetingFinished, de.IsMeetingFinished) = 1) = COUNT(*), 1, 0) AS AllMeetingFinished
    FROM TourPlanDetail d
    JOIN TourPlanDetailEmployee de ON de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_EmployeeId
    WHERE d.TourPlanId = p_TourPlanId;
END$$

-- 1 when the employee has claimed the expense of the plan, else 0.
CREATE OR REPLACE PROCEDURE Claim_Detail_Get_By_TourPlanID(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT IF(EXISTS (SELECT 1 FROM TourPlanExpense x WHERE x.TourPlanId = p_TourPlanId AND x.EmployeeId = p_EmployeeId AND x.IsClaimed = 1), 1, 0) AS IsClaim;
END$$

-- An expense must be claimed within 3 days of the visits: RecordFound 0 and the date of the oldest
-- plan of the employee, older than that, with a finished meeting and no claim; else RecordFound 1.
CREATE OR REPLACE PROCEDURE Check_FieldExpenseClaim_Post_3_Days(IN p_EmployeeId BIGINT)
BEGIN
    DECLARE v_DateFor DATE;
    SET v_DateFor = (SELECT MIN(tp.TourPlanDate) FROM TourPlan tp
                     WHERE tp.TourPlanDate < CURDATE() - INTERVAL 3 DAY
                       AND TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId)
                       AND EXISTS (SELECT 1 FROM TourPlanDetail d LEFT JOIN TourPlanDetailEmployee de ON de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_EmployeeId
                                   WHERE d.TourPlanId = tp.TourPlanId AND GREATEST(d.IsMeetingFinished, IFNULL(de.IsMeetingFinished, 0)) = 1)
                       AND NOT EXISTS (SELECT 1 FROM TourPlanExpense x WHERE x.TourPlanId = tp.TourPlanId AND x.EmployeeId = p_EmployeeId AND x.IsClaimed = 1));
    SELECT IF(v_DateFor IS NULL, 1, 0) AS RecordFound, v_DateFor AS DateFor;
END$$

-- ---------------------------------------------------------------- deviations and field visits
-- The retailer of a line.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_BusinessPartnerId_By_TourPlanDetailId(IN p_TourPlanDetailId BIGINT)
BEGIN
    SELECT BusinessPartnerId FROM TourPlanDetail WHERE TourPlanDetailId = p_TourPlanDetailId;
END$$

CREATE OR REPLACE PROCEDURE BusinessPartnerMaster_Get_CustomerTypeId_By_BusinessPartnerId(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT CustomerTypeId FROM BusinessPartnerMaster WHERE BusinessPartnerId = p_BusinessPartnerId;
END$$

-- v2: what a deviation copies of a line: its retailer or stockist and the type of its plan.
CREATE OR REPLACE PROCEDURE TourPlan_Get_Details_4_Deviation(IN p_TourPlanDetailId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.BusinessPartnerId, COALESCE(d.CustomerTypeId, bp.CustomerTypeId, 1) AS CustomerTypeId, d.IsStockist,
           tp.TourPlanType, IFNULL(tp.TerritoryMarketDetailId, 0) AS TerritoryMarketDetailId
    FROM TourPlanDetail d
    JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    LEFT JOIN BusinessPartnerMaster bp ON d.IsStockist = 0 AND bp.BusinessPartnerId = d.BusinessPartnerId
    WHERE d.TourPlanDetailId = p_TourPlanDetailId;
END$$

-- The RMs and ZMs with a share in a BM's plan: linked to the plan itself, or with a plan of their own
-- whose lines join its lines.
CREATE OR REPLACE PROCEDURE TourPlan_Get_Distinct_Tourplan_4_JointFieldWork_RMZM(IN p_TourPlanId BIGINT)
BEGIN
    SELECT te.TourPlanId, te.EmployeeId FROM TourPlanEmployee te
    JOIN EmployeeMaster e ON e.EmployeeId = te.EmployeeId AND e.DesignationId IN (2, 3)
    WHERE te.TourPlanId = p_TourPlanId
    UNION
    SELECT DISTINCT rd.TourPlanId, te.EmployeeId FROM TourPlanDetail bd
    JOIN TourPlanDetail rd ON rd.JointTourPlanDetailId = bd.TourPlanDetailId AND rd.TourPlanId <> bd.TourPlanId
    JOIN TourPlanEmployee te ON te.TourPlanId = rd.TourPlanId
    WHERE bd.TourPlanId = p_TourPlanId;
END$$

-- A retailer that the BM adds during a visit is added, approved, for an RM or ZM who shares the plan:
-- to the BM's line itself, or as a line of the RM's or ZM's own plan joining the BM's line.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Save_4_JointField_Work_During_FieldVisit(IN p_TourPlanId BIGINT, IN p_BusinessPartnerId BIGINT,
    IN p_CustomerTypeId INT, IN p_IsStockist TINYINT(1), IN p_TourPlanDetailId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    DECLARE v_TourPlanDetailId BIGINT;
    SET v_TourPlanDetailId = (SELECT TourPlanDetailId FROM TourPlanDetail
                              WHERE TourPlanId = p_TourPlanId
                                AND (TourPlanDetailId = p_TourPlanDetailId OR JointTourPlanDetailId = p_TourPlanDetailId
                                     OR (BusinessPartnerId = p_BusinessPartnerId AND IsStockist = IFNULL(p_IsStockist, 0)))
                              ORDER BY TourPlanDetailId = p_TourPlanDetailId DESC, TourPlanDetailId LIMIT 1);
    IF v_TourPlanDetailId IS NULL THEN
        INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId, CustomerTypeId, IsStockist, JointTourPlanDetailId)
        VALUES (p_TourPlanId, p_BusinessPartnerId, p_CustomerTypeId, IFNULL(p_IsStockist, 0), p_TourPlanDetailId);
        SET v_TourPlanDetailId = LAST_INSERT_ID();
    END IF;
    INSERT INTO TourPlanDetailEmployee (TourPlanDetailId, TourPlanId, EmployeeId, IsApproved)
    VALUES (v_TourPlanDetailId, p_TourPlanId, p_EmployeeId, 1)
    ON DUPLICATE KEY UPDATE IsApproved = 1;
END$$

-- ---------------------------------------------------------------- retailers and stockists to plan
-- 1 when a retailer (its customer type, best days to visit and area) matches a search of the retailers
-- to plan: of the customer type asked (0: all), for the day asked (or with no best day set) and in the
-- areas named (a comma list; empty: all).
CREATE OR REPLACE FUNCTION TourPlan_Search_Matches(p_CustomerTypeId INT, p_BestDaytoVisit VARCHAR(100), p_CityAreaName VARCHAR(100),
    p_CustomerType INT, p_Day VARCHAR(100), p_AreaName VARCHAR(4000)) RETURNS INT DETERMINISTIC
RETURN (IFNULL(p_CustomerType, 0) = 0 OR p_CustomerTypeId = p_CustomerType)
   AND (IFNULL(p_Day, '') = '' OR IFNULL(p_BestDaytoVisit, '') = '' OR FIND_IN_SET(p_Day, REPLACE(p_BestDaytoVisit, ' ', '')) > 0)
   AND (IFNULL(p_AreaName, '') = '' OR FIND_IN_SET(p_CityAreaName, p_AreaName) > 0)$$

-- The retailers kept by the employee: of a customer type (0: all), for the day (or with no best day
-- set) and in the areas named (a comma list; empty: all); as for a list of one BM (..._4_RMZM below).
CREATE OR REPLACE PROCEDURE TourPlan_Search_BusinessPartner(IN p_EmployeeId BIGINT, IN p_CustomerType INT, IN p_BestDaytoVisit VARCHAR(100),
    IN p_AreaName VARCHAR(4000))
BEGIN
    CALL TourPlan_Search_BusinessPartner_4_RMZM(CONCAT('''', p_EmployeeId, ''''), p_CustomerType, p_BestDaytoVisit, p_AreaName);
END$$

-- The same for the retailers kept by the employee's team (the employee and all below).
CREATE OR REPLACE PROCEDURE TourPlan_Search_BusinessPartner_By_Parent(IN p_EmployeeId BIGINT, IN p_CustomerType INT,
    IN p_BestDaytoVisit VARCHAR(100), IN p_AreaName VARCHAR(4000))
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId)
    SELECT bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.BusinessName, bp.CustomerTypeId, bp.CustomerTypeName,
           bp.BestDaytoVisit, bp.IsApproved, bp.CityAreaName AS AreaName, bp.StateName, bp.EmployeeId AS BMId
    FROM BusinessPartnerWithNames bp
    WHERE bp.EmployeeId IN (SELECT EmployeeId FROM team) AND bp.Status = 1
      AND TourPlan_Search_Matches(bp.CustomerTypeId, bp.BestDaytoVisit, bp.CityAreaName, p_CustomerType, p_BestDaytoVisit, p_AreaName)
    ORDER BY bp.BusinessName;
END$$

-- The same for the retailers kept by anyone in the headquarters of the employee's team.
CREATE OR REPLACE PROCEDURE TourPlan_Search_BusinessPartner_By_Parent_HeadQuater(IN p_EmployeeId BIGINT, IN p_CustomerType INT,
    IN p_BestDaytoVisit VARCHAR(100), IN p_AreaName VARCHAR(4000))
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId)
    SELECT bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.BusinessName, bp.CustomerTypeId, bp.CustomerTypeName,
           bp.BestDaytoVisit, bp.IsApproved, bp.CityAreaName AS AreaName, bp.StateName, bp.EmployeeId AS BMId
    FROM BusinessPartnerWithNames bp
    JOIN EmployeeMaster k ON k.EmployeeId = bp.EmployeeId
    WHERE k.HeadQuaterId IN (SELECT HeadQuaterId FROM team) AND bp.Status = 1
      AND TourPlan_Search_Matches(bp.CustomerTypeId, bp.BestDaytoVisit, bp.CityAreaName, p_CustomerType, p_BestDaytoVisit, p_AreaName)
    ORDER BY bp.BusinessName;
END$$

-- The same for the retailers kept by the BMs listed ('12','13'), with the BM of each.
CREATE OR REPLACE PROCEDURE TourPlan_Search_BusinessPartner_4_RMZM(IN p_EmployeeId VARCHAR(4000), IN p_CustomerType INT,
    IN p_BestDaytoVisit VARCHAR(100), IN p_AreaName VARCHAR(4000))
BEGIN
    SELECT bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.BusinessName, bp.CustomerTypeId, bp.CustomerTypeName,
           bp.BestDaytoVisit, bp.IsApproved, bp.CityAreaName AS AreaName, bp.StateName, bp.EmployeeId AS BMId
    FROM BusinessPartnerWithNames bp
    WHERE LOCATE(CONCAT(',''', bp.EmployeeId, ''','), CONCAT(',', REPLACE(p_EmployeeId, ' ', ''), ',')) > 0 AND bp.Status = 1
      AND TourPlan_Search_Matches(bp.CustomerTypeId, bp.BestDaytoVisit, bp.CityAreaName, p_CustomerType, p_BestDaytoVisit, p_AreaName)
    ORDER BY bp.BusinessName;
END$$

-- The retailers kept by the employee in the areas listed ('Area 1','Area 2'; empty: all): as for a list
-- of one BM (..._By_Parent below).
CREATE OR REPLACE PROCEDURE TourPlan_Search_BusinessPartner_By_Area(IN p_EmployeeId BIGINT, IN p_AreaName VARCHAR(4000))
BEGIN
    CALL TourPlan_Search_BusinessPartner_By_Area_By_Parent(CONCAT('''', p_EmployeeId, ''''), p_AreaName);
END$$

-- The same for the BMs listed ('12','13'), with the BM of each.
CREATE OR REPLACE PROCEDURE TourPlan_Search_BusinessPartner_By_Area_By_Parent(IN p_BMEmployeeIds VARCHAR(4000), IN p_AreaName VARCHAR(4000))
BEGIN
    SELECT bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.BusinessName, bp.CustomerTypeId, bp.CustomerTypeName,
           bp.IsApproved, bp.CityAreaName AS AreaName, bp.StateName, bp.EmployeeId AS BMId
    FROM BusinessPartnerWithNames bp
    WHERE LOCATE(CONCAT(',''', bp.EmployeeId, ''','), CONCAT(',', REPLACE(p_BMEmployeeIds, ' ', ''), ',')) > 0 AND bp.Status = 1
      AND (IFNULL(p_AreaName, '') = ''
           OR LOCATE(CONCAT(',''', REPLACE(bp.CityAreaName, '''', ''''''), ''','), CONCAT(',', p_AreaName, ',')) > 0)
    ORDER BY bp.BusinessName;
END$$

-- The retailers and stockists of a market (beat), with the employee who keeps the market.
CREATE OR REPLACE PROCEDURE TerritoryMarketBusinessPartner_Get(IN p_TerritoryMarketDetailId BIGINT)
BEGIN
    SELECT mb.BusinessPartnerId, IF(mb.IsStockist = 1, s.StockistCode, bp.Code) AS Code,
           IF(mb.IsStockist = 1, s.StockistName, bp.FirstName) AS FirstName, IF(mb.IsStockist = 1, '', bp.LastName) AS LastName,
           IF(mb.IsStockist = 1, s.StockistName, bp.BusinessName) AS BusinessName,
           IF(mb.IsStockist = 1, 2, COALESCE(mb.CustomerTypeId, bp.CustomerTypeId)) AS CustomerTypeId, ct.CustomerTypeName, mb.IsStockist,
           IF(mb.IsStockist = 1, 1, bp.IsApproved) AS IsApproved, ca.CityAreaName AS AreaName, st.StateName, m.EmployeeId AS BMId
    FROM TerritoryMarketBusinessPartner mb
    JOIN TerritoryMarketDetail m ON m.TerritoryMarketDetailId = mb.TerritoryMarketDetailId
    LEFT JOIN BusinessPartnerMaster bp ON mb.IsStockist = 0 AND bp.BusinessPartnerId = mb.BusinessPartnerId
    LEFT JOIN StockistMaster s ON mb.IsStockist = 1 AND s.StockistId = mb.BusinessPartnerId
    LEFT JOIN CustomerTypeMaster ct ON ct.CustomerTypeId = IF(mb.IsStockist = 1, 2, COALESCE(mb.CustomerTypeId, bp.CustomerTypeId))
    LEFT JOIN CityAreaMaster ca ON ca.CityAreaId = IF(mb.IsStockist = 1, s.CityAreaId, bp.CityAreaId)
    LEFT JOIN StateMaster st ON st.StateId = IF(mb.IsStockist = 1, s.StateId, bp.StateId)
    WHERE mb.TerritoryMarketDetailId = p_TerritoryMarketDetailId AND (bp.BusinessPartnerId IS NOT NULL OR s.StockistId IS NOT NULL)
    ORDER BY BusinessName;
END$$

-- The active stockists of the headquarters of the employee's team (p_StockistId 0: all of them).
CREATE OR REPLACE PROCEDURE StockistMaster_Get_4_App_By_Parent(IN p_StockistId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId)
    SELECT s.StockistId, s.StockistCode, s.StockistName, s.HeadQuaterId, s.HQName, s.StateId, s.StateName, s.CityId, s.CityName,
           s.CityAreaId, s.CityAreaName AS AreaName, s.ContactNo
    FROM StockistWithNames s
    WHERE s.Status = 1 AND s.HeadQuaterId IN (SELECT HeadQuaterId FROM team)
      AND (IFNULL(p_StockistId, 0) = 0 OR s.StockistId = p_StockistId)
    ORDER BY s.StockistName;
END$$

-- The active stockists of the headquarters of the BMs listed ('12','13'), once for each BM.
CREATE OR REPLACE PROCEDURE StockistMaster_Get_4_App_by_RMZM(IN p_BMEmployeeIds VARCHAR(4000))
BEGIN
    SELECT s.StockistId, s.StockistCode, s.StockistName, s.HeadQuaterId, s.HQName, s.StateId, s.StateName, s.CityId, s.CityName,
           s.CityAreaId, s.CityAreaName AS AreaName, s.ContactNo, e.EmployeeId AS BMId
    FROM StockistWithNames s JOIN EmployeeMaster e ON e.HeadQuaterId = s.HeadQuaterId
    WHERE s.Status = 1 AND LOCATE(CONCAT(',''', e.EmployeeId, ''','), CONCAT(',', REPLACE(p_BMEmployeeIds, ' ', ''), ',')) > 0
    ORDER BY s.StockistName, e.EmployeeId;
END$$

DELIMITER ;
