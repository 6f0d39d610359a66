-- What the visit statistics read besides the tour plans, visits and orders: the
-- holidays of each state, the leave of employees, and the feedback that employees send from the app.
-- An employee is present on a day with a visit (statistics procedures); no table keeps attendance.

-- A holiday of a state. The holidays of an employee are those of the state of the employee's
-- headquarters location (SetHQLocation), else of the employee's own state (EmployeeMaster).
CREATE TABLE HolidayMaster (
    HolidayId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    HolidayName VARCHAR(200) NOT NULL,
    HolidayDate DATE NOT NULL,
    StateId BIGINT NOT NULL,
    KEY (StateId, HolidayDate)
);

-- A leave of an employee, from StartDate to EndDate (both days included).
CREATE TABLE EmployeeLeave (
    EmployeeLeaveId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NOT NULL,
    StartDate DATE NOT NULL,
    EndDate DATE NOT NULL,
    Reason VARCHAR(500) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    KEY (EmployeeId, StartDate)
);

-- Feedback sent from the app; ImageName is the address of its image (under feedback-image), or ''.
CREATE TABLE FeedBackDetails (
    FeedBackDetailsId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    EmployeeId BIGINT NOT NULL,
    Subject VARCHAR(200) NULL,
    Description VARCHAR(4000) NULL,
    ImageName VARCHAR(300) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);
