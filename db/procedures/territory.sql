-- Territory set-up: territory types, breakups, markets with their retailers, standard
-- fare chart. An id of 0 in a "Get" means all rows of the employee.
DELIMITER $$

CREATE OR REPLACE PROCEDURE TerritoryType_Get(IN p_TerritoryTypeId BIGINT)
BEGIN
    SELECT TerritoryTypeId, TerritoryTypeName, Status FROM TerritoryType
    WHERE Status = 1 AND (IFNULL(p_TerritoryTypeId, 0) = 0 OR TerritoryTypeId = p_TerritoryTypeId)
    ORDER BY TerritoryTypeId;
END$$

-- ---------------------------------------------------------------- breakups

-- The number of live breakups of the employee that carry the name.
CREATE OR REPLACE PROCEDURE TerritoryBreakUp_CheckDuplicate(IN p_TerritoryBreakUpName VARCHAR(200), IN p_EmployeeId BIGINT, IN p_TerritoryTypeId BIGINT)
BEGIN
    SELECT COUNT(*) FROM TerritoryBreakup
    WHERE EmployeeId = p_EmployeeId AND Status = 1 AND TerritoryBreakupName = TRIM(p_TerritoryBreakUpName);
END$$

-- Creates (id 0) or edits a breakup of the employee, which then waits for approval; gives its id.
CREATE OR REPLACE PROCEDURE Territory_BreakUp_Save(IN p_TerritoryBreakupId BIGINT, IN p_TerritoryTypeId BIGINT, IN p_TerritoryBreakUpName VARCHAR(200),
    IN p_IsHillstation TINYINT(1), IN p_EmployeeId BIGINT)
BEGIN
    IF IFNULL(p_TerritoryBreakupId, 0) = 0 THEN
        INSERT INTO TerritoryBreakup (TerritoryTypeId, EmployeeId, TerritoryBreakupName, IsHillstation)
        VALUES (p_TerritoryTypeId, p_EmployeeId, TRIM(p_TerritoryBreakUpName), IFNULL(p_IsHillstation, 0));
        SELECT LAST_INSERT_ID();
    ELSE
        UPDATE TerritoryBreakup SET TerritoryTypeId = p_TerritoryTypeId, TerritoryBreakupName = TRIM(p_TerritoryBreakUpName),
            IsHillstation = IFNULL(p_IsHillstation, 0), Isapproved = 0, ApprovedParentId = NULL, ApprovalDateTime = NULL
        WHERE TerritoryBreakupId = p_TerritoryBreakupId AND EmployeeId = p_EmployeeId AND Status = 1;
        SELECT TerritoryBreakupId FROM TerritoryBreakup WHERE TerritoryBreakupId = p_TerritoryBreakupId AND EmployeeId = p_EmployeeId AND Status = 1;
    END IF;
END$$

