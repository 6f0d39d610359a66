-- Tour plans of employees: a plan per day, and its details (the retailers, stockists or other
-- field work of that day), which field visits then record.

CREATE TABLE TourPlan (
    TourPlanId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NOT NULL,
    TourPlanName VARCHAR(200) NULL,
    TourPlanDate DATE NOT NULL,
    Remark VARCHAR(1000) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE TourPlanDetail (
    TourPlanDetailId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TourPlanId BIGINT NOT NULL,
    BusinessPartnerId BIGINT NULL,
    StockistId BIGINT NULL,
    OtherFieldWorkId INT NULL
);
