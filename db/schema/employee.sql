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
    -- The profile that the employee keeps from the app (EmailId is the official e-mail).
    MiddleName VARCHAR(100) NULL,
    Gender VARCHAR(10) NULL,
    DateOfBirth DATE NULL,
    MaritalStatus VARCHAR(20) NULL,
    BloodGroup VARCHAR(10) NULL,
    SpouseName VARCHAR(100) NULL,
    Qualification VARCHAR(100) NULL,
    AadharCardNo VARCHAR(20) NULL,
    DateOfJoining DATE NULL,
    DateOfResignation DATE NULL,
    LastDateOfWork DATE NULL,
    PrimaryVehicleDetail VARCHAR(100) NULL,
    Address1 VARCHAR(300) NULL,
    Address2 VARCHAR(300) NULL,
    StateId BIGINT NULL,
    CityId BIGINT NULL,
    PinCode VARCHAR(10) NULL,
    CityAreaId BIGINT NULL,
    OtherEmailId VARCHAR(150) NULL,
    PanCardNo VARCHAR(20) NULL,
    BankName VARCHAR(100) NULL,
    BankBranch VARCHAR(100) NULL,
    BankAccountNo VARCHAR(30) NULL,
    IFSCCode VARCHAR(20) NULL,
    EmergencyContactNo VARCHAR(20) NULL,
    UANPFNo VARCHAR(30) NULL,
    Remark VARCHAR(500) NULL,
    TotalExperience VARCHAR(20) NULL,
    LastCompany VARCHAR(100) NULL,
    LastDesignation VARCHAR(100) NULL,
    DepartmentId INT NULL,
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
    HeadQuaterName VARCHAR(100) NULL,
    Address1 VARCHAR(300) NULL,
    Address2 VARCHAR(300) NULL,
    Landmark VARCHAR(200) NULL,
    StateId BIGINT NULL,
    CityId BIGINT NULL,
    PinCode VARCHAR(10) NULL,
    AreaTerritoryId BIGINT NULL,
    CityAreaId BIGINT NULL,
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

INSERT INTO DesignationMaster (DesignationId, DesignationName) VALUES
    (1, 'Business Manager'), (2, 'Region Manager'), (3, 'Zone Manager'), (4, 'National Sales Manager');

-- Departments of the company (an employee's DepartmentId).
CREATE TABLE DepartmentMaster (
    DepartmentId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DepartmentName VARCHAR(100) NOT NULL
);

-- The company's devices (assets) handed to an employee; the asset policy covers them.
CREATE TABLE AssetDeviceMaster (
    AssetDeviceId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NOT NULL,
    DeviceName VARCHAR(100) NOT NULL,
    DeviceID VARCHAR(100) NULL,
    SerialNo VARCHAR(100) NULL,
    IMEINo VARCHAR(50) NULL,
    MACID VARCHAR(50) NULL,
    Model VARCHAR(100) NULL,
    PartNo VARCHAR(100) NULL
);

-- Notifications from one employee to another (e.g. to the parent); Status 1 once read.
CREATE TABLE Notification (
    MessageId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SenderEmployeeId BIGINT NOT NULL,
    MessageText VARCHAR(500) NOT NULL,
    EventName VARCHAR(200) NULL,
    ReceiverEmployeeId BIGINT NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 0,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