-- Deletes a breakup of the employee; gives its id, or 0 when the employee has no such breakup.
CREATE OR REPLACE PROCEDURE TerritoryBreakUp_Delete(IN p_TerritoryBreakupId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    DECLARE v_Id BIGINT DEFAULT 0;
    SELECT TerritoryBreakupId INTO v_Id FROM TerritoryBreakup
    WHERE TerritoryBreakupId = p_TerritoryBreakupId AND EmployeeId = p_EmployeeId AND Status = 1;
    UPDATE TerritoryBreakup SET Status = 0 WHERE TerritoryBreakupId = v_Id;
    SELECT v_Id;
END$$

-- The parent (p_EmployeeId) edits a breakup of his BM and approves (1) or rejects (2) it; gives its id.
CREATE OR REPLACE PROCEDURE Territory_BreakUp_Approve_By_RM(IN p_TerritoryBreakupId BIGINT, IN p_TerritoryTypeId BIGINT, IN p_TerritoryBreakUpName VARCHAR(200),
    IN p_IsHillstation TINYINT(1), IN p_EmployeeId BIGINT, IN p_BMEmployeeId BIGINT, IN p_IsApproved INT)
BEGIN
    UPDATE TerritoryBreakup SET TerritoryTypeId = p_TerritoryTypeId, TerritoryBreakupName = TRIM(p_TerritoryBreakUpName),
        IsHillstation = IFNULL(p_IsHillstation, 0), Isapproved = p_IsApproved, ApprovedParentId = p_EmployeeId, ApprovalDateTime = NOW()
    WHERE TerritoryBreakupId = p_TerritoryBreakupId AND EmployeeId = p_BMEmployeeId AND Status = 1;
    SELECT TerritoryBreakupId FROM TerritoryBreakup WHERE TerritoryBreakupId = p_TerritoryBreakupId AND EmployeeId = p_BMEmployeeId AND Status = 1;
END$$

-- The parent approves (1) or rejects (2) a breakup; the caller reads the rows changed.
CREATE OR REPLACE PROCEDURE TerritoryBreakUp_ApprovedStatus_By_ParentEmployeeId(IN p_TerritoryBreakupId BIGINT, IN p_IsApproved INT, IN p_ApprovedParentId BIGINT)
BEGIN
    UPDATE TerritoryBreakup SET Isapproved = p_IsApproved, ApprovedParentId = p_ApprovedParentId, ApprovalDateTime = NOW()
    WHERE TerritoryBreakupId = p_TerritoryBreakupId AND Status = 1;
END$$

-- All live breakups of the employee, whatever their approval.
CREATE OR REPLACE PROCEDURE TerritoryBreakup_Get_BM(IN p_TerritoryBreakupId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT t.TerritoryTypeName, b.TerritoryTypeId, b.TerritoryBreakupId, b.TerritoryBreakupName, b.IsHillstation, b.Isapproved,
           b.EmployeeId, b.ApprovedParentId, b.ApprovalDateTime, b.Status
    FROM TerritoryBreakup b LEFT JOIN TerritoryType t ON t.TerritoryTypeId = b.TerritoryTypeId
    WHERE b.EmployeeId = p_EmployeeId AND b.Status = 1 AND (IFNULL(p_TerritoryBreakupId, 0) = 0 OR b.TerritoryBreakupId = p_TerritoryBreakupId)
    ORDER BY b.TerritoryBreakupName;
END$$

CREATE OR REPLACE PROCEDURE TerritoryBreakup_Get_Details_BM(IN p_TerritoryBreakupId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    CALL TerritoryBreakup_Get_BM(p_TerritoryBreakupId, p_EmployeeId);
END$$

-- The breakups of a BM that wait for the RM's approval.
CREATE OR REPLACE PROCEDURE TerritoryBreakup_Get_new_RM(IN p_TerritoryBreakupId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT t.TerritoryTypeName, b.TerritoryTypeId, b.TerritoryBreakupId, b.TerritoryBreakupName, b.IsHillstation, b.Isapproved,
           b.Status, b.CreatedDateTime
    FROM TerritoryBreakup b LEFT JOIN TerritoryType t ON t.TerritoryTypeId = b.TerritoryTypeId
    WHERE b.EmployeeId = p_EmployeeId AND b.Status = 1 AND b.Isapproved = 0
      AND (IFNULL(p_TerritoryBreakupId, 0) = 0 OR b.TerritoryBreakupId = p_TerritoryBreakupId)
    ORDER BY b.CreatedDateTime, b.TerritoryBreakupId;
END$$

-- The approved breakups of the employee, between which fares are kept.
CREATE OR REPLACE PROCEDURE TerritoryBreakup_Get(IN p_TerritoryBreakupId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT b.TerritoryBreakupId, b.TerritoryBreakupName, b.TerritoryTypeId, b.IsHillstation, b.EmployeeId
    FROM TerritoryBreakup b
    WHERE b.EmployeeId = p_EmployeeId AND b.Status = 1 AND b.Isapproved = 1
      AND (IFNULL(p_TerritoryBreakupId, 0) = 0 OR b.TerritoryBreakupId = p_TerritoryBreakupId)
    ORDER BY b.TerritoryBreakupId;
END$$

-- The approved breakups of a parent (RM, ZM) and of the team under him, where he travels.
CREATE OR REPLACE PROCEDURE TerritoryBreakup_Get_By_Parent(IN p_TerritoryBreakupId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId)
    SELECT b.TerritoryBreakupId, b.TerritoryBreakupName, b.TerritoryTypeId, b.IsHillstation, b.EmployeeId
    FROM TerritoryBreakup b
    WHERE b.EmployeeId IN (SELECT EmployeeId FROM team) AND b.Status = 1 AND b.Isapproved = 1
      AND (IFNULL(p_TerritoryBreakupId, 0) = 0 OR b.TerritoryBreakupId = p_TerritoryBreakupId)
    ORDER BY b.TerritoryBreakupId;
END$$

-- ---------------------------------------------------------------- markets

-- The number of other live markets of the employee that carry the name.
CREATE OR REPLACE PROCEDURE TerritoryMarket_CheckDuplicate(IN p_TerritoryMarketDetailId BIGINT, IN p_EmployeeId BIGINT, IN p_TerritoryMarketName VARCHAR(200))
BEGIN
    SELECT COUNT(*) FROM TerritoryMarketDetail
    WHERE EmployeeId = p_EmployeeId AND Status = 1 AND TerritoryMarketName = TRIM(p_TerritoryMarketName)
      AND TerritoryMarketDetailId <> IFNULL(p_TerritoryMarketDetailId, 0);
END$$

-- Creates (id 0) or renames a market of the employee, which then waits for approval; gives its id.
CREATE OR REPLACE PROCEDURE Territory_MarketDetail_Save(IN p_TerritoryMarketDetailId BIGINT, IN p_TerritoryMarketName VARCHAR(200), IN p_EmployeeId BIGINT)
BEGIN
    IF IFNULL(p_TerritoryMarketDetailId, 0) = 0 THEN
        INSERT INTO TerritoryMarketDetail (EmployeeId, TerritoryMarketName) VALUES (p_EmployeeId, TRIM(p_TerritoryMarketName));
        SELECT LAST_INSERT_ID();
    ELSE
        UPDATE TerritoryMarketDetail SET TerritoryMarketName = TRIM(p_TerritoryMarketName), Isapproved = 0, ApprovedParentId = NULL, ApprovalDateTime = NULL
        WHERE TerritoryMarketDetailId = p_TerritoryMarketDetailId AND EmployeeId = p_EmployeeId AND Status = 1;
        SELECT TerritoryMarketDetailId FROM TerritoryMarketDetail
        WHERE TerritoryMarketDetailId = p_TerritoryMarketDetailId AND EmployeeId = p_EmployeeId AND Status = 1;
    END IF;
END$$

-- Takes the retailers off a market before its list is saved again.
CREATE OR REPLACE PROCEDURE Territory_MarketDetail_BusinessPartner_delete(IN p_TerritoryMarketDetailId BIGINT)
BEGIN
    DELETE FROM TerritoryMarketBusinessPartner WHERE TerritoryMarketDetailId = p_TerritoryMarketDetailId;
END$$

-- The employee asks the admin to delete a market; gives its id, or 0 when he has no such market.
CREATE OR REPLACE PROCEDURE TerritoryMarket_Details_Delete(IN p_TerritoryMarketdetailId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    DECLARE v_Id BIGINT DEFAULT 0;
    SELECT TerritoryMarketDetailId INTO v_Id FROM TerritoryMarketDetail
    WHERE TerritoryMarketDetailId = p_TerritoryMarketdetailId AND EmployeeId = p_EmployeeId AND Status = 1;
    UPDATE TerritoryMarketDetail SET IsDelete = 1 WHERE TerritoryMarketDetailId = v_Id;
    SELECT v_Id;
END$$

-- The parent approves (1) or rejects (2) a market; the caller reads the rows changed.
CREATE OR REPLACE PROCEDURE TerritoryMarket_ApprovedStatus_By_ParentEmployeeId(IN p_TerritoryMarketDetailId BIGINT, IN p_IsApproved INT, IN p_ApprovedParentId BIGINT)
BEGIN
    UPDATE TerritoryMarketDetail SET Isapproved = p_IsApproved, ApprovedParentId = p_ApprovedParentId, ApprovalDateTime = NOW()
    WHERE TerritoryMarketDetailId = p_TerritoryMarketDetailId AND Status = 1;
END$$

-- The live markets of the employee.
CREATE OR REPLACE PROCEDURE TerritoryMarketDetail_Get_By_EmployeeId(IN p_TerritoryMarketDetailId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT TerritoryMarketDetailId, TerritoryMarketName, Isapproved, EmployeeId, ApprovedParentId, ApprovalDateTime, Status, IsDelete
    FROM TerritoryMarketDetail
    WHERE EmployeeId = p_EmployeeId AND Status = 1
      AND (IFNULL(p_TerritoryMarketDetailId, 0) = 0 OR TerritoryMarketDetailId = p_TerritoryMarketDetailId)
    ORDER BY TerritoryMarketName;
END$$

CREATE OR REPLACE PROCEDURE TerritoryMarketDetails_BusinessPartner_Count(IN p_TerritoryMarketDetailId BIGINT)
BEGIN
    SELECT COUNT(*) AS BusinessPartnerCount FROM TerritoryMarketBusinessPartner WHERE TerritoryMarketDetailId = p_TerritoryMarketDetailId;
END$$

-- ---------------------------------------------------------------- standard fare chart

-- The number of live fares of the employee between the two breakups, either way round.
CREATE OR REPLACE PROCEDURE Territory_standard_Fare_CheckDuplicate(IN p_EmployeeId BIGINT, IN p_TerritoryBreakUpId_From BIGINT, IN p_TerritoryBreakUpId_To BIGINT)
BEGIN
    SELECT COUNT(*) FROM TerritoryStandardFareChart
    WHERE EmployeeId = p_EmployeeId AND Status = 1
      AND ((TerritoryBreakupId_From = p_TerritoryBreakUpId_From AND TerritoryBreakupId_To = p_TerritoryBreakUpId_To)
        OR (TerritoryBreakupId_From = p_TerritoryBreakUpId_To AND TerritoryBreakupId_To = p_TerritoryBreakUpId_From));
END$$

-- The same count, called by position (employee, from, to) by the lists of pairs still without a fare.
CREATE OR REPLACE PROCEDURE tblTerritory_StandardFare_Duplicate(IN p_EmployeeId BIGINT, IN p_TerritoryBreakUpId_From BIGINT, IN p_TerritoryBreakUpId_To BIGINT)
BEGIN
    CALL Territory_standard_Fare_CheckDuplicate(p_EmployeeId, p_TerritoryBreakUpId_From, p_TerritoryBreakUpId_To);
END$$

-- Creates (id 0) or edits a fare of the employee; gives its id. IsActualFare comes as text ("True", "1", ...).
CREATE OR REPLACE PROCEDURE Territory_standard_Fare_Chart_Save(IN p_StandardFareChartId BIGINT, IN p_TerritoryBreakUpId_From BIGINT, IN p_TerritoryBreakUpId_To BIGINT,
    IN p_EmployeeId BIGINT, IN p_ModeOfTravel VARCHAR(100), IN p_DistanceInKM DECIMAL(18,2), IN p_Fare DECIMAL(18,2), IN p_IsActualFare VARCHAR(10),
    IN p_IsApproved INT, IN p_TravelTypeId INT)
BEGIN
    DECLARE v_Actual TINYINT(1) DEFAULT IF(LOWER(TRIM(IFNULL(p_IsActualFare, ''))) IN ('1', 'true'), 1, 0);
    IF IFNULL(p_StandardFareChartId, 0) = 0 THEN
        INSERT INTO TerritoryStandardFareChart (TerritoryBreakupId_From, TerritoryBreakupId_To, EmployeeId, ModeOfTravel, DistanceInKM, Fare,
            IsActualFare, IsApproved, TravelTypeId)
        VALUES (p_TerritoryBreakUpId_From, p_TerritoryBreakUpId_To, p_EmployeeId, p_ModeOfTravel, IFNULL(p_DistanceInKM, 0), IFNULL(p_Fare, 0),
            v_Actual, IFNULL(p_IsApproved, 0), IFNULL(p_TravelTypeId, 0));
        SELECT LAST_INSERT_ID();
    ELSE
        UPDATE TerritoryStandardFareChart SET TerritoryBreakupId_From = p_TerritoryBreakUpId_From, TerritoryBreakupId_To = p_TerritoryBreakUpId_To,
            ModeOfTravel = p_ModeOfTravel, DistanceInKM = IFNULL(p_DistanceInKM, 0), Fare = IFNULL(p_Fare, 0), IsActualFare = v_Actual,
            IsApproved = IFNULL(p_IsApproved, 0), TravelTypeId = IFNULL(p_TravelTypeId, 0)
        WHERE StandardFareChartId = p_StandardFareChartId AND EmployeeId = p_EmployeeId AND Status = 1;
        SELECT StandardFareChartId FROM TerritoryStandardFareChart
        WHERE StandardFareChartId = p_StandardFareChartId AND EmployeeId = p_EmployeeId AND Status = 1;
    END IF;
END$$

-- The live fares of the employee, named "From↔To".
CREATE OR REPLACE PROCEDURE Territory_Standard_Fare_Chart_Get(IN p_StandardFareChartId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT f.StandardFareChartId, f.TerritoryBreakupId_From, f.TerritoryBreakupId_To,
           CONCAT(IFNULL(bf.TerritoryBreakupName, ''), '↔', IFNULL(bt.TerritoryBreakupName, '')) AS TerritoryBreakupName,
           f.EmployeeId, f.ModeOfTravel, f.DistanceInKM, f.Fare, f.IsActualFare, f.IsApproved, f.Status, f.CreatedDateTime,
           f.TravelTypeId, IFNULL(tt.TravelTypeName, '') AS TravelTypeName
    FROM TerritoryStandardFareChart f
    LEFT JOIN TerritoryBreakup bf ON bf.TerritoryBreakupId = f.TerritoryBreakupId_From
    LEFT JOIN TerritoryBreakup bt ON bt.TerritoryBreakupId = f.TerritoryBreakupId_To
    LEFT JOIN TravelType tt ON tt.TravelTypeId = f.TravelTypeId
    WHERE f.EmployeeId = p_EmployeeId AND f.Status = 1
      AND (IFNULL(p_StandardFareChartId, 0) = 0 OR f.StandardFareChartId = p_StandardFareChartId)
    ORDER BY f.StandardFareChartId;
END$$

-- The fares of a BM, as his RM sees them.
CREATE OR REPLACE PROCEDURE Territory_Standard_Fare_Chart_Get_BY_RM(IN p_StandardFareChartId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    CALL Territory_Standard_Fare_Chart_Get(p_StandardFareChartId, p_EmployeeId);
END$$

-- The parent (p_EmployeeId) edits a fare and approves (1) or rejects (2) it; the caller reads the rows changed.
CREATE OR REPLACE PROCEDURE Territory_Standard_Fare_Chart_Approved_Status_RM(IN p_StandardFareChartId BIGINT, IN p_EmployeeId BIGINT, IN p_IsApproved INT,
    IN p_ModeOfTravel VARCHAR(100), IN p_DistanceInKM DECIMAL(18,2), IN p_Fare DECIMAL(18,2), IN p_TravelTypeId INT)
BEGIN
    UPDATE TerritoryStandardFareChart SET IsApproved = p_IsApproved, ModeOfTravel = p_ModeOfTravel, DistanceInKM = IFNULL(p_DistanceInKM, 0),
        Fare = IFNULL(p_Fare, 0), TravelTypeId = IFNULL(p_TravelTypeId, 0), ApprovedParentId = p_EmployeeId, ApprovalDateTime = NOW()
    WHERE StandardFareChartId = p_StandardFareChartId AND Status = 1;
END$$

CREATE OR REPLACE PROCEDURE EmployeeId_Get_by_TerritoryStandardFareChartId(IN p_StandardFareChartId BIGINT)
BEGIN
    SELECT EmployeeId FROM TerritoryStandardFareChart WHERE StandardFareChartId = p_StandardFareChartId;
END$$

-- The employee deletes one of his fares; the caller reads the rows changed.
CREATE OR REPLACE PROCEDURE Territory_standard_Fare_Chart_delete(IN p_StandardFareChartId BIGINT, IN p_EmployeeId BIGINT, IN p_IsApproved INT)
BEGIN
    UPDATE TerritoryStandardFareChart SET Status = 0
    WHERE StandardFareChartId = p_StandardFareChartId AND EmployeeId = p_EmployeeId AND Status = 1;
END$$

DELIMITER ;
