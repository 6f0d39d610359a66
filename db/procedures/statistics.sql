-- Visit statistics and reports: the figures of an employee's day (plans, visits, orders),
-- attendance, leave and holidays, for the employee or the team under a manager.
-- The lines of a day that an employee is on: the lines of the employee's own plans (v1, TourPlan.
-- EmployeeId) and the lines the employee is linked to and not rejected (v2 and joint field work,
-- TourPlanDetailEmployee). A line is visited when its visit has started or been recorded (as
-- Visit_Get_By_EmployeeId lists visits). An employee is present on a day with a visited line or an
-- outing (Visit). The orders of an employee are those the employee took (Orders.EmployeeId), on the
-- day they were placed. Dates come as day, month and year, or as the text "d-M-yyyy".
DELIMITER $$

-- ---------------------------------------------------------------- the figures (used by the procedures below)
-- The lines from p_From to p_To that the employee is on; p_What 0 all of them, 1 the visited ones,
-- 2 those whose meeting is finished.
CREATE OR REPLACE FUNCTION Statistics_Lines(p_EmployeeId BIGINT, p_From DATE, p_To DATE, p_What INT) RETURNS INT READS SQL DATA
RETURN (SELECT COUNT(*) FROM TourPlan tp JOIN TourPlanDetail d ON d.TourPlanId = tp.TourPlanId
        WHERE tp.TourPlanDate BETWEEN p_From AND p_To
          AND (tp.EmployeeId = p_EmployeeId
               OR EXISTS (SELECT 1 FROM TourPlanDetailEmployee de
                          WHERE de.TourPlanDetailId = d.TourPlanDetailId AND de.EmployeeId = p_EmployeeId AND de.IsApproved <> 2))
          AND (p_What = 0 OR (p_What = 1 AND (d.VisitStatus > 0 OR d.VisitId IS NOT NULL)) OR (p_What = 2 AND d.IsMeetingFinished = 1)))$$

-- The number of the orders that the employee took from p_From to p_To.
CREATE OR REPLACE FUNCTION Statistics_Orders(p_EmployeeId BIGINT, p_From DATE, p_To DATE) RETURNS INT READS SQL DATA
RETURN (SELECT COUNT(*) FROM Orders WHERE EmployeeId = p_EmployeeId AND CreatedDateTime >= p_From AND CreatedDateTime < p_To + INTERVAL 1 DAY)$$

-- Their value.
CREATE OR REPLACE FUNCTION Statistics_Order_Value(p_EmployeeId BIGINT, p_From DATE, p_To DATE) RETURNS DECIMAL(18,2) READS SQL DATA
RETURN (SELECT IFNULL(SUM(TotalAmount), 0) FROM Orders WHERE EmployeeId = p_EmployeeId AND CreatedDateTime >= p_From AND CreatedDateTime < p_To + INTERVAL 1 DAY)$$

-- The day of the year, month and day given (NULL when there is no such day), and the first day of a month.
CREATE OR REPLACE FUNCTION Statistics_Day(p_Year INT, p_Month INT, p_Day INT) RETURNS DATE DETERMINISTIC
RETURN STR_TO_DATE(CONCAT_WS('-', p_Year, p_Month, p_Day), '%Y-%m-%d')$$

CREATE OR REPLACE FUNCTION Statistics_Month(p_Year INT, p_Month INT) RETURNS DATE DETERMINISTIC
RETURN MAKEDATE(p_Year, 1) + INTERVAL (p_Month - 1) MONTH$$

-- ---------------------------------------------------------------- attendance, leave, holidays
-- More than 0 when the employee was present on the day (a visited line, or an outing).
CREATE OR REPLACE PROCEDURE BM_Reports_Attendance_Statistics(IN p_Day INT, IN p_Month INT, IN p_Year INT, IN p_EmployeeId BIGINT)
BEGIN
    DECLARE v_Date DATE DEFAULT Statistics_Day(p_Year, p_Month, p_Day);
    SELECT Statistics_Lines(p_EmployeeId, v_Date, v_Date, 1)
           + (SELECT COUNT(*) FROM Visit WHERE EmployeeId = p_EmployeeId AND VisitDate = v_Date) AS Attendance;
END$$

