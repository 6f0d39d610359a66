-- Employees, their designations, headquarters, sign-in and pop-up messages.

CREATE TABLE DesignationMaster (
    DesignationId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DesignationName VARCHAR(50) NOT NULL
);

CREATE TABLE HQMaster (
    HeadQuaterId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HQName VARCHAR(100) NOT NULL,
    HQCode VARCHAR(20) NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE EmployeeMaster (
    EmployeeId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeCode VARCHAR(50) NOT NULL UNIQUE,
    FirstName VARCHAR(100) NOT NULL,
    LastName VARCHAR(100) NULL,
    DesignationId INT NOT NULL,
    ParentEmployeeId BIGINT NULL,
    HeadQuaterId INT NULL,
    ContactNo VARCHAR(20) NULL,
    EmailId VARCHAR(150) NULL,
    ProfilePhoto VARCHAR(200) NULL,
    isGPSEnable TINYINT(1) NOT NULL DEFAULT 1,
    AssetPolicyAgree TINYINT(1) NOT NULL DEFAULT 0,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- The sign-in of an employee or of a business partner (retailer): one of the two ids is set. The
-- password is stored as CryptorEngine.Encrypt(password, true) gives it.
CREATE TABLE Login (
    LoginId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NULL UNIQUE,
    BusinessPartnerId BIGINT NULL UNIQUE,
    Password VARCHAR(200) NULL,
    IsFirstTimeLogin TINYINT(1) NOT NULL DEFAULT 1,
    PasswordChangedDate DATETIME NULL
);

-- The location of an employee's headquarters, set from the app.
CREATE TABLE SetHQLocation (
    HQLocationId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NOT NULL UNIQUE,
    Latitude VARCHAR(30) NULL,
    Longitude VARCHAR(30) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Messages shown to employees once at sign-in, until they mark them.
CREATE TABLE PopUpMessage (
    MessageId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Description VARCHAR(1000) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE PopUpMessageEmployeeDetails (
    PopUpMessageEmployeeDetailId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    MessageId INT NOT NULL,
    EmployeeId BIGINT NOT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

INSERT INTO DesignationMaster (DesignationId, DesignationName) VALUES (1, 'BM'), (2, 'RM'), (3, 'ZM'), (4, 'NSM');
