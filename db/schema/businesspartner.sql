-- Business partners (retailers), kept by employees.

CREATE TABLE BusinessPartnerMaster (
    BusinessPartnerId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NOT NULL,
    BusinessName VARCHAR(200) NOT NULL,
    CustomerTypeId INT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    StateId BIGINT NULL,
    CityId BIGINT NULL,
    CityAreaId BIGINT NULL,
    AreaTerritoryId BIGINT NULL,
    ContactNo VARCHAR(20) NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
