-- Views that several procedures read (loaded after the tables: this file's name sorts last).

-- A line of a tour plan with its party: the retailer (BusinessPartnerMaster) of BusinessPartnerId, or
-- the stockist (StockistMaster) when IsStockist is set; a stockist is approved and has no last name.
-- With the names of the line's customer type and of the party's area and state.
CREATE OR REPLACE VIEW TourPlanDetailParty AS
SELECT d.*, IF(d.IsStockist = 1, s.StockistCode, bp.Code) AS Code,
       IF(d.IsStockist = 1, s.StockistName, bp.FirstName) AS FirstName, IF(d.IsStockist = 1, '', bp.LastName) AS LastName,
       IF(d.IsStockist = 1, s.StockistName, bp.BusinessName) AS BusinessName,
       IF(d.IsStockist = 1, 1, bp.IsApproved) AS BPIsApproved, bp.Latitude, bp.Longitude,
       IF(d.IsStockist = 1, s.ContactNo, bp.Phone1) AS Mobile,
       ct.CustomerTypeName, ca.CityAreaName AS AreaName, st.StateName
FROM TourPlanDetail d
LEFT JOIN BusinessPartnerMaster bp ON d.IsStockist = 0 AND bp.BusinessPartnerId = d.BusinessPartnerId
LEFT JOIN StockistMaster s ON d.IsStockist = 1 AND s.StockistId = d.BusinessPartnerId
LEFT JOIN CustomerTypeMaster ct ON ct.CustomerTypeId = d.CustomerTypeId
LEFT JOIN CityAreaMaster ca ON ca.CityAreaId = IF(d.IsStockist = 1, s.CityAreaId, bp.CityAreaId)
LEFT JOIN StateMaster st ON st.StateId = IF(d.IsStockist = 1, s.StateId, bp.StateId);

-- A retailer with the names of its customer type, state, city and area.
CREATE OR REPLACE VIEW BusinessPartnerWithNames AS
SELECT bp.*, ct.CustomerTypeName, st.StateName, ci.CityName, ca.CityAreaName
FROM BusinessPartnerMaster bp
LEFT JOIN CustomerTypeMaster ct ON ct.CustomerTypeId = bp.CustomerTypeId
LEFT JOIN StateMaster st ON st.StateId = bp.StateId
LEFT JOIN CityMaster ci ON ci.CityId = bp.CityId
LEFT JOIN CityAreaMaster ca ON ca.CityAreaId = bp.CityAreaId;

-- A stockist with the names of its headquarters, state, city and area.
CREATE OR REPLACE VIEW StockistWithNames AS
SELECT s.*, h.HQName, st.StateName, ci.CityName, ca.CityAreaName
FROM StockistMaster s
LEFT JOIN HQMaster h ON h.HeadQuaterId = s.HeadQuaterId
LEFT JOIN StateMaster st ON st.StateId = s.StateId
LEFT JOIN CityMaster ci ON ci.CityId = s.CityId
LEFT JOIN CityAreaMaster ca ON ca.CityAreaId = s.CityAreaId;

-- An other expense of a plan with the names of its expense type and travel type ('' for none).
CREATE OR REPLACE VIEW TourPlanOtherExpenseWithNames AS
SELECT o.TourPlanOtherExpenseId, o.TourPlanId, o.ExpenseTypeId, et.ExpenseTypeName, o.RecieptNo, o.ExpenseAmount, o.ApprovedAmount,
       o.Remark, o.ExpenseRecieptImageName, o.TravelType, IFNULL(tt.TravelTypeName, '') AS TravelTypeName, o.TravelMode, o.CreatedDateTime
FROM TourPlanOtherExpense o
LEFT JOIN ExpenseTypeMaster et ON et.ExpenseTypeId = o.ExpenseTypeId
LEFT JOIN TravelType tt ON CAST(tt.TravelTypeId AS CHAR) = o.TravelType;

-- Every employee (ManagerId) with the employees below them at any depth (Level 1, 2, ...) and
-- themself (Level 0).
CREATE OR REPLACE VIEW EmployeeTeam AS
WITH RECURSIVE team AS (
    SELECT EmployeeId AS ManagerId, EmployeeId, HeadQuaterId, 0 AS Level FROM EmployeeMaster
    UNION ALL
    SELECT t.ManagerId, e.EmployeeId, e.HeadQuaterId, t.Level + 1 FROM team t JOIN EmployeeMaster e ON e.ParentEmployeeId = t.EmployeeId
    WHERE t.Level < 10
)
SELECT ManagerId, EmployeeId, HeadQuaterId, Level FROM team;
