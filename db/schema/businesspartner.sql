-- Business partners (retailers), kept by employees, with their schemes, OTP sessions and the log of
-- forgotten-password messages. Their sign-in is a row of Login (employee.sql) with BusinessPartnerId set.

CREATE TABLE BusinessPartnerMaster (
    BusinessPartnerId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Code VARCHAR(50) NOT NULL,
    FirstName VARCHAR(100) NULL,
    MiddleName VARCHAR(100) NULL,
    LastName VARCHAR(100) NULL,
    BusinessName VARCHAR(200) NOT NULL,
    CustomerTypeId INT NOT NULL,
    EmployeeId BIGINT NOT NULL,                   -- the employee (BM) who keeps the retailer
    RegistrationDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    SchemeOpted TINYINT(1) NOT NULL DEFAULT 0,
    SchemeId BIGINT NULL,
    Phone1 VARCHAR(20) NULL,
    Phone2 VARCHAR(20) NULL,
    EmailId VARCHAR(150) NULL,
    Address1 VARCHAR(300) NULL,
    Address2 VARCHAR(300) NULL,
    Landmark VARCHAR(200) NULL,
    StateId BIGINT NULL,
    CityId BIGINT NULL,
    CityAreaId BIGINT NULL,
    AreaTerritoryId BIGINT NULL,
    PinCode VARCHAR(10) NULL,
    Latitude VARCHAR(30) NULL,
    Longitude VARCHAR(30) NULL,
    PANCardNo VARCHAR(20) NULL,
    DLNo VARCHAR(50) NULL,
    BestDaytoVisit VARCHAR(100) NULL,
    BusinessCapacity VARCHAR(100) NULL,
    Classification VARCHAR(50) NULL,
    CreditDays INT NULL,
    CreditLimit DECIMAL(18,2) NULL,
    SiteLocation VARCHAR(300) NULL,
    CaptureLocation VARCHAR(300) NULL,
    Remark VARCHAR(500) NULL,
    IsApproved TINYINT NOT NULL DEFAULT 0,        -- 0 pending, 1 approved, 2 rejected (by the parent employee)
    ApprovalRemark VARCHAR(500) NULL,
    ApprovalDateTime DATETIME NULL,
    LockLocation TINYINT(1) NOT NULL DEFAULT 0,   -- set by the admin: the location can no longer be changed
    IsDelete TINYINT(1) NOT NULL DEFAULT 0,       -- the employee asked the admin to delete the retailer
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The scheme that a retailer opted for at registration, with the code generated for it.
CREATE TABLE BusinessPartnerSchemes (
    BusinessPartnerSchemeId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    BusinessPartnerId BIGINT NOT NULL,
    SchemeId BIGINT NOT NULL,
    SchemeCode VARCHAR(50) NOT NULL,
    SchemeCodeDate DATETIME NOT NULL,
    IsRedeemed TINYINT(1) NOT NULL DEFAULT 0
);

-- The OTP of a retailer's sign-in (one row per retailer) and whether it has been verified.
CREATE TABLE RetailerApp_OTPSession (
    OTPSessionId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    BusinessPartnerId BIGINT NOT NULL UNIQUE,
    OTP VARCHAR(10) NOT NULL,
    OTPVerified TINYINT(1) NOT NULL DEFAULT 0,
    SMSResponse VARCHAR(1000) NULL,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Each forgotten-password SMS sent to a retailer: the gateway URL (secrets masked) and its answer.
CREATE TABLE ForgotPassword_Request_Response (
    ForgotPasswordRequestId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    BusinessPartnerId BIGINT NOT NULL,
    RequestURL VARCHAR(1000) NOT NULL,
    Response VARCHAR(2000) NULL,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
