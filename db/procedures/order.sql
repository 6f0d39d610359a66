-- Orders taken by employees and placed by retailers: saving, order history, order products and the
-- stockists a retailer orders from.
DELIMITER $$

CREATE OR REPLACE PROCEDURE Order_Get_New_OrderNo()
BEGIN
    SELECT CONCAT('ORD', LPAD(NEXTVAL(OrderNo_Sequence), 6, '0')) AS OrderNo;
END$$

-- An order taken during a field visit: the retailer is the one of the tour plan detail.
CREATE OR REPLACE PROCEDURE Order_Save_Via_App(IN p_OrderNo VARCHAR(50), IN p_TourPlanDetailId BIGINT, IN p_EmployeeId BIGINT,
    IN p_StockistId BIGINT, IN p_TotalAmount DECIMAL(18,2), IN p_Remark VARCHAR(1000), IN p_OrderViaEmployee TINYINT(1))
BEGIN
    INSERT INTO Orders (OrderNo, BusinessPartnerId, EmployeeId, StockistId, TourPlanDetailId, TotalAmount, Remark, OrderViaEmployee)
    SELECT p_OrderNo, (SELECT td.BusinessPartnerId FROM TourPlanDetail td WHERE td.TourPlanDetailId = p_TourPlanDetailId),
           p_EmployeeId, p_StockistId, p_TourPlanDetailId, IFNULL(p_TotalAmount, 0), p_Remark, IFNULL(p_OrderViaEmployee, 0);
    SELECT LAST_INSERT_ID() AS OrderId;
END$$

-- An order for a retailer, placed by an employee or by the retailer in the retailer app.
CREATE OR REPLACE PROCEDURE Order_Save_Via_App_By_BusinessPartner(IN p_OrderNo VARCHAR(50), IN p_StockistId BIGINT,
    IN p_TotalAmount DECIMAL(18,2), IN p_Remark VARCHAR(1000), IN p_OrderViaEmployee TINYINT(1), IN p_BusinessPartnerId BIGINT,
    IN p_EmployeeId BIGINT)
BEGIN
    INSERT INTO Orders (OrderNo, BusinessPartnerId, EmployeeId, StockistId, TotalAmount, Remark, OrderViaEmployee)
    VALUES (p_OrderNo, p_BusinessPartnerId, p_EmployeeId, p_StockistId, IFNULL(p_TotalAmount, 0), p_Remark, IFNULL(p_OrderViaEmployee, 0));
    SELECT LAST_INSERT_ID() AS OrderId;
END$$

CREATE OR REPLACE PROCEDURE Order_Products_PTR_Amount_Get_By_ProductId(IN p_ProductId BIGINT)
BEGIN
    SELECT IFNULL((SELECT PTR FROM ProductMaster WHERE ProductId = p_ProductId), 0) AS PTR;
END$$

-- A product of the order (SchemeId 0): its prices are taken from ProductMaster, its amount is
-- Qty x PTR and the order's total becomes the sum of its products. A scheme opted (SchemeId > 0)
-- is saved as the order's voucher with its gift product, outside the total.
CREATE OR REPLACE PROCEDURE Order_Products_Save_Via_App(IN p_OrderId BIGINT, IN p_ProductId BIGINT, IN p_Qty INT,
    IN p_Amount DECIMAL(18,2), IN p_SchemeOpted TINYINT(1), IN p_VoucherId BIGINT, IN p_SchemeId BIGINT,
    IN p_FreeQuantity INT, IN p_VoucherCode VARCHAR(50))
