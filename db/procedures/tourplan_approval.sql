-- Tour plan approval, and the tour plans of RM and ZM with their joint field work.
-- A plan is one day (TourPlan) with its lines (TourPlanDetail). The first app (v1) keeps the BM in
-- TourPlan.EmployeeId, the status in TourPlan.IsApproved / TourPlanDetail.IsApproved and the RM who
-- joins in RMEmployeeId. The v2 app links each employee of a plan in TourPlanEmployee (the status,
-- remark and approver of that employee's plan) and each employee of a line in
-- TourPlanDetailEmployee (that employee's status of the line). Status: 0 pending, 1 approved,
-- 2 rejected, as the approver's app sends it.
DELIMITER $$

-- ---------------------------------------------------------------- v1: approval by the parent
-- The month's plans of a BM (v1 plans, and v2 plans the BM is linked to).
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_Month_And_EmployeeId_4_App(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate, tp.IsApproved,
           (SELECT COUNT(*) FROM TourPlanDetail d WHERE d.TourPlanId = tp.TourPlanId) AS BPCount
    FROM TourPlan tp
    WHERE TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId)
      AND MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear
    ORDER BY tp.TourPlanDate;
END$$

-- The lines of a plan, with the RM who joins each.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_By_TourPlanId(IN p_TourPlanId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.BusinessName,
           tp.PreferredDay, ct.CustomerTypeName, bp.CustomerTypeId AS CustomerType, IFNULL(d.RMEmployeeId, 0) AS RMEmployeeId
    FROM TourPlanDetail d
    JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    JOIN BusinessPartnerMaster bp ON bp.BusinessPartnerId = d.BusinessPartnerId
    LEFT JOIN CustomerTypeMaster ct ON ct.CustomerTypeId = bp.CustomerTypeId
    WHERE d.TourPlanId = p_TourPlanId AND d.IsStockist = 0
    ORDER BY d.TourPlanDetailId;
END$$

-- The parent approves (1) or rejects (2) a plan; the reason becomes its remark.
CREATE OR REPLACE PROCEDURE TourPlan_Update_ApprovalStatus_by_ParentEmployeeId(IN p_TourPlanId BIGINT, IN p_IsApproved INT, IN p_Remark VARCHAR(1000))
BEGIN
    UPDATE TourPlan SET IsApproved = p_IsApproved, Remark = p_Remark, ApprovalDateTime = NOW()
    WHERE TourPlanId = p_TourPlanId;
END$$

-- ... and each of its lines.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Update_ApprovalStatus_by_ParentEmployeeId(IN p_TourplanDetailsId BIGINT, IN p_IsApproved INT)
BEGIN
    UPDATE TourPlanDetail SET IsApproved = p_IsApproved WHERE TourPlanDetailId = p_TourplanDetailsId;
END$$

-- ---------------------------------------------------------------- v1: plans of the RM
-- The month's plans of an employee (a BM searched by the RM; the expense claims list their own), as
-- TourPlan_Get_By_Month_And_EmployeeId_4_App gives them.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_RM_From_BMID_TourMonthYear(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    CALL TourPlan_Get_By_Month_And_EmployeeId_4_App(p_EmployeeId, p_TourPlanMonth, p_TourPlanYear);
END$$

-- The plans of the month that an RM joins, with the lines the RM visits.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_RM_From_RMID_TourMonthYear(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate, tp.IsApproved AS IsRMApproved,
           (SELECT COUNT(*) FROM TourPlanDetail d WHERE d.TourPlanId = tp.TourPlanId AND d.RMEmployeeId = p_EmployeeId) AS BPCount
    FROM TourPlan tp
    WHERE tp.RMEmployeeId = p_EmployeeId
      AND MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear
    ORDER BY tp.TourPlanDate;
END$$

-- The RM joins a BM's plan ...
CREATE OR REPLACE PROCEDURE TourPlan_Save_By_RM(IN p_TourPlanId BIGINT, IN p_RMEmployeeId BIGINT)
BEGIN
    UPDATE TourPlan SET RMEmployeeId = p_RMEmployeeId WHERE TourPlanId = p_TourPlanId;
END$$

-- ... drops the lines chosen before ...
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Delete_By_TourPlanId_By_RM(IN p_TourPlanId BIGINT)
BEGIN
    UPDATE TourPlanDetail SET RMEmployeeId = 0 WHERE TourPlanId = p_TourPlanId;
END$$

-- ... and marks each retailer visited with the BM (a retailer not in the plan becomes a line).
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Save_4_RM(IN p_TourPlanId BIGINT, IN p_BusinessPartnerId BIGINT, IN p_RMEmployeeId BIGINT)
BEGIN
    IF EXISTS (SELECT 1 FROM TourPlanDetail WHERE TourPlanId = p_TourPlanId AND BusinessPartnerId = p_BusinessPartnerId AND IsStockist = 0) THEN
        UPDATE TourPlanDetail SET RMEmployeeId = p_RMEmployeeId
        WHERE TourPlanId = p_TourPlanId AND BusinessPartnerId = p_BusinessPartnerId AND IsStockist = 0;
    ELSE
        INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId, CustomerTypeId, IsStockist, IsApproved, RMEmployeeId)
        SELECT p_TourPlanId, p_BusinessPartnerId, bp.CustomerTypeId, 0, 0, p_RMEmployeeId
        FROM BusinessPartnerMaster bp WHERE bp.BusinessPartnerId = p_BusinessPartnerId;
    END IF;
END$$

-- The RM leaves the BM's plan.
CREATE OR REPLACE PROCEDURE TourPlan_Delete_By_TourPlanId_By_RM(IN p_TourPlanId BIGINT)
BEGIN
    UPDATE TourPlanDetail SET RMEmployeeId = 0 WHERE TourPlanId = p_TourPlanId;
    UPDATE TourPlan SET RMEmployeeId = 0 WHERE TourPlanId = p_TourPlanId;
END$$

-- ---------------------------------------------------------------- v2: approval by the parent
-- The month's plans of a BM, for the RM who approves them.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_Month_And_EmployeeId_4_App_v2(IN p_BMEmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate, tp.TourPlanType, o.OtherFieldWorkName, tp.OtherFieldWorkRemark,
           m.TerritoryMarketName AS BeatName, te.CreatedDateTime, te.IsApproved,
           (SELECT COUNT(*) FROM TourPlanDetailEmployee de JOIN TourPlanDetail d ON d.TourPlanDetailId = de.TourPlanDetailId
            WHERE de.TourPlanId = tp.TourPlanId AND de.EmployeeId = p_BMEmployeeId) AS BusinessPartnerCount
    FROM TourPlan tp
    JOIN TourPlanEmployee te ON te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_BMEmployeeId
    LEFT JOIN OtherFieldWork o ON o.OtherFieldWorkId = tp.OtherFieldWorkId
    LEFT JOIN TerritoryMarketDetail m ON m.TerritoryMarketDetailId = tp.TerritoryMarketDetailId
    WHERE MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear
    ORDER BY tp.TourPlanDate;
END$$

-- The month's plans of an employee of the team (a BM or an RM), for the ZM.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_Month_And_EmployeeId_4_App_v2_ZM(IN p_EmployeeId BIGINT, IN p_BMEmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate, tp.TourPlanType, o.OtherFieldWorkName, te.IsApproved,
           (SELECT COUNT(*) FROM TourPlanDetailEmployee de JOIN TourPlanDetail d ON d.TourPlanDetailId = de.TourPlanDetailId
            WHERE de.TourPlanId = tp.TourPlanId AND de.EmployeeId = p_BMEmployeeId) AS BusinessPartnerCount
    FROM TourPlan tp
    JOIN TourPlanEmployee te ON te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_BMEmployeeId
    LEFT JOIN OtherFieldWork o ON o.OtherFieldWorkId = tp.OtherFieldWorkId
    WHERE MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear
    ORDER BY tp.TourPlanDate;
END$$

-- The lines of a plan with the status of the line for the parent's team member in it.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_By_TourPlanId_v2(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.BusinessPartnerId, d.Code, d.FirstName, d.LastName, d.BusinessName, tp.PreferredDay,
           d.CustomerTypeName, d.CustomerTypeId AS CustomerType, de.IsApproved AS TPDEIsApproved
    FROM TourPlanDetailEmployee de
    JOIN EmployeeMaster e ON e.EmployeeId = de.EmployeeId AND e.ParentEmployeeId = p_EmployeeId
    JOIN TourPlanDetailParty d ON d.TourPlanDetailId = de.TourPlanDetailId
    JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    WHERE de.TourPlanId = p_TourPlanId
    ORDER BY d.TourPlanDetailId;
END$$

-- The parent approves (1) or rejects (2) a team member's plan, with the reason as its remark (a v1
-- plan of the member too) ...
CREATE OR REPLACE PROCEDURE TourPlan_Update_ApprovalStatus_by_ParentEmployeeId_v2(IN p_TourPlanId BIGINT, IN p_IsApproved INT, IN p_Remark VARCHAR(1000),
    IN p_ApprovedParentId BIGINT, IN p_BMEmployeeId BIGINT)
BEGIN
    UPDATE TourPlanEmployee SET IsApproved = p_IsApproved, Remark = p_Remark, ApprovedParentId = p_ApprovedParentId, ApprovalDateTime = NOW()
    WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_BMEmployeeId;
    UPDATE TourPlan SET IsApproved = p_IsApproved, Remark = p_Remark, ApprovalDateTime = NOW()
    WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_BMEmployeeId;
END$$

-- ... and all the member's lines of it.
-- TourPlan_Detail_Update_ApprovalStatus_by_ParentEmployeeId_By_TourPlanId
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Update_ApprovalStatus_by_ParentEmployee_beba49ee(IN p_TourPlanId BIGINT, IN p_IsApproved INT,
    IN p_EmployeeId BIGINT, IN p_ApprovedParentId BIGINT)
BEGIN
    UPDATE TourPlanDetailEmployee SET IsApproved = p_IsApproved
    WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId;
END$$

-- ---------------------------------------------------------------- v2: the RM on a BM's plan
-- The lines of a plan (with the plan's preferred day) that the employee (an RM) is on (p_On 1) or is
-- not on (p_On 0).
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_4_RM(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT, IN p_On TINYINT(1))
BEGIN
    SELECT d.TourPlanDetailId, d.BusinessPartnerId, d.Code, d.FirstName, d.LastName, d.BusinessName, tp.PreferredDay,
           d.CustomerTypeName, d.CustomerTypeId AS CustomerType
    FROM TourPlanDetailParty d JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    WHERE d.TourPlanId = p_TourPlanId
      AND EXISTS (SELECT 1 FROM TourPlanDetailEmployee de WHERE de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_EmployeeId) = p_On
    ORDER BY d.TourPlanDetailId;
END$$

-- Lines of the BM's plan that the RM visits with the BM ...
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_By_TourPlanId_v2_RM_1(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT, IN p_BMEmployeeId BIGINT)
BEGIN
    CALL TourPlan_Detail_Get_4_RM(p_TourPlanId, p_EmployeeId, 1);
END$$

-- ... the BM's lines that the RM does not visit ...
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_By_TourPlanId_v2_RM_2(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT, IN p_BMEmployeeId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.BusinessPartnerId, d.Code, d.FirstName, d.LastName, d.BusinessName, tp.PreferredDay,
           d.CustomerTypeName, d.CustomerTypeId AS CustomerType
    FROM TourPlanDetailParty d JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    WHERE d.TourPlanId = p_TourPlanId
      AND EXISTS (SELECT 1 FROM TourPlanDetailEmployee de WHERE de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_BMEmployeeId)
      AND NOT EXISTS (SELECT 1 FROM TourPlanDetailEmployee de WHERE de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_EmployeeId)
    ORDER BY d.TourPlanDetailId;
END$$

-- ... and all other lines of the plan, for the RM's edit.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_By_TourPlanId_v2_RM_1_N(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT, IN p_BMEmployeeId BIGINT)
BEGIN
    CALL TourPlan_Detail_Get_4_RM(p_TourPlanId, p_EmployeeId, 0);
END$$

-- Every line of a plan, with the highest status any employee has on it.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_By_TourPlanId_v2_RM_GET(IN p_TourPlanId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.BusinessPartnerId, d.Code, d.FirstName, d.LastName, d.BusinessName, tp.PreferredDay,
           d.CustomerTypeName, d.CustomerTypeId AS CustomerType,
           IFNULL((SELECT MAX(de.IsApproved) FROM TourPlanDetailEmployee de WHERE de.TourPlanDetailId = d.TourPlanDetailId), 0) AS TPDEIsApproved
    FROM TourPlanDetailParty d JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    WHERE d.TourPlanId = p_TourPlanId
    ORDER BY d.TourPlanDetailId;
END$$

-- The lines of a plan that an RM has, with the RM's status of each (for the ZM).
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_By_TourPlanId_v2_RM_GET_ZM(IN p_TourPlanId BIGINT, IN p_RMEmployeeId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.BusinessPartnerId, d.Code, d.FirstName, d.LastName, d.BusinessName, tp.PreferredDay,
           d.CustomerTypeName, d.CustomerTypeId AS CustomerType, de.IsApproved AS TPDEIsApproved
    FROM TourPlanDetailEmployee de
    JOIN TourPlanDetailParty d ON d.TourPlanDetailId = de.TourPlanDetailId
    JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    WHERE de.TourPlanId = p_TourPlanId AND de.EmployeeId = p_RMEmployeeId
    ORDER BY d.TourPlanDetailId;
END$$

-- The lines of a BM's plan with the BM's status of each (the RM views it).
CREATE OR REPLACE PROCEDURE View_TourPlan_By_RM_v2(IN p_TourPlanId BIGINT, IN p_BMEmployeeId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.BusinessPartnerId, d.Code, d.FirstName, d.LastName, d.BusinessName,
           d.CustomerTypeName, d.CustomerTypeId AS CustomerType, de.IsApproved AS TPDEIsApproved
    FROM TourPlanDetailEmployee de
    JOIN TourPlanDetailParty d ON d.TourPlanDetailId = de.TourPlanDetailId
    WHERE de.TourPlanId = p_TourPlanId AND de.EmployeeId = p_BMEmployeeId
    ORDER BY d.TourPlanDetailId;
END$$

-- The RM, approving, writes the lines of the BM's plan anew (the old ones were deleted: their
-- employees' links go too): a retailer's line, kept once; gives its id (0: no such retailer).
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Save_RM_v2(IN p_TourPlanId BIGINT, IN p_BusinessPartnerId BIGINT)
BEGIN
    DECLARE v_TourPlanDetailId BIGINT;
    DELETE de FROM TourPlanDetailEmployee de LEFT JOIN TourPlanDetail d ON d.TourPlanDetailId = de.TourPlanDetailId
    WHERE de.TourPlanId = p_TourPlanId AND d.TourPlanDetailId IS NULL;
    SET v_TourPlanDetailId = (SELECT TourPlanDetailId FROM TourPlanDetail
                              WHERE TourPlanId = p_TourPlanId AND BusinessPartnerId = p_BusinessPartnerId AND IsStockist = 0
                              ORDER BY TourPlanDetailId LIMIT 1);
    IF v_TourPlanDetailId IS NULL THEN
        INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId, CustomerTypeId, IsStockist)
        SELECT p_TourPlanId, p_BusinessPartnerId, bp.CustomerTypeId, 0 FROM BusinessPartnerMaster bp WHERE bp.BusinessPartnerId = p_BusinessPartnerId;
        SET v_TourPlanDetailId = IF(ROW_COUNT() > 0, LAST_INSERT_ID(), 0);
    END IF;
    SELECT v_TourPlanDetailId AS TourPlanDetailId;
END$$

-- The line of a plan for a retailer.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_By_TourPlanId_BusinessPartnerId_v2(IN p_TourPlanId BIGINT, IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT TourPlanDetailId FROM TourPlanDetail
    WHERE TourPlanId = p_TourPlanId AND BusinessPartnerId = p_BusinessPartnerId
    ORDER BY IsStockist, TourPlanDetailId LIMIT 1;
END$$

-- An employee's lines of a plan are dropped (before the RM saves the choice again).
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Employee_Delete_By_EmployeeId_v2(IN p_EmployeeId BIGINT, IN p_TourPlanId BIGINT)
BEGIN
    DELETE FROM TourPlanDetailEmployee WHERE EmployeeId = p_EmployeeId AND TourPlanId = p_TourPlanId;
END$$

-- The RM (or ZM) leaves a plan: the RM's links to it and its lines go; the plan stays with its BM.
CREATE OR REPLACE PROCEDURE TourPlan_Delete_By_TourPlanId_By_RM_v2(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    DELETE FROM TourPlanDetailEmployee WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId;
    DELETE FROM TourPlanEmployee WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId;
END$$

-- ---------------------------------------------------------------- v2: lists of the RM and ZM
-- The month's plans of an RM (or ZM), own and joint, with the RM's status and remark of each; the
-- caller puts the BM (or the employee the ZM joins) in place of EmployeeId.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_RM_From_RMID_TourMonthYear_v2(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate, te.IsApproved, te.Remark, te.EmployeeId,
           tp.TourPlanType, o.OtherFieldWorkName, te.CreatedDateTime,
           (SELECT COUNT(*) FROM TourPlanDetailEmployee de JOIN TourPlanDetail d ON d.TourPlanDetailId = de.TourPlanDetailId
            WHERE de.TourPlanId = tp.TourPlanId AND de.EmployeeId = p_EmployeeId) AS BPCount
    FROM TourPlan tp
    JOIN TourPlanEmployee te ON te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_EmployeeId
    LEFT JOIN OtherFieldWork o ON o.OtherFieldWorkId = tp.OtherFieldWorkId
    WHERE MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear
    ORDER BY tp.TourPlanDate;
END$$

-- The employee whose plan a plan is with: linked to it, or whose lines the plan's lines join (joint
-- field work); a BM, or with p_DesignationId 2 a BM or an RM (the plan's own first, then the BM).
CREATE OR REPLACE PROCEDURE TourPlan_Get_Joint_EmployeeId(IN p_TourPlanId BIGINT, IN p_DesignationId INT)
BEGIN
    SELECT te.EmployeeId FROM TourPlanEmployee te
    JOIN EmployeeMaster e ON e.EmployeeId = te.EmployeeId AND e.DesignationId IN (1, p_DesignationId)
    WHERE te.TourPlanId = p_TourPlanId
       OR te.TourPlanId IN (SELECT bd.TourPlanId FROM TourPlanDetail rd JOIN TourPlanDetail bd ON bd.TourPlanDetailId = rd.JointTourPlanDetailId
                            WHERE rd.TourPlanId = p_TourPlanId)
    ORDER BY te.TourPlanId = p_TourPlanId DESC, e.DesignationId, te.TourPlanEmployeeId LIMIT 1;
END$$

-- The BM of a plan.
CREATE OR REPLACE PROCEDURE GetBMEmployeeId_By_TourPlan_v2(IN p_TourPlanId BIGINT)
BEGIN
    CALL TourPlan_Get_Joint_EmployeeId(p_TourPlanId, 1);
END$$

-- The employee (BM or RM) whose plan a ZM's plan is with.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_ZM_From_TourPlanId(IN p_TourPlanId BIGINT)
BEGIN
    CALL TourPlan_Get_Joint_EmployeeId(p_TourPlanId, 2);
END$$

-- The month's plans of a BM, for the RM who plans joint work.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT, IN p_BMEmployeeId BIGINT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate, te.IsApproved,
           (SELECT COUNT(*) FROM TourPlanDetailEmployee de JOIN TourPlanDetail d ON d.TourPlanDetailId = de.TourPlanDetailId
            WHERE de.TourPlanId = tp.TourPlanId AND de.EmployeeId = p_BMEmployeeId) AS BusinessPartnerCount
    FROM TourPlan tp
    JOIN TourPlanEmployee te ON te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_BMEmployeeId
    WHERE MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear
    ORDER BY tp.TourPlanDate;
END$$

-- The month's plans of an RM, for the ZM who plans joint work (as those of a BM above).
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2_zm(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT, IN p_RMEmployeeId BIGINT)
BEGIN
    CALL TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2(p_EmployeeId, p_TourPlanMonth, p_TourPlanYear, p_RMEmployeeId);
END$$

-- ---------------------------------------------------------------- v2: plans saved by RM and ZM
-- A plan (a day) is saved: new when the id is 0; gives its id. Its employees are linked apart.
CREATE OR REPLACE PROCEDURE TourPlan_Save_v2(IN p_TourPlanId BIGINT, IN p_TourPlanName VARCHAR(200), IN p_PreferredDay VARCHAR(20),
    IN p_TourPlanDate DATE, IN p_TourPlanType INT, IN p_TerritoryMarketDetailId BIGINT, IN p_OtherFieldWorkId INT,
    IN p_OtherFieldWorkRemark VARCHAR(1000), IN p_WeekOfMonth INT)
BEGIN
    -- where the caller computes no week of month, the rule of DateTime.GetWeekOfMonth() (weeks start on Sunday)
    DECLARE v_WeekOfMonth INT DEFAULT IFNULL(p_WeekOfMonth,
        (DAY(p_TourPlanDate) + DAYOFWEEK(p_TourPlanDate - INTERVAL DAY(p_TourPlanDate) - 1 DAY) - 2) DIV 7 + 1);
    IF IFNULL(p_TourPlanId, 0) > 0 THEN
        UPDATE TourPlan SET TourPlanName = p_TourPlanName, PreferredDay = p_PreferredDay, TourPlanDate = p_TourPlanDate,
               TourPlanType = p_TourPlanType, TerritoryMarketDetailId = p_TerritoryMarketDetailId,
               OtherFieldWorkId = p_OtherFieldWorkId, OtherFieldWorkRemark = IFNULL(p_OtherFieldWorkRemark, ''), WeekOfMonth = v_WeekOfMonth
        WHERE TourPlanId = p_TourPlanId;
        SELECT p_TourPlanId AS TourPlanId;
    ELSE
        INSERT INTO TourPlan (TourPlanName, PreferredDay, TourPlanDate, WeekOfMonth, TourPlanType, TerritoryMarketDetailId, OtherFieldWorkId, OtherFieldWorkRemark)
        VALUES (p_TourPlanName, p_PreferredDay, p_TourPlanDate, v_WeekOfMonth, p_TourPlanType, p_TerritoryMarketDetailId, p_OtherFieldWorkId, IFNULL(p_OtherFieldWorkRemark, ''));
        SELECT LAST_INSERT_ID() AS TourPlanId;
    END IF;
END$$

-- An RM or ZM creates a plan of the own (type 2) for a day, linked to the employee; gives its id.
CREATE OR REPLACE PROCEDURE Create_TourPlan(IN p_EmployeeId BIGINT, IN p_TPlanDate DATE, IN p_TPName VARCHAR(200), IN p_BeatId BIGINT,
    IN p_OtherFieldWorkId INT, IN p_Remark VARCHAR(1000), IN p_IsJointFieldWork TINYINT(1), IN p_BMTourPlanId BIGINT, IN p_WeekOfMonth INT)
BEGIN
    DECLARE v_TourPlanId BIGINT;
    INSERT INTO TourPlan (TourPlanName, PreferredDay, TourPlanDate, WeekOfMonth, TourPlanType, TerritoryMarketDetailId, OtherFieldWorkId, OtherFieldWorkRemark)
    VALUES (p_TPName, DAYNAME(p_TPlanDate), p_TPlanDate, p_WeekOfMonth, 2, p_BeatId, p_OtherFieldWorkId, IFNULL(p_Remark, ''));
    SET v_TourPlanId = LAST_INSERT_ID();
    INSERT INTO TourPlanEmployee (TourPlanId, EmployeeId, IsApproved) VALUES (v_TourPlanId, p_EmployeeId, 0);
    SELECT v_TourPlanId AS TourPlanId;
END$$

-- A plan that an RM or ZM makes for a vacant BM: the BM is linked to it, approved by the maker.
CREATE OR REPLACE PROCEDURE TourPlan_Employee_Save_By_RMZM(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT, IN p_ParentEmployeeId BIGINT)
BEGIN
    INSERT INTO TourPlanEmployee (TourPlanId, EmployeeId, IsApproved, ApprovedParentId, ApprovalDateTime)
    VALUES (p_TourPlanId, p_EmployeeId, 1, p_ParentEmployeeId, NOW())
    ON DUPLICATE KEY UPDATE IsApproved = 1, ApprovedParentId = p_ParentEmployeeId, ApprovalDateTime = NOW();
END$$

-- A line of the RM's (or ZM's) own plan for a retailer or stockist, joining the BM's line
-- p_TourPlanDetailId (joint field work); gives its id.
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Save_By_RMZM(IN p_TourPlanId BIGINT, IN p_BusinessPartnerId BIGINT, IN p_CustomerTypeId INT,
    IN p_IsStockist TINYINT(1), IN p_TourPlanDetailId BIGINT)
BEGIN
    INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId, CustomerTypeId, IsStockist, JointTourPlanDetailId)
    VALUES (p_TourPlanId, p_BusinessPartnerId, p_CustomerTypeId, IFNULL(p_IsStockist, 0), NULLIF(p_TourPlanDetailId, 0));
    SELECT LAST_INSERT_ID() AS TourPlanDetailId;
END$$

-- An employee's line of a plan that an RM or ZM saves (for the own plan, or a vacant BM's).
CREATE OR REPLACE PROCEDURE TourPlan_Details_Employee_Save_By_RMZM(IN p_TourPlanDetailId BIGINT, IN p_EmployeeId BIGINT, IN p_IsApproved INT,
    IN p_TourPlanId BIGINT, IN p_ParentEmployeeId BIGINT)
BEGIN
    CALL TourPlan_Details_Employee_Save_v2(p_TourPlanDetailId, p_EmployeeId, p_IsApproved, p_TourPlanId);
END$$

DELIMITER ;