-- The same for an RM (the lines an RM is on include the BMs' visits that the RM joins).
CREATE OR REPLACE PROCEDURE RM_Reports_Attendance_Statistics(IN p_Day INT, IN p_Month INT, IN p_Year INT, IN p_EmployeeId BIGINT)
BEGIN
    CALL BM_Reports_Attendance_Statistics(p_Day, p_Month, p_Year, p_EmployeeId);
END$$

-- The leaves of the employee; the dates as text dd-MM-yyyy (the callers read StartDate as text).
CREATE OR REPLACE PROCEDURE EmployeeLeave_Details_Get_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT EmployeeLeaveId, EmployeeId, DATE_FORMAT(StartDate, '%d-%m-%Y') AS StartDate, DATE_FORMAT(EndDate, '%d-%m-%Y') AS EndDate,
           DATEDIFF(EndDate, StartDate) + 1 AS NoOfDays, Reason
    FROM EmployeeLeave l WHERE EmployeeId = p_EmployeeId ORDER BY l.StartDate;
END$$

-- The number of the employee's leaves that cover the day ("d-M-yyyy", with or without leading zeros).
CREATE OR REPLACE PROCEDURE EmployeeLeave_Details_Get_By_EmployeeId_V1(IN p_EmployeeId BIGINT, IN p_Date VARCHAR(20))
BEGIN
    SELECT COUNT(*) AS LeaveCount FROM EmployeeLeave
    WHERE EmployeeId = p_EmployeeId AND STR_TO_DATE(p_Date, '%d-%m-%Y') BETWEEN StartDate AND EndDate;
END$$

-- The holidays of the employee's state (that of the headquarters location, else the employee's).
CREATE OR REPLACE PROCEDURE Get_Holiday_Details_StateWise_By_EmployeeID(IN p_EmployeeId BIGINT)
BEGIN
    SELECT h.HolidayId, h.HolidayName, h.HolidayDate, h.StateId, e.EmployeeId
    FROM EmployeeMaster e
    LEFT JOIN SetHQLocation l ON l.EmployeeId = e.EmployeeId
    JOIN HolidayMaster h ON h.StateId = COALESCE(l.StateId, e.StateId)
    WHERE e.EmployeeId = p_EmployeeId
    ORDER BY h.HolidayDate;
END$$

-- The number of those holidays on the day.
CREATE OR REPLACE PROCEDURE Get_Holiday_Details_StateWise_By_EmployeeID_Date_Wise(IN p_EmployeeId BIGINT, IN p_Day INT, IN p_Month INT, IN p_Year INT)
BEGIN
    SELECT COUNT(*) AS HolidayCount
    FROM EmployeeMaster e
    LEFT JOIN SetHQLocation l ON l.EmployeeId = e.EmployeeId
    JOIN HolidayMaster h ON h.StateId = COALESCE(l.StateId, e.StateId)
    WHERE e.EmployeeId = p_EmployeeId AND h.HolidayDate = Statistics_Day(p_Year, p_Month, p_Day);
END$$

-- ---------------------------------------------------------------- teams
-- The active BMs at any level under the RM.
CREATE OR REPLACE PROCEDURE Total_BM_FINDOUT_BY_RM(IN p_EmployeeId BIGINT)
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId AND Level > 0)
    SELECT e.EmployeeId, e.EmployeeCode, TRIM(CONCAT(e.FirstName, ' ', IFNULL(e.LastName, ''))) AS EmpName, e.HeadQuaterId
    FROM team t JOIN EmployeeMaster e ON e.EmployeeId = t.EmployeeId
    WHERE e.DesignationId = 1 AND e.Status = 1
    ORDER BY EmpName, e.EmployeeId;
END$$