BEGIN
    IF IFNULL(p_SchemeId, 0) > 0 THEN
        INSERT INTO OrderVouchers (OrderId, SchemeId, VoucherId, VoucherCode, ProductId, Qty, Amount, SchemeOpted)
        VALUES (p_OrderId, p_SchemeId, p_VoucherId, p_VoucherCode, p_ProductId, IFNULL(p_Qty, 1), IFNULL(p_Amount, 0), IFNULL(p_SchemeOpted, 0));
    ELSE
        INSERT INTO OrderProducts (OrderId, ProductId, Qty, FreeQuantity, MRP, PTR, PTS, NetPTS, NetPrice, GST, Amount)
        SELECT p_OrderId, p.ProductId, IFNULL(p_Qty, 0), IFNULL(p_FreeQuantity, 0), p.MRP, p.PTR, p.PTS, p.NetPTS, p.NetPrice, p.GST,
               IFNULL(p_Qty, 0) * p.PTR
        FROM ProductMaster p WHERE p.ProductId = p_ProductId;
        UPDATE Orders SET TotalAmount = (SELECT IFNULL(SUM(Amount), 0) FROM OrderProducts WHERE OrderId = p_OrderId)
        WHERE OrderId = p_OrderId;
    END IF;
END$$

-- The products of an order for the apps and the order mail, at the prices it was placed at.
CREATE OR REPLACE PROCEDURE Order_Products_Get_By_OrderId(IN p_OrderId BIGINT)
BEGIN
    SELECT op.OrderProductId, op.OrderId, op.ProductId, p.ProductCode, p.ProductName,
           (SELECT pi.ProductImageName FROM ProductImage pi WHERE pi.ProductId = op.ProductId ORDER BY pi.ProductImageId LIMIT 1) AS ProductImageName,
           op.Qty, op.FreeQuantity, op.MRP, op.PTR, op.PTS, op.NetPTS, op.NetPrice, op.GST, op.Amount, o.PlaceByNetPrice
    FROM OrderProducts op
    JOIN Orders o ON o.OrderId = op.OrderId
    JOIN ProductMaster p ON p.ProductId = op.ProductId
    WHERE op.OrderId = p_OrderId
    ORDER BY op.OrderProductId;
END$$

-- The products of an order (Tables[0]) and the order (Tables[1]).
CREATE OR REPLACE PROCEDURE Order_Product_Get_By_OrderId(IN p_OrderId BIGINT)
BEGIN
    SELECT op.ProductId, p.ProductCode, p.ProductName, op.MRP, op.PTR, op.NetPrice, op.GST, op.Qty, op.FreeQuantity, op.Amount
    FROM OrderProducts op JOIN ProductMaster p ON p.ProductId = op.ProductId
    WHERE op.OrderId = p_OrderId
    ORDER BY op.OrderProductId;
    SELECT OrderId, OrderNo, TotalAmount, PlaceByNetPrice FROM Orders WHERE OrderId = p_OrderId;
END$$

-- The gift products of the schemes opted with an order.
CREATE OR REPLACE PROCEDURE GETOrder_Gift_Product_Detail_By_OrderId(IN p_OrderId BIGINT)
BEGIN
    SELECT ov.ProductId, p.ProductName, ov.Qty, ov.SchemeId, ov.VoucherCode
    FROM OrderVouchers ov JOIN ProductMaster p ON p.ProductId = ov.ProductId
    WHERE ov.OrderId = p_OrderId AND ov.SchemeOpted = 1
    ORDER BY ov.OrderVoucherId;
END$$

-- The orders of an employee (for one retailer, or all with 0) in a month, with the latest invoice
-- claim of each.
CREATE OR REPLACE PROCEDURE Order_Get_By_EmployeeId_N_BusinessPartnerId(IN p_EmployeeId BIGINT, IN p_BusinessPartnerId BIGINT,
    IN p_iMonth INT, IN p_iYear INT)
