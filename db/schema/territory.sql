-- The territory that an employee sets up: breakups of the headquarters, markets with their
-- retailers, and the standard fares between breakups. Isapproved: 0 pending, 1 approved, 2
-- rejected (by the parent, ApprovedParentId). Status 0 marks a deleted row.

CREATE TABLE TerritoryType (
    TerritoryTypeId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TerritoryTypeName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE TerritoryBreakup (
    TerritoryBreakupId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TerritoryTypeId INT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    TerritoryBreakupName VARCHAR(200) NOT NULL,
    IsHillstation TINYINT(1) NOT NULL DEFAULT 0,
    Isapproved INT NOT NULL DEFAULT 0,
    ApprovedParentId BIGINT NULL,
    ApprovalDateTime DATETIME NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- IsDelete: the employee asked the admin to delete the market.
CREATE TABLE TerritoryMarketDetail (
    TerritoryMarketDetailId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NOT NULL,
    TerritoryMarketName VARCHAR(200) NOT NULL,
    Isapproved INT NOT NULL DEFAULT 0,
    ApprovedParentId BIGINT NULL,
    ApprovalDateTime DATETIME NULL,
    IsDelete TINYINT(1) NOT NULL DEFAULT 0,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE TerritoryMarketBusinessPartner (
    TerritoryMarketBusinessPartnerId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TerritoryMarketDetailId BIGINT NOT NULL,
    BusinessPartnerId BIGINT NOT NULL,
    CustomerTypeId INT NULL,
    IsStockist TINYINT(1) NOT NULL DEFAULT 0
);

-- The fare that an employee travels for between two breakups (his own, or his team's).
CREATE TABLE TerritoryStandardFareChart (
    StandardFareChartId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TerritoryBreakupId_From BIGINT NOT NULL,
    TerritoryBreakupId_To BIGINT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    ModeOfTravel VARCHAR(100) NULL,
    DistanceInKM DECIMAL(18,2) NOT NULL DEFAULT 0,
    Fare DECIMAL(18,2) NOT NULL DEFAULT 0,
    IsActualFare TINYINT(1) NOT NULL DEFAULT 0,
    TravelTypeId INT NOT NULL DEFAULT 0,
    IsApproved INT NOT NULL DEFAULT 0,
    ApprovedParentId BIGINT NULL,
    ApprovalDateTime DATETIME NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

INSERT INTO TerritoryType (TerritoryTypeId, TerritoryTypeName) VALUES (1, 'HQ'), (2, 'EX-HQ'), (3, 'OUT STATION');