-- For an NSM: the employees of the entity type (BM, RM, ZM, NSM; the designation's name or id) under
-- the NSM, headquarters-wise, with EmployeeDetail.
CREATE OR REPLACE PROCEDURE EmployeeMaster_Get_Detail_By_NSMEmployeeId(IN p_EmployeeId BIGINT, IN p_EntityType VARCHAR(50))
BEGIN
    CALL BusinessManager_List_Get_by_Parent_EmployeeId_N_Headquater_4_NSM(p_EmployeeId, p_EntityType);
END$$

-- ---------------------------------------------------------------- the figures of a day
-- The figures of one employee on each day: TotalBP the lines, VisitBP the visited ones, OrderCnt and
-- OrderValue the orders taken. Rownumber is the day of the month.

-- An RM's own day (the lines of the RM's plans and of the BMs' plans the RM joins): a row only when
-- the RM has a plan, a line or an order that day.
CREATE OR REPLACE PROCEDURE TourVisitEmployeeBusinessPartnerCount_1Days_JoinFieldWork_By_RM(IN p_EmployeeId BIGINT, IN p_Day INT,
    IN p_Month INT, IN p_Year INT)
BEGIN
    DECLARE v_Date DATE DEFAULT Statistics_Day(p_Year, p_Month, p_Day);
    SELECT s.* FROM (
        SELECT DAY(v_Date) AS Rownumber, Statistics_Lines(p_EmployeeId, v_Date, v_Date, 0) AS TotalBP,
               Statistics_Lines(p_EmployeeId, v_Date, v_Date, 1) AS VisitBP, DAY(v_Date) AS iDay, MONTH(v_Date) AS iMonth,
               YEAR(v_Date) AS iYear, p_EmployeeId AS EmployeeId, Statistics_Orders(p_EmployeeId, v_Date, v_Date) AS OrderCnt,
               Statistics_Order_Value(p_EmployeeId, v_Date, v_Date) AS OrderValue) s
    WHERE s.TotalBP > 0 OR s.OrderCnt > 0
       OR EXISTS (SELECT 1 FROM TourPlan tp WHERE tp.TourPlanDate = v_Date
                  AND (tp.EmployeeId = p_EmployeeId
                       OR EXISTS (SELECT 1 FROM TourPlanEmployee te WHERE te.TourPlanId = tp.TourPlanId AND te.EmployeeId = p_EmployeeId AND te.IsApproved <> 2)));
END$$

-- An employee's day, always a row (the month reports call it for each day of the month).
CREATE OR REPLACE PROCEDURE TourVisitEmployeeBusinessPartnerCount_Monthwise(IN p_EmployeeId BIGINT, IN p_Day INT, IN p_Month INT, IN p_Year INT)
BEGIN
    DECLARE v_Date DATE DEFAULT Statistics_Day(p_Year, p_Month, p_Day);
    SELECT DAY(v_Date) AS Rownumber, Statistics_Lines(p_EmployeeId, v_Date, v_Date, 0) AS TotalBP,
           Statistics_Lines(p_EmployeeId, v_Date, v_Date, 1) AS VisitBP, DAY(v_Date) AS iDay, MONTH(v_Date) AS iMonth,
           YEAR(v_Date) AS iYear, p_EmployeeId AS EmployeeId, Statistics_Orders(p_EmployeeId, v_Date, v_Date) AS OrderCnt,
           Statistics_Order_Value(p_EmployeeId, v_Date, v_Date) AS OrderValue;
END$$

-- A BM's last ten days, today the last (Rownumber 1 to 10).
CREATE OR REPLACE PROCEDURE TourVisitEmployeeBusinessPartnerCount_10Days(IN p_EmployeeId BIGINT)
BEGIN
    WITH RECURSIVE days AS (SELECT 1 AS n, CURDATE() - INTERVAL 9 DAY AS d UNION ALL SELECT n + 1, d + INTERVAL 1 DAY FROM days WHERE n < 10)
    SELECT n AS Rownumber, Statistics_Lines(p_EmployeeId, d, d, 0) AS TotalBP, Statistics_Lines(p_EmployeeId, d, d, 1) AS VisitBP,
           DAY(d) AS iDay, MONTH(d) AS iMonth, YEAR(d) AS iYear, p_EmployeeId AS EmployeeId,
           Statistics_Orders(p_EmployeeId, d, d) AS OrderCnt, Statistics_Order_Value(p_EmployeeId, d, d) AS OrderValue
    FROM days ORDER BY n;
END$$

-- A ZM's own day, with the ZM's name and code (the NSM's five-day view of a ZM).
-- Full name: TourVisitEmployeeBusinessPartnerCount_5Days_By_NSM_4_ZM_By_ZMEmployeeId
CREATE OR REPLACE PROCEDURE TourVisitEmployeeBusinessPartnerCount_5Days_By_NSM_4_ZM_14fc7b38(IN p_ZMEmployeeId BIGINT, IN p_Day INT,
    IN p_Month INT, IN p_Year INT)
BEGIN
    DECLARE v_Date DATE DEFAULT Statistics_Day(p_Year, p_Month, p_Day);
    SELECT DAY(v_Date) AS Rownumber, Statistics_Lines(e.EmployeeId, v_Date, v_Date, 0) AS TotalBP,
           Statistics_Lines(e.EmployeeId, v_Date, v_Date, 1) AS VisitBP, DAY(v_Date) AS iDay, MONTH(v_Date) AS iMonth, YEAR(v_Date) AS iYear,
           e.EmployeeId, TRIM(CONCAT(e.FirstName, ' ', IFNULL(e.LastName, ''))) AS EmpName, e.EmployeeCode,
           Statistics_Orders(e.EmployeeId, v_Date, v_Date) AS OrderCnt, Statistics_Order_Value(e.EmployeeId, v_Date, v_Date) AS OrderValue
    FROM EmployeeMaster e WHERE e.EmployeeId = p_ZMEmployeeId;
END$$

-- The day of each active employee of a designation (1 BM, 2 RM) at any level under the manager,
-- numbered by name (Rownumber 1, 2, ...).
CREATE OR REPLACE PROCEDURE TourVisitEmployeeBusinessPartnerCount_1Days_Team(IN p_EmployeeId BIGINT, IN p_Day INT, IN p_Month INT, IN p_Year INT,
    IN p_DesignationId INT)
BEGIN
    DECLARE v_Date DATE DEFAULT Statistics_Day(p_Year, p_Month, p_Day);
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId AND Level > 0)
    SELECT ROW_NUMBER() OVER (ORDER BY e.FirstName, e.LastName, e.EmployeeId) AS Rownumber,
           Statistics_Lines(e.EmployeeId, v_Date, v_Date, 0) AS TotalBP, Statistics_Lines(e.EmployeeId, v_Date, v_Date, 1) AS VisitBP,
           DAY(v_Date) AS iDay, MONTH(v_Date) AS iMonth, YEAR(v_Date) AS iYear, e.EmployeeId,
           TRIM(CONCAT(e.FirstName, ' ', IFNULL(e.LastName, ''))) AS EmpName, e.EmployeeCode,
           Statistics_Orders(e.EmployeeId, v_Date, v_Date) AS OrderCnt, Statistics_Order_Value(e.EmployeeId, v_Date, v_Date) AS OrderValue
    FROM team t JOIN EmployeeMaster e ON e.EmployeeId = t.EmployeeId
    WHERE e.DesignationId = p_DesignationId AND e.Status = 1
    ORDER BY Rownumber;
END$$

-- The BMs under an RM.
CREATE OR REPLACE PROCEDURE TourVisitEmployeeBusinessPartnerCount_1Days_By_RM(IN p_EmployeeId BIGINT, IN p_Day INT, IN p_Month INT, IN p_Year INT)
BEGIN
    CALL TourVisitEmployeeBusinessPartnerCount_1Days_Team(p_EmployeeId, p_Day, p_Month, p_Year, 1);
END$$

-- The BMs under a ZM.
CREATE OR REPLACE PROCEDURE TourVisitEmployeeBusinessPartnerCount_1Days_By_ZM_4_BM(IN p_EmployeeId BIGINT, IN p_Day INT, IN p_Month INT, IN p_Year INT)
BEGIN
    CALL TourVisitEmployeeBusinessPartnerCount_1Days_By_RM(p_EmployeeId, p_Day, p_Month, p_Year);
END$$

-- The BMs under an NSM.
CREATE OR REPLACE PROCEDURE TourVisitEmployeeBusinessPartnerCount_1Days_By_NSM_4_BM(IN p_EmployeeId BIGINT, IN p_Day INT, IN p_Month INT, IN p_Year INT)
BEGIN
    CALL TourVisitEmployeeBusinessPartnerCount_1Days_By_RM(p_EmployeeId, p_Day, p_Month, p_Year);
END$$

-- The RMs under a ZM.
CREATE OR REPLACE PROCEDURE TourVisitEmployeeBusinessPartnerCount_1Days_By_ZM_4_RM(IN p_EmployeeId BIGINT, IN p_Day INT, IN p_Month INT, IN p_Year INT)
BEGIN
    CALL TourVisitEmployeeBusinessPartnerCount_1Days_Team(p_EmployeeId, p_Day, p_Month, p_Year, 2);
END$$

-- ---------------------------------------------------------------- BM statistics and calls
-- A BM's year: the first result the number of the BM's retailers, orders and visits of the year;
-- then one result for each month (1 to 12) with the value of its orders. (The designation and code
-- that the caller passes change nothing.)
CREATE OR REPLACE PROCEDURE Get_BM_Statictics(IN p_DesignationId INT, IN p_EmployeeCode VARCHAR(50), IN p_EmployeeId BIGINT, IN p_Year INT)
BEGIN
    DECLARE v_From DATE DEFAULT MAKEDATE(p_Year, 1);
    DECLARE v_Month INT DEFAULT 0;
    SELECT (SELECT COUNT(*) FROM BusinessPartnerMaster WHERE EmployeeId = p_EmployeeId AND Status = 1) AS TotalBusinessPartners,
           Statistics_Orders(p_EmployeeId, v_From, v_From + INTERVAL 1 YEAR - INTERVAL 1 DAY) AS TotalOrders,
           Statistics_Lines(p_EmployeeId, v_From, v_From + INTERVAL 1 YEAR - INTERVAL 1 DAY, 1) AS TotalVisits;
    WHILE v_Month < 12 DO
        SELECT DATE_FORMAT(v_From + INTERVAL v_Month MONTH, '%b') AS MonthName,
               Statistics_Order_Value(p_EmployeeId, v_From + INTERVAL v_Month MONTH, LAST_DAY(v_From + INTERVAL v_Month MONTH)) AS TotalAmount;
        SET v_Month = v_Month + 1;
    END WHILE;
END$$

-- The number of the employee's visits in the month.
CREATE OR REPLACE PROCEDURE Get_BM_Visited_Total(IN p_EmployeeId BIGINT, IN p_Year INT, IN p_Month INT)
BEGIN
    DECLARE v_From DATE DEFAULT Statistics_Month(p_Year, p_Month);
    SELECT Statistics_Lines(p_EmployeeId, v_From, LAST_DAY(v_From), 1) AS TotalMonthlyVisit;
END$$

-- The number of the orders the employee took in the month.
CREATE OR REPLACE PROCEDURE Get_BM_Monthly_Order_Total(IN p_EmployeeId BIGINT, IN p_Year INT, IN p_Month INT)
BEGIN
    DECLARE v_From DATE DEFAULT Statistics_Month(p_Year, p_Month);
    SELECT Statistics_Orders(p_EmployeeId, v_From, LAST_DAY(v_From)) AS TotalMonthlyOrders;
END$$

-- A BM's calls (the lines of the plans) on each of the p_days days of the month: all of them, those
-- whose meeting is finished, and the others (pending), in three results.
CREATE OR REPLACE PROCEDURE Get_BM_Calls_Statictics(IN p_EmployeeId BIGINT, IN p_Year INT, IN p_Month INT, IN p_days INT)
BEGIN
    DECLARE v_From DATE DEFAULT Statistics_Month(p_Year, p_Month);
    WITH RECURSIVE days AS (SELECT v_From AS VisitDate UNION ALL SELECT VisitDate + INTERVAL 1 DAY FROM days WHERE VisitDate < v_From + INTERVAL (p_days - 1) DAY)
    SELECT VisitDate, Statistics_Lines(p_EmployeeId, VisitDate, VisitDate, 0) AS TotalBM FROM days ORDER BY VisitDate;
    WITH RECURSIVE days AS (SELECT v_From AS VisitDate UNION ALL SELECT VisitDate + INTERVAL 1 DAY FROM days WHERE VisitDate < v_From + INTERVAL (p_days - 1) DAY)
    SELECT VisitDate, Statistics_Lines(p_EmployeeId, VisitDate, VisitDate, 2) AS TotalMeetingFinished FROM days ORDER BY VisitDate;
    WITH RECURSIVE days AS (SELECT v_From AS VisitDate UNION ALL SELECT VisitDate + INTERVAL 1 DAY FROM days WHERE VisitDate < v_From + INTERVAL (p_days - 1) DAY)
    SELECT VisitDate, Statistics_Lines(p_EmployeeId, VisitDate, VisitDate, 0) - Statistics_Lines(p_EmployeeId, VisitDate, VisitDate, 2) AS TotalMeetingPending
    FROM days ORDER BY VisitDate;
END$$

-- A BM's calls in each month of the year (MonthName is the month's number).
CREATE OR REPLACE PROCEDURE Get_BM_Calls_Statictics_year(IN p_EmployeeId BIGINT, IN p_Year INT)
BEGIN
    WITH RECURSIVE months AS (SELECT 1 AS m UNION ALL SELECT m + 1 FROM months WHERE m < 12)
    SELECT m AS MonthName, Statistics_Lines(p_EmployeeId, Statistics_Month(p_Year, m),
                                            LAST_DAY(Statistics_Month(p_Year, m)), 0) AS TotalBM
    FROM months ORDER BY m;
END$$

DELIMITER ;
