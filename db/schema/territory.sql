-- The territory that an employee sets up: breakups of the headquarters, markets with their
-- retailers, and the standard fares between breakups.

CREATE TABLE TerritoryType (
    TerritoryTypeId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TerritoryTypeName VARCHAR(100) NOT NULL
);

CREATE TABLE TerritoryBreakup (
    TerritoryBreakupId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TerritoryTypeId INT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    TerritoryBreakupName VARCHAR(200) NOT NULL
);

CREATE TABLE TerritoryMarketDetail (
    TerritoryMarketDetailId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TerritoryBreakupId BIGINT NULL,
    EmployeeId BIGINT NOT NULL,
    MarketName VARCHAR(200) NOT NULL
);

CREATE TABLE TerritoryMarketBusinessPartner (
    TerritoryMarketBusinessPartnerId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TerritoryMarketDetailId BIGINT NOT NULL,
    BusinessPartnerId BIGINT NOT NULL
);
