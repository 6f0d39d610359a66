-- Notifications, pop-up messages and feedback. Notifications are sent with
-- Notification_Details_Save (employee.sql); the pop-up messages that an employee has marked are no
-- longer shown at sign-in (Popup_Message_Show_By_EmployeeId).
DELIMITER $$

-- The notifications sent to the employee, the latest first.
CREATE OR REPLACE PROCEDURE Notification_Details_Get(IN p_ReceiverEmployeeId BIGINT)
BEGIN
    SELECT MessageId, SenderEmployeeId, MessageText, EventName, ReceiverEmployeeId, Status, CreatedDateTime
    FROM Notification WHERE ReceiverEmployeeId = p_ReceiverEmployeeId
    ORDER BY CreatedDateTime DESC, MessageId DESC;
END$$

-- The employee marks a notification sent to the employee (Status 1 read, 0 unread).
CREATE OR REPLACE PROCEDURE Notification_Status_Update(IN p_EmployeeId BIGINT, IN p_MessageId BIGINT, IN p_Status TINYINT(1))
BEGIN
    UPDATE Notification SET Status = p_Status WHERE MessageId = p_MessageId AND ReceiverEmployeeId = p_EmployeeId;
END$$

CREATE OR REPLACE PROCEDURE EmployeeMaster_GetName_By_EmployeeId(IN p_EmployeeId BIGINT)
BEGIN
    SELECT TRIM(CONCAT(FirstName, ' ', IFNULL(LastName, ''))) AS EmployeeName FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId;
END$$

-- The employee has marked the pop-up message (kept once).
CREATE OR REPLACE PROCEDURE Sp_PopUpMessageEmployeeDetails_Save(IN p_MessageId INT, IN p_EmployeeId BIGINT)
BEGIN
    INSERT INTO PopUpMessageEmployeeDetails (MessageId, EmployeeId)
    SELECT p_MessageId, p_EmployeeId FROM DUAL
    WHERE NOT EXISTS (SELECT 1 FROM PopUpMessageEmployeeDetails WHERE MessageId = p_MessageId AND EmployeeId = p_EmployeeId);
END$$

-- Feedback from the employee; gives its id.
CREATE OR REPLACE PROCEDURE FeedBack_Details_Save(IN p_EmployeeId BIGINT, IN p_Subject VARCHAR(200), IN p_Description VARCHAR(4000),
    IN p_ImageName VARCHAR(300))
BEGIN
    INSERT INTO FeedBackDetails (EmployeeId, Subject, Description, ImageName) VALUES (p_EmployeeId, p_Subject, p_Description, p_ImageName);
    SELECT LAST_INSERT_ID() AS FeedBackDetailsId;
END$$

DELIMITER ;
