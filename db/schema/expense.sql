-- Travel expenses of tour plans: the other expenses of a plan with their receipt
-- image, an employee's claim of a plan's expense and its approval by the parent, and the expense
-- rates by designation and place of work.

-- An other expense of a plan (food, lodging, a travel, ...). The receipt image is a file under the
-- site's expense-type folder. TravelType (a TravelTypeId) and TravelMode give the kind of travel,
-- which the standard fare chart prices. ApprovedAmount: what the parent approves of it.
CREATE TABLE TourPlanOtherExpense (
    TourPlanOtherExpenseId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TourPlanId BIGINT NOT NULL,
    ExpenseTypeId INT NOT NULL,
    RecieptNo VARCHAR(100) NULL,
    ExpenseAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    ApprovedAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    Remark VARCHAR(1000) NULL,
    ExpenseRecieptImageName VARCHAR(300) NULL,
    TravelType VARCHAR(50) NULL,
    TravelMode VARCHAR(100) NULL,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY (TourPlanId)
);

-- An employee's claim of the expense of a plan: the daily allowance, the fare and the total (the
-- allowance and the other expenses); the parent approves (1) or rejects (2) it, with the
-- allowance approved (ApprovedAmount).
CREATE TABLE TourPlanExpense (
    TourplanExpenseId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TourPlanId BIGINT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    DailyAllowance DECIMAL(18,2) NOT NULL DEFAULT 0,
    Fare DECIMAL(18,2) NOT NULL DEFAULT 0,
    TotalExpense DECIMAL(18,2) NOT NULL DEFAULT 0,
    IsClaimed TINYINT(1) NOT NULL DEFAULT 0,
    IsApproved INT NOT NULL DEFAULT 0,
    ApprovedAmount DECIMAL(18,2) NULL,
    ApprovedBy BIGINT NULL,
    Remark VARCHAR(1000) NULL,
    ApprovalDateTime DATETIME NULL,
    UNIQUE KEY (TourPlanId, EmployeeId),
    KEY (EmployeeId)
);

-- The rates of a designation at a kind of place of work (LocationFilterId: a TravelTypeId, as
-- HQ, EX-HQ, out station): the daily allowance, and the amount per kilometre travelled.
CREATE TABLE ExpenseRate (
    ExpenseRateId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DesignationId INT NOT NULL,
    LocationFilterId INT NOT NULL,
    DailyAllowance DECIMAL(18,2) NOT NULL DEFAULT 0,
    RatePerKM DECIMAL(18,2) NOT NULL DEFAULT 0,
    UNIQUE KEY (DesignationId, LocationFilterId)
);
