-- Tour plans of employees: a plan per day, and its lines (the retailers or stockists of that
-- day), which field visits then record. Status (IsApproved): 0 pending, 1 approved, 2 rejected.
-- The first app (v1) keeps the employee of a plan in TourPlan.EmployeeId and the status in
-- TourPlan/TourPlanDetail.IsApproved; the v2 app links each employee of a plan (the BM, and an RM or
-- ZM who joins it) in TourPlanEmployee and each employee of a line in TourPlanDetailEmployee, each
-- with the status of that employee.

-- TourPlanType (v2): 0 field work, 1 other work (OtherFieldWorkId), 2 a beat (TerritoryMarketDetailId),
-- 3 areas; WeekOfMonth as DateTime.GetWeekOfMonth() gives it.
CREATE TABLE TourPlan (
    TourPlanId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NULL,
    TourPlanName VARCHAR(200) NULL,
    TourPlanDate DATE NOT NULL,
    PreferredDay VARCHAR(20) NULL,
    WeekOfMonth INT NULL,
    Remark VARCHAR(1000) NULL,
    StateId BIGINT NULL,
    CityId BIGINT NULL,
    CityAreaId BIGINT NULL,
    CustomerTypeId INT NULL,
    RMEmployeeId BIGINT NULL,
    ZMEmployeeId BIGINT NULL,
    TourPlanType INT NOT NULL DEFAULT 0,
    TerritoryMarketDetailId BIGINT NULL,
    OtherFieldWorkId INT NULL,
    OtherFieldWorkRemark VARCHAR(1000) NULL,
    IsApproved INT NOT NULL DEFAULT 0,
    ApprovalDateTime DATETIME NULL,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY (EmployeeId, TourPlanDate),
    KEY (TourPlanDate)
);

CREATE TABLE TourPlanDetail (
    TourPlanDetailId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TourPlanId BIGINT NOT NULL,
    -- a retailer, or a stockist (StockistMaster) when IsStockist is set
    BusinessPartnerId BIGINT NULL,
    CustomerTypeId INT NULL,
    IsStockist TINYINT(1) NOT NULL DEFAULT 0,
    IsApproved INT NOT NULL DEFAULT 0,
    RMEmployeeId BIGINT NULL,
    ZMEmployeeId BIGINT NULL,
    -- the line of a BM's plan that this line of an RM's or ZM's plan joins (joint field work)
    JointTourPlanDetailId BIGINT NULL,
    -- The visit of the line (field visits): status 1 started, 2 reached, 3 meeting started,
    -- 4 meeting finished, 5/6 ended otherwise; its times, meeting option and who it met.
    VisitId BIGINT NULL,
    VisitStatus INT NOT NULL DEFAULT 0,
    BMMeetingOptionId INT NULL,
    OtherRemark VARCHAR(1000) NULL,
    TourStartDateTime DATETIME NULL,
    TourReachedDestinationDateTime DATETIME NULL,
    TourMeetingStartedDateTime DATETIME NULL,
    TourEndDateTime DATETIME NULL,
    IsMeetingFinished TINYINT(1) NOT NULL DEFAULT 0,
    VisitMeetingPersonName VARCHAR(200) NULL,
    IsMeetingWithOwner TINYINT(1) NOT NULL DEFAULT 0,
    KEY (TourPlanId)
);

-- v2: the employees of a plan, each with the status of the plan for that employee.
CREATE TABLE TourPlanEmployee (
    TourPlanEmployeeId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TourPlanId BIGINT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    IsApproved INT NOT NULL DEFAULT 0,
    Remark VARCHAR(1000) NULL,
    ApprovedParentId BIGINT NULL,
    ApprovalDateTime DATETIME NULL,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UNIQUE KEY (TourPlanId, EmployeeId),
    KEY (EmployeeId)
);

-- v2: the employees of a line (the BM, and an RM or ZM visiting with the BM), each with a status.
CREATE TABLE TourPlanDetailEmployee (
    TourPlanDetailEmployeeId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TourPlanDetailId BIGINT NOT NULL,
    TourPlanId BIGINT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    IsApproved INT NOT NULL DEFAULT 0,
    -- field visits: an RM or ZM who joins the visit in the field (QR scan, travel with the
    -- parent) is linked here approved; the employee's meeting on the visit is finished
    IsMeetingFinished TINYINT(1) NOT NULL DEFAULT 0,
    UNIQUE KEY (TourPlanDetailId, EmployeeId),
    KEY (TourPlanId, EmployeeId)
);
