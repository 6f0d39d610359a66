-- Invoice claims of orders, listed for and approved or rejected by the RM and the ZM.
DELIMITER $$

-- The invoice claims made in a month on the orders of a BM, one row per invoice with the ids and
-- files of its images. ParentType (RM or ZM) is the one who looks; both see every claim.
CREATE OR REPLACE PROCEDURE Order_Invoice_Claim_Get(IN p_EmployeeId BIGINT, IN p_iMonth INT, IN p_iYear INT, IN p_ParentType VARCHAR(10))
BEGIN
    SELECT c.OrderInvoiceClaimId,
           (SELECT GROUP_CONCAT(i.OrderInvoiceImageId ORDER BY i.OrderInvoiceImageId) FROM OrderInvoiceImage i
            WHERE i.OrderInvoiceClaimId = c.OrderInvoiceClaimId) AS OrderInvoiceImageId,
           (SELECT GROUP_CONCAT(i.InvoiceImage ORDER BY i.OrderInvoiceImageId) FROM OrderInvoiceImage i
            WHERE i.OrderInvoiceClaimId = c.OrderInvoiceClaimId) AS InvoiceImage,
           o.OrderId, o.OrderNo, c.InvoiceNo, c.InvoiceDate, c.InvoiceValue, c.KoyeInvoiceValue, d.Product_DivisionName,
           c.InvoiceClaimDateTime, c.ClaimApproveByRM, c.ClaimApproveByZM, c.ClaimRejectByRM, c.ClaimRejectByZM
    FROM OrderInvoiceClaim c
    JOIN Orders o ON o.OrderId = c.OrderId
    LEFT JOIN ProductDivision d ON d.DivisionId = c.DivisionId
    WHERE o.EmployeeId = p_EmployeeId
      AND MONTH(c.InvoiceClaimDateTime) = p_iMonth AND YEAR(c.InvoiceClaimDateTime) = p_iYear
    ORDER BY c.OrderInvoiceClaimId;
END$$

-- Approval (IsApprove 1) or rejection (2) by the RM or the ZM (ParentType) of the claim of the
-- order that holds the image (every claim of the order for image id 0).
CREATE OR REPLACE PROCEDURE Order_Invoice_Claim_Approval_Update(IN p_OrderId BIGINT, IN p_ParentType VARCHAR(10), IN p_IsApprove INT,
    IN p_ClaimDateTime DATETIME, IN p_OrderInvoieImageId BIGINT)
BEGIN
    UPDATE OrderInvoiceClaim c
    SET c.ClaimApproveByRM = IF(p_ParentType IN ('RM', '2'), IF(p_IsApprove = 1, p_ClaimDateTime, NULL), c.ClaimApproveByRM),
        c.ClaimRejectByRM = IF(p_ParentType IN ('RM', '2'), IF(p_IsApprove = 2, p_ClaimDateTime, NULL), c.ClaimRejectByRM),
        c.ClaimApproveByZM = IF(p_ParentType IN ('ZM', '3'), IF(p_IsApprove = 1, p_ClaimDateTime, NULL), c.ClaimApproveByZM),
        c.ClaimRejectByZM = IF(p_ParentType IN ('ZM', '3'), IF(p_IsApprove = 2, p_ClaimDateTime, NULL), c.ClaimRejectByZM)
    WHERE c.OrderId = p_OrderId AND p_IsApprove IN (1, 2)
      AND (IFNULL(p_OrderInvoieImageId, 0) = 0 OR EXISTS (SELECT 1 FROM OrderInvoiceImage i
           WHERE i.OrderInvoiceClaimId = c.OrderInvoiceClaimId AND i.OrderInvoiceImageId = p_OrderInvoieImageId));
END$$

-- The ids of the images of an order's invoice, comma-separated.
CREATE OR REPLACE PROCEDURE Get_InvoiceImageIds_By_InvoiceNo_N_OrderId(IN p_OrderId BIGINT, IN p_InvoiceNo VARCHAR(50))
BEGIN
    SELECT GROUP_CONCAT(i.OrderInvoiceImageId ORDER BY i.OrderInvoiceImageId) AS OrderInvoiceImageIds
    FROM OrderInvoiceImage i JOIN OrderInvoiceClaim c ON c.OrderInvoiceClaimId = i.OrderInvoiceClaimId
    WHERE c.OrderId = p_OrderId AND c.InvoiceNo = p_InvoiceNo;
END$$

DELIMITER ;