BEGIN
    SELECT o.OrderId, o.OrderNo, o.CreatedDateTime, o.StockistId, s.StockistName, s.Email, s.ContactNo, o.TotalAmount,
           o.OrderStatusId, os.OrderStatusName, o.IsOrderFinished, o.Remark, o.OrderViaEmployee, o.PlaceByNetPrice,
           o.TourPlanDetailId, tp.TourPlanName, o.EmployeeId, o.BusinessPartnerId, bp.Code, bp.FirstName, bp.LastName,
           bp.CustomerTypeName, bp.BusinessName, bp.CityAreaName AS AreaName, (bp.CustomerTypeId = 2) AS IsStockist,
           c.InvoiceNo, c.InvoiceValue, c.KoyeInvoiceValue, c.KoyeInvoiceValue AS NorlavelInvoiceValue,
           (SELECT GROUP_CONCAT(i.InvoiceImage ORDER BY i.OrderInvoiceImageId) FROM OrderInvoiceImage i
            WHERE i.OrderInvoiceClaimId = c.OrderInvoiceClaimId) AS InvoiceImage,
           c.InvoiceClaimDateTime, c.ClaimApproveByRM AS ClaimApprovebyRM, c.ClaimApproveByZM,
           c.ClaimRejectByRM AS ClaimRejectbyRM, c.ClaimRejectByZM
    FROM Orders o
    LEFT JOIN StockistMaster s ON s.StockistId = o.StockistId
    LEFT JOIN OrderStatusMaster os ON os.OrderStatusId = o.OrderStatusId
    LEFT JOIN TourPlanDetail td ON td.TourPlanDetailId = o.TourPlanDetailId
    LEFT JOIN TourPlan tp ON tp.TourPlanId = td.TourPlanId
    LEFT JOIN BusinessPartnerWithNames bp ON bp.BusinessPartnerId = o.BusinessPartnerId
    LEFT JOIN OrderInvoiceClaim c ON c.OrderInvoiceClaimId =
        (SELECT MAX(c2.OrderInvoiceClaimId) FROM OrderInvoiceClaim c2 WHERE c2.OrderId = o.OrderId)
    WHERE o.EmployeeId = p_EmployeeId
      AND (IFNULL(p_BusinessPartnerId, 0) = 0 OR o.BusinessPartnerId = p_BusinessPartnerId)
      AND MONTH(o.CreatedDateTime) = p_iMonth AND YEAR(o.CreatedDateTime) = p_iYear
    ORDER BY o.OrderId DESC;
END$$

-- The orders of a retailer in a month, with the latest invoice claim of each and its status by the
-- rule the retailer app applies to the claim's dates.
CREATE OR REPLACE PROCEDURE Order_Get_By_BusinessPartnerId(IN p_BusinessPartnerId BIGINT, IN p_Month INT, IN p_Year INT)
BEGIN
    SELECT o.OrderId, o.OrderNo, o.CreatedDateTime, o.StockistId, s.StockistName, o.TotalAmount, o.Remark,
           o.OrderStatusId, os.OrderStatusName, o.IsOrderFinished, o.OrderViaEmployee, o.EmployeeId,
           c.InvoiceNo, c.InvoiceValue, DATE_FORMAT(c.InvoiceClaimDateTime, '%d/%m/%Y') AS InvoiceClaimDateTime,
           DATE_FORMAT(c.ClaimApproveByRM, '%d/%m/%Y') AS ClaimApprovebyRM, DATE_FORMAT(c.ClaimApproveByZM, '%d/%m/%Y') AS ClaimApproveByZM,
           DATE_FORMAT(c.ClaimRejectByRM, '%d/%m/%Y') AS ClaimRejectbyRM, DATE_FORMAT(c.ClaimRejectByZM, '%d/%m/%Y') AS ClaimRejectByZM,
           CASE WHEN c.InvoiceClaimDateTime IS NULL THEN ''
                WHEN c.ClaimApproveByRM IS NOT NULL AND c.ClaimApproveByZM IS NOT NULL THEN 'Success'
                WHEN c.ClaimRejectByRM IS NOT NULL OR c.ClaimRejectByZM IS NOT NULL THEN 'Reject'
                ELSE 'Pending' END AS InvoiceStatus
    FROM Orders o
    LEFT JOIN StockistMaster s ON s.StockistId = o.StockistId
    LEFT JOIN OrderStatusMaster os ON os.OrderStatusId = o.OrderStatusId
    LEFT JOIN OrderInvoiceClaim c ON c.OrderInvoiceClaimId =
        (SELECT MAX(c2.OrderInvoiceClaimId) FROM OrderInvoiceClaim c2 WHERE c2.OrderId = o.OrderId)
    WHERE o.BusinessPartnerId = p_BusinessPartnerId
      AND MONTH(o.CreatedDateTime) = p_Month AND YEAR(o.CreatedDateTime) = p_Year
    ORDER BY o.OrderId DESC;
