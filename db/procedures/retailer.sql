-- Retailer (business partner) sign-in, password, OTP session and forgotten password.
DELIMITER $$

-- The retailer's sign-in row by code. Login.IsFirstTimeLogin is 1 while no password has been created
-- (as for employees); the retailer code reads IsFirstTimeLogin as "the password has been created",
-- so it is given here as the opposite of the stored flag.
CREATE OR REPLACE PROCEDURE Login_Authenticate_BusinessPartner_By_Code(IN p_Code VARCHAR(50))
BEGIN
    SELECT bp.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName, bp.BusinessName, bp.Phone1, bp.Status,
           l.LoginId, l.Password, (l.IsFirstTimeLogin = 0) AS IsFirstTimeLogin
    FROM BusinessPartnerMaster bp
    JOIN Login l ON l.BusinessPartnerId = bp.BusinessPartnerId
    WHERE bp.Code = p_Code
    ORDER BY bp.BusinessPartnerId
    LIMIT 1;
END$$

CREATE OR REPLACE PROCEDURE Login_Get_BusinessPartnerId_By_Code(IN p_Code VARCHAR(50))
BEGIN
    SELECT l.BusinessPartnerId FROM Login l JOIN BusinessPartnerMaster bp ON bp.BusinessPartnerId = l.BusinessPartnerId
    WHERE bp.Code = p_Code ORDER BY bp.BusinessPartnerId LIMIT 1;
END$$

CREATE OR REPLACE PROCEDURE Login_Create_BusinessPartner_Password_4_First_Time(IN p_BusinessPartnerId BIGINT, IN p_Password VARCHAR(200))
BEGIN
    UPDATE Login SET Password = p_Password, IsFirstTimeLogin = 0, PasswordChangedDate = NOW() WHERE BusinessPartnerId = p_BusinessPartnerId;
END$$

-- "<BusinessPartnerId>|<LoginId>": the two values that the retailer's session id is made of.
CREATE OR REPLACE PROCEDURE Login_Get_By_BusinessPartnerId_4_App_Authentication(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT CONCAT(l.BusinessPartnerId, '|', l.LoginId) FROM Login l WHERE l.BusinessPartnerId = p_BusinessPartnerId;
END$$

-- The retailer (RE) of that code, with its stored password and its mobile number.
CREATE OR REPLACE PROCEDURE RE_Get_By_RECode(IN p_RECode VARCHAR(50))
BEGIN
    SELECT bp.BusinessPartnerId, bp.BusinessName, l.Password, bp.Phone1 AS ContactNo
    FROM BusinessPartnerMaster bp JOIN Login l ON l.BusinessPartnerId = bp.BusinessPartnerId
    WHERE bp.Code = p_RECode ORDER BY bp.BusinessPartnerId LIMIT 1;
END$$

CREATE OR REPLACE PROCEDURE ForgotPassword_Request_Response_insert(IN p_BusinessPartnerId BIGINT, IN p_RequestURL VARCHAR(1000),
    IN p_Response VARCHAR(2000))
BEGIN
    INSERT INTO ForgotPassword_Request_Response (BusinessPartnerId, RequestURL, Response) VALUES (p_BusinessPartnerId, p_RequestURL, p_Response);
END$$

CREATE OR REPLACE PROCEDURE RetailerApp_OTPSession_Get(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT OTPSessionId, BusinessPartnerId, OTP, OTPVerified, CreatedDateTime FROM RetailerApp_OTPSession WHERE BusinessPartnerId = p_BusinessPartnerId;
END$$

-- The retailer's OTP, not yet verified (a new one, or the pending one again).
CREATE OR REPLACE PROCEDURE RetailerApp_OTPSession_Save(IN p_BusinessPartnerId BIGINT, IN p_OTP VARCHAR(10), IN p_SMSResponse VARCHAR(1000))
BEGIN
    INSERT INTO RetailerApp_OTPSession (BusinessPartnerId, OTP, OTPVerified, SMSResponse) VALUES (p_BusinessPartnerId, p_OTP, 0, p_SMSResponse)
    ON DUPLICATE KEY UPDATE OTP = p_OTP, OTPVerified = 0, SMSResponse = p_SMSResponse, CreatedDateTime = NOW();
END$$

DELIMITER ;
