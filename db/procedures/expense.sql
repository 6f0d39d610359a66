-- Travel expense claims and their approval: the tours of a month to claim, the
-- execution detail of a tour (its travel, allowance and fares), other expenses with their receipt,
-- the claim, and its approval by the parent. A claim's status as the code gives it: "Upcoming"
-- until the meetings are finished, then "UnClaimed", "Claimed", "Claimed & Approved".
DELIMITER $$

-- ---------------------------------------------------------------- the lines of a tour to claim
-- v1: the lines of a plan, each with its meeting finished or not.
-- Full name: TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingFinish_4_ClaimExpense
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingF_65fe50dd(IN p_TourPlanId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.TourPlanId, d.BusinessPartnerId, d.IsMeetingFinished
    FROM TourPlanDetail d
    WHERE d.TourPlanId = p_TourPlanId
    ORDER BY d.TourPlanDetailId;
END$$

-- v2: the employee's lines of a plan, each with the employee's meeting finished or not.
-- Full name: TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingFinish_4_ClaimExpense_v2
CREATE OR REPLACE PROCEDURE TourPlan_Detail_Get_by_TourPlanId_4_Checking_IsMeetingF_2accb87b(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT d.TourPlanDetailId, d.TourPlanId, d.BusinessPartnerId, GREATEST(d.IsMeetingFinished, de.IsMeetingFinished) AS IsMeetingFinished
    FROM TourPlanDetail d
    JOIN TourPlanDetailEmployee de ON de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_EmployeeId
    WHERE d.TourPlanId = p_TourPlanId
    ORDER BY d.TourPlanDetailId;
END$$

-- ---------------------------------------------------------------- the travel of a line
-- The line (retailer or stockist, meeting option), its start and end, its trail (every place, or with
-- p_WholeTrail 0 the first and last places only), the kilometres travelled, and the day's allowance
-- (DA): the rate of the employee's designation at the kind of place that the plan's travels (other
-- expenses with a travel type) reach, the highest; without such a travel, the rate at the first kind
-- of place (HQ).
CREATE OR REPLACE PROCEDURE Tour_Travel_Details(IN p_EmployeeId BIGINT, IN p_TourPlanId BIGINT, IN p_TourPlanDetailsId BIGINT,
    IN p_WholeTrail TINYINT(1))
BEGIN
    DECLARE v_DA DECIMAL(18,2);
    SELECT tp.TourPlanName, d.BusinessName, d.FirstName, d.LastName, d.Code, d.CustomerTypeName, mo.OptionName
    FROM TourPlanDetailParty d
    JOIN TourPlan tp ON tp.TourPlanId = d.TourPlanId
    LEFT JOIN BMMeetingOptions mo ON mo.BMMeetingOptionsId = d.BMMeetingOptionId
    WHERE d.TourPlanDetailId = p_TourPlanDetailsId AND d.TourPlanId = p_TourPlanId;

    SELECT DATE_FORMAT(TourStartDateTime, '%d/%m/%Y %H:%i:%s') AS TourStartDateTime FROM TourPlanDetail WHERE TourPlanDetailId = p_TourPlanDetailsId;
    SELECT DATE_FORMAT(TourEndDateTime, '%d/%m/%Y %H:%i:%s') AS TourEndDateTime FROM TourPlanDetail WHERE TourPlanDetailId = p_TourPlanDetailsId;

    SELECT l.Latitude, l.Longitude FROM VisitDetailLatitudeLongitude l
    WHERE l.TourPlanDetailId = p_TourPlanDetailsId
      AND (p_WholeTrail = 1
           OR l.VisitDetailLatLongId IN ((SELECT MIN(VisitDetailLatLongId) FROM VisitDetailLatitudeLongitude WHERE TourPlanDetailId = p_TourPlanDetailsId),
                                         (SELECT MAX(VisitDetailLatLongId) FROM VisitDetailLatitudeLongitude WHERE TourPlanDetailId = p_TourPlanDetailsId)))
    ORDER BY l.VisitDetailLatLongId;

    SELECT IFNULL(SUM(KMTravelled), 0) AS KM FROM VisitDetailLatitudeLongitude WHERE TourPlanDetailId = p_TourPlanDetailsId;

    SET v_DA = (SELECT MAX(r.DailyAllowance) FROM ExpenseRate r
                JOIN EmployeeMaster e ON e.DesignationId = r.DesignationId
                JOIN TourPlanOtherExpense o ON o.TourPlanId = p_TourPlanId AND o.TravelType = CAST(r.LocationFilterId AS CHAR)
                WHERE e.EmployeeId = p_EmployeeId);
    IF v_DA IS NULL THEN
        SET v_DA = (SELECT r.DailyAllowance FROM ExpenseRate r JOIN EmployeeMaster e ON e.DesignationId = r.DesignationId
                    WHERE e.EmployeeId = p_EmployeeId ORDER BY r.LocationFilterId LIMIT 1);
    END IF;
    SELECT IFNULL(v_DA, 0) AS DA;
END$$

-- v1: the travel of a line with the first and last places of its trail.
CREATE OR REPLACE PROCEDURE Tour_Travel_Details_Get_By_DateTime_And_EmployeeId(IN p_EmployeeId BIGINT, IN p_TourPlanId BIGINT,
    IN p_TourPlanDetailsId BIGINT)
BEGIN
    CALL Tour_Travel_Details(p_EmployeeId, p_TourPlanId, p_TourPlanDetailsId, 0);
END$$

-- v2: the same, with the whole trail of the line (its first and last places and the way between).
CREATE OR REPLACE PROCEDURE Tour_Travel_Details_Get_By_DateTime_And_EmployeeId_v2(IN p_EmployeeId BIGINT, IN p_TourPlanId BIGINT,
    IN p_TourPlanDetailsId BIGINT)
BEGIN
    CALL Tour_Travel_Details(p_EmployeeId, p_TourPlanId, p_TourPlanDetailsId, 1);
END$$

-- The amount for the kilometres travelled at the rate of the designation and kind of place.
CREATE OR REPLACE PROCEDURE Get_Expense_Amount(IN p_DesignationId INT, IN p_LocationFilterId INT, IN p_TotalKmTravelled DOUBLE)
BEGIN
    SELECT ROUND(IFNULL((SELECT RatePerKM FROM ExpenseRate WHERE DesignationId = p_DesignationId AND LocationFilterId = p_LocationFilterId), 0)
                 * IFNULL(p_TotalKmTravelled, 0), 2) AS ExpenseAmount;
END$$

-- The fares of a plan's travels from the employee's approved standard fare chart: for each other
-- expense of the plan with a travel type, the employee's fare of that travel type and mode.
CREATE OR REPLACE PROCEDURE Offline_Field_Expenses_By_BM(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT o.TourPlanOtherExpenseId, f.StandardFareChartId, f.TerritoryBreakupId_From, f.TerritoryBreakupId_To,
           f.TravelTypeId, f.ModeOfTravel, f.DistanceInKM, f.Fare
    FROM TourPlanOtherExpense o
    JOIN TerritoryStandardFareChart f ON f.StandardFareChartId =
        (SELECT f2.StandardFareChartId FROM TerritoryStandardFareChart f2
         WHERE f2.EmployeeId = p_EmployeeId AND f2.Status = 1 AND f2.IsApproved = 1
           AND CAST(f2.TravelTypeId AS CHAR) = o.TravelType AND f2.ModeOfTravel = o.TravelMode
         ORDER BY f2.StandardFareChartId LIMIT 1)
    WHERE o.TourPlanId = p_TourPlanId
    ORDER BY o.TourPlanOtherExpenseId;
END$$

CREATE OR REPLACE PROCEDURE EmployeeMaster_Get_ISGPSStatus_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT EmployeeId, isGPSEnable AS IsGpsEnable FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId;
END$$

CREATE OR REPLACE PROCEDURE EmployeeMaster_GPS_Enable_Get(IN p_EmployeeId BIGINT)
BEGIN
    SELECT isGPSEnable FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId;
END$$

-- ---------------------------------------------------------------- other expenses
-- The other expenses of a plan, and one other expense of the employee or of one below them, with
-- their names (TourPlanOtherExpenseWithNames).
CREATE OR REPLACE PROCEDURE TourPlan_OtherExpense_Get_By_TourPlanId(IN p_TourPlanId BIGINT)
BEGIN
    SELECT * FROM TourPlanOtherExpenseWithNames WHERE TourPlanId = p_TourPlanId ORDER BY TourPlanOtherExpenseId;
END$$

CREATE OR REPLACE PROCEDURE TourPlan_OtherExpense_Get(IN p_TourPlanOtherExpenseId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT * FROM TourPlanOtherExpenseWithNames WHERE TourPlanOtherExpenseId = p_TourPlanOtherExpenseId
        AND TourPlanId IN (SELECT tp.TourPlanId FROM TourPlan tp JOIN EmployeeTeam t ON t.EmployeeId = tp.EmployeeId WHERE t.ManagerId = p_EmployeeId);
END$$

-- Saves an other expense (new when the id is 0); a save without a new receipt image keeps the
-- image it had. Gives its id. The caller passes the id as the app sent it: '' as for 0.
CREATE OR REPLACE PROCEDURE TourPlan_OtherExpense_Save_From_App(IN p_TourPlanOtherExpenseId VARCHAR(20), IN p_TourPlanId BIGINT,
    IN p_ExpenseTypeId INT, IN p_RecieptNo VARCHAR(100), IN p_ExpenseAmount DECIMAL(18,2), IN p_Remark VARCHAR(1000),
    IN p_ExpenseRecieptImageName VARCHAR(300), IN p_TravelType VARCHAR(50), IN p_TravelMode VARCHAR(100))
BEGIN
    DECLARE v_Id BIGINT DEFAULT IFNULL(CAST(NULLIF(TRIM(p_TourPlanOtherExpenseId), '') AS UNSIGNED), 0);
    IF v_Id = 0 THEN
        INSERT INTO TourPlanOtherExpense (TourPlanId, ExpenseTypeId, RecieptNo, ExpenseAmount, Remark, ExpenseRecieptImageName, TravelType, TravelMode)
        VALUES (p_TourPlanId, p_ExpenseTypeId, p_RecieptNo, IFNULL(p_ExpenseAmount, 0), p_Remark, p_ExpenseRecieptImageName, p_TravelType, p_TravelMode);
        SELECT LAST_INSERT_ID() AS TourPlanOtherExpenseId;
    ELSE
        UPDATE TourPlanOtherExpense SET TourPlanId = p_TourPlanId, ExpenseTypeId = p_ExpenseTypeId, RecieptNo = p_RecieptNo,
               ExpenseAmount = IFNULL(p_ExpenseAmount, 0), Remark = p_Remark,
               ExpenseRecieptImageName = IF(IFNULL(p_ExpenseRecieptImageName, '') = '', ExpenseRecieptImageName, p_ExpenseRecieptImageName),
               TravelType = p_TravelType, TravelMode = p_TravelMode
        WHERE TourPlanOtherExpenseId = v_Id;
        SELECT v_Id AS TourPlanOtherExpenseId;
    END IF;
END$$

CREATE OR REPLACE PROCEDURE TourPlan_OtherExpense_Delete(IN p_TourPlanOtherExpenseId BIGINT)
BEGIN
    DELETE FROM TourPlanOtherExpense WHERE TourPlanOtherExpenseId = p_TourPlanOtherExpenseId;
END$$

-- The number of other expenses that the plan has (0: none saved yet).
CREATE OR REPLACE PROCEDURE Check_OtherExpenses_Details_v2(IN p_TourPlanId BIGINT)
BEGIN
    SELECT COUNT(*) FROM TourPlanOtherExpense WHERE TourPlanId = p_TourPlanId;
END$$

-- The parent approves an amount of an other expense.
CREATE OR REPLACE PROCEDURE TourPlan_OtherExpense_ApproveUpdate_Other_Expense(IN p_TourplanOtherExpanseId BIGINT, IN p_ExpenseApprovedAmount DECIMAL(18,2))
BEGIN
    UPDATE TourPlanOtherExpense SET ApprovedAmount = IFNULL(p_ExpenseApprovedAmount, 0) WHERE TourPlanOtherExpenseId = p_TourplanOtherExpanseId;
END$$

-- ---------------------------------------------------------------- the claim and its approval
-- The employee claims the expense of a plan (new, or the plan's claim again: it waits for
-- approval again).
CREATE OR REPLACE PROCEDURE TourPlan_Expense_Save(IN p_TourplanExpenseId BIGINT, IN p_EmployeeId BIGINT, IN p_TourPlanId BIGINT,
    IN p_TotalExpense DECIMAL(18,2), IN p_IsClaimed TINYINT(1), IN p_DailyAllowance DECIMAL(18,2), IN p_Fare DECIMAL(18,2))
BEGIN
    IF IFNULL(p_TourplanExpenseId, 0) > 0 THEN
        UPDATE TourPlanExpense SET TotalExpense = IFNULL(p_TotalExpense, 0), IsClaimed = IFNULL(p_IsClaimed, 0),
               DailyAllowance = IFNULL(p_DailyAllowance, 0), Fare = IFNULL(p_Fare, 0)
        WHERE TourplanExpenseId = p_TourplanExpenseId;
    ELSE
        INSERT INTO TourPlanExpense (TourPlanId, EmployeeId, DailyAllowance, Fare, TotalExpense, IsClaimed)
        VALUES (p_TourPlanId, p_EmployeeId, IFNULL(p_DailyAllowance, 0), IFNULL(p_Fare, 0), IFNULL(p_TotalExpense, 0), IFNULL(p_IsClaimed, 0))
        ON DUPLICATE KEY UPDATE DailyAllowance = VALUES(DailyAllowance), Fare = VALUES(Fare), TotalExpense = VALUES(TotalExpense),
               IsClaimed = VALUES(IsClaimed), IsApproved = 0, ApprovedAmount = NULL, ApprovedBy = NULL, Remark = NULL, ApprovalDateTime = NULL;
    END IF;
END$$

-- v1: the claim of a plan (of the plan's employee first).
CREATE OR REPLACE PROCEDURE TourPlan_Expense_get_By_TourplanId(IN p_TourPlanId BIGINT)
BEGIN
    SELECT x.TourplanExpenseId, x.TourPlanId, x.EmployeeId, x.DailyAllowance, x.Fare, x.TotalExpense, x.IsClaimed, x.IsApproved,
           x.ApprovedAmount, x.Remark
    FROM TourPlanExpense x JOIN TourPlan tp ON tp.TourPlanId = x.TourPlanId
    WHERE x.TourPlanId = p_TourPlanId
    ORDER BY (x.EmployeeId = IFNULL(tp.EmployeeId, 0)) DESC, x.TourplanExpenseId;
END$$

-- v2: the employee's claim of a plan.
CREATE OR REPLACE PROCEDURE TourPlan_Expense_get_By_TourplanId_v2(IN p_TourPlanId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT TourplanExpenseId, TourPlanId, EmployeeId, DailyAllowance, Fare, TotalExpense, IsClaimed, IsApproved, ApprovedAmount, Remark
    FROM TourPlanExpense
    WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId;
END$$

-- The parent (ApprovedBy) approves (1) or rejects (2) the employee's claim of a plan, with the
-- allowance approved.
CREATE OR REPLACE PROCEDURE TourPlan_Expense_Approved_From_App(IN p_EmployeeId BIGINT, IN p_TourPlanId BIGINT, IN p_ApprovedAmount DECIMAL(18,2),
    IN p_ApprovedBy BIGINT, IN p_Remark VARCHAR(1000), IN p_IsApproved INT)
BEGIN
    UPDATE TourPlanExpense SET IsApproved = IFNULL(p_IsApproved, 0), ApprovedAmount = p_ApprovedAmount, ApprovedBy = p_ApprovedBy,
           Remark = p_Remark, ApprovalDateTime = NOW()
    WHERE TourPlanId = p_TourPlanId AND EmployeeId = p_EmployeeId;
END$$

-- The fare claimed for a plan.
CREATE OR REPLACE PROCEDURE TourPlan_TotalFare_Get_By_TourPlanId(IN p_TourPlanId BIGINT)
BEGIN
    SELECT IFNULL(SUM(Fare), 0) AS TotalFare FROM TourPlanExpense WHERE TourPlanId = p_TourPlanId AND IsClaimed = 1;
END$$

-- ---------------------------------------------------------------- the month's tours
-- v2: the employee's plans of a month with the type, other work, market and the claim's status.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2_BM(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate, tp.TourPlanType,
           (SELECT COUNT(*) FROM TourPlanDetailEmployee de WHERE de.TourPlanId = tp.TourPlanId AND de.EmployeeId = p_EmployeeId) AS BusinessPartnerCount,
           IFNULL(o.OtherFieldWorkName, '') AS OtherFieldWorkName, IFNULL(tp.OtherFieldWorkRemark, '') AS OtherFieldWorkRemark,
           IFNULL(m.TerritoryMarketName, '') AS MarketName,
           CASE WHEN NOT EXISTS (SELECT 1 FROM TourPlanDetail d JOIN TourPlanDetailEmployee de ON de.TourPlanDetailId = d.TourPlanDetailId
                                 WHERE d.TourPlanId = tp.TourPlanId AND de.EmployeeId = p_EmployeeId
                                   AND GREATEST(d.IsMeetingFinished, de.IsMeetingFinished) = 1) THEN 'Upcoming'
                WHEN x.IsClaimed = 1 AND x.IsApproved = 1 THEN 'Claimed & Approved'
                WHEN x.IsClaimed = 1 AND x.IsApproved = 0 THEN 'Claimed'
                ELSE 'UnClaimed' END AS ClaimStatus
    FROM TourPlan tp
    LEFT JOIN OtherFieldWork o ON o.OtherFieldWorkId = tp.OtherFieldWorkId
    LEFT JOIN TerritoryMarketDetail m ON m.TerritoryMarketDetailId = tp.TerritoryMarketDetailId
    LEFT JOIN TourPlanExpense x ON x.TourPlanId = tp.TourPlanId AND x.EmployeeId = p_EmployeeId
    WHERE TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId)
      AND MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear
    ORDER BY tp.TourPlanDate, tp.TourPlanId;
END$$

-- v2: a BM's plans of a month, for the parent to approve their claims.
CREATE OR REPLACE PROCEDURE TourPlan_Get_By_RM_From_BMID_TourMonthYear_v2_BM_New_1(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    SELECT tp.TourPlanId, tp.TourPlanName, tp.TourPlanDate,
           (SELECT COUNT(*) FROM TourPlanDetailEmployee de WHERE de.TourPlanId = tp.TourPlanId AND de.EmployeeId = p_EmployeeId) AS BPCount
    FROM TourPlan tp
    WHERE TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId)
      AND MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear
    ORDER BY tp.TourPlanDate, tp.TourPlanId;
END$$

-- The totals of the employee's claims of a month: the claimed total, fares and allowances.
CREATE OR REPLACE PROCEDURE TourPlan_Get_Total_Expenses_Monthwise_By_BM(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    SELECT IFNULL(SUM(x.TotalExpense), 0) AS TotalExpense, IFNULL(SUM(x.Fare), 0) AS TotalFare,
           IFNULL(SUM(x.DailyAllowance), 0) AS TotalDailyAllowance
    FROM TourPlanExpense x JOIN TourPlan tp ON tp.TourPlanId = x.TourPlanId
    WHERE x.EmployeeId = p_EmployeeId AND x.IsClaimed = 1
      AND MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear;
END$$

-- The other expenses approved on the employee's plans of a month.
CREATE OR REPLACE PROCEDURE TourPlan_Get_TotalOtherExpenses_Monthwise_By_BM(IN p_EmployeeId BIGINT, IN p_TourPlanMonth INT, IN p_TourPlanYear INT)
BEGIN
    SELECT IFNULL(SUM(o.ApprovedAmount), 0) AS TotalOtherExpense
    FROM TourPlanOtherExpense o JOIN TourPlan tp ON tp.TourPlanId = o.TourPlanId
    WHERE TourPlan_Of_Employee(tp.TourPlanId, p_EmployeeId)
      AND MONTH(tp.TourPlanDate) = p_TourPlanMonth AND YEAR(tp.TourPlanDate) = p_TourPlanYear;
END$$

DELIMITER ;