END$$

-- The phone number that the retailer confirmed to the employee taking the order.
CREATE OR REPLACE PROCEDURE BusinessPartner_Confirm_PhoneNo(IN p_BusinessPartnerId BIGINT, IN p_Phone1 VARCHAR(20))
BEGIN
    UPDATE BusinessPartnerMaster SET Phone1 = p_Phone1 WHERE BusinessPartnerId = p_BusinessPartnerId;
END$$

CREATE OR REPLACE PROCEDURE BusinessPartner_Confirm_PhoneNo_Via_TourPlanDetailId(IN p_TourPlanDetailId BIGINT, IN p_Phone1 VARCHAR(20))
BEGIN
    UPDATE BusinessPartnerMaster bp JOIN TourPlanDetail td ON td.BusinessPartnerId = bp.BusinessPartnerId
    SET bp.Phone1 = p_Phone1 WHERE td.TourPlanDetailId = p_TourPlanDetailId;
END$$

-- "employee mail|RM mail|ZM mail": the nearest parents with those designations ('' where none).
CREATE OR REPLACE PROCEDURE Employee_Get_EmailId_RMZM(IN p_EmployeeId BIGINT)
BEGIN
    WITH RECURSIVE parents AS (
        SELECT p.EmployeeId, p.ParentEmployeeId, p.DesignationId, p.EmailId, 1 AS Level
        FROM EmployeeMaster e JOIN EmployeeMaster p ON p.EmployeeId = e.ParentEmployeeId
        WHERE e.EmployeeId = p_EmployeeId
        UNION ALL
        SELECT p.EmployeeId, p.ParentEmployeeId, p.DesignationId, p.EmailId, c.Level + 1
        FROM parents c JOIN EmployeeMaster p ON p.EmployeeId = c.ParentEmployeeId
        WHERE c.Level < 10
    )
    SELECT CONCAT(IFNULL((SELECT EmailId FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId), ''), '|',
                  IFNULL((SELECT c.EmailId FROM parents c WHERE c.DesignationId = 2 ORDER BY c.Level LIMIT 1), ''), '|',
                  IFNULL((SELECT c.EmailId FROM parents c WHERE c.DesignationId = 3 ORDER BY c.Level LIMIT 1), '')) AS EmailIds;
END$$

-- The active stockists of the employee's headquarters (all of them with StockistId 0).
CREATE OR REPLACE PROCEDURE StockistMaster_Get_4_App(IN p_StockistId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    SELECT s.StockistId, s.StockistCode, s.StockistName, s.HeadQuaterId, s.HQName, s.Address1, s.Address2, s.Address3,
           s.StateId, s.StateName, s.CityId, s.CityName, s.CityAreaId, s.CityAreaName AS AreaName, s.PinCode,
           s.ContactNo, s.Email, s.CreatedDateTime
    FROM StockistWithNames s
    WHERE s.HeadQuaterId = (SELECT HeadQuaterId FROM EmployeeMaster WHERE EmployeeId = p_EmployeeId)
      AND s.Status = 1 AND (IFNULL(p_StockistId, 0) = 0 OR s.StockistId = p_StockistId)
    ORDER BY s.StockistName;
END$$

DELIMITER ;
