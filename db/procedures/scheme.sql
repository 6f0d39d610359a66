-- Schemes for retailers and employees: slabs, special schemes, scheme products and
-- vouchers, scheme lists; and the further stockists of an order (Order_Stockist_Save).
DELIMITER $$

CREATE OR REPLACE PROCEDURE BusinessPartner_CustomerType_Get_By_BusinessPartnerId(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT bp.CustomerTypeId FROM BusinessPartnerMaster bp WHERE bp.BusinessPartnerId = p_BusinessPartnerId;
END$$

-- The slabs: the distinct eligibility prices of the running slab schemes (no special product), lowest first.
CREATE OR REPLACE PROCEDURE SchemeMaster_Get_By_EligibilityPrice_min_max()
BEGIN
    SELECT DISTINCT m.EligibilityCriteriaPrice
    FROM SchemeMaster m
    WHERE m.Status = 1 AND m.SpecialProductId IS NULL AND CURDATE() BETWEEN m.ValidFrom AND m.ValidTo
    ORDER BY m.EligibilityCriteriaPrice;
END$$

-- The running slab schemes of the highest slab that the value reaches.
CREATE OR REPLACE PROCEDURE SchemeMaster_Get_By_EligibilityPrice(IN p_EligibilityPrice DECIMAL(18,2))
BEGIN
    WITH running AS (
        SELECT * FROM SchemeMaster m
        WHERE m.Status = 1 AND m.SpecialProductId IS NULL AND CURDATE() BETWEEN m.ValidFrom AND m.ValidTo
    )
    SELECT r.SchemeId, r.SchemeName, IFNULL(r.SchemeDescription, '') AS SchemeDescription, r.SchemePhoto,
           r.EligibilityCriteriaPrice, r.SchemeTypeId
    FROM running r
    WHERE r.EligibilityCriteriaPrice = (SELECT MAX(x.EligibilityCriteriaPrice) FROM running x WHERE x.EligibilityCriteriaPrice <= p_EligibilityPrice)
    ORDER BY r.SchemeId;
END$$

-- Every running slab scheme that the value reaches, highest slab first: the options an employee offers.
CREATE OR REPLACE PROCEDURE SchemeMaster_Get_By_EligibilityPrice_MultiOption(IN p_EligibilityPrice DECIMAL(18,2))
BEGIN
    SELECT m.SchemeId, m.SchemeName, IFNULL(m.SchemeDescription, '') AS SchemeDescription, m.SchemePhoto,
           m.EligibilityCriteriaPrice, m.SchemeTypeId
    FROM SchemeMaster m
    WHERE m.Status = 1 AND m.SpecialProductId IS NULL AND CURDATE() BETWEEN m.ValidFrom AND m.ValidTo
      AND m.EligibilityCriteriaPrice <= p_EligibilityPrice
    ORDER BY m.EligibilityCriteriaPrice DESC, m.SchemeId;
END$$

-- The running special schemes of a product, highest eligibility first.
CREATE OR REPLACE PROCEDURE SchemeMaster_Get_By_SpecialProductId(IN p_ProductId BIGINT)
BEGIN
    SELECT m.SchemeId, m.SchemeName, IFNULL(m.SchemeDescription, '') AS SchemeDescription, m.SchemePhoto,
           m.EligibilityCriteriaPrice, m.isFreeGift
    FROM SchemeMaster m
    WHERE m.Status = 1 AND m.SpecialProductId = p_ProductId AND CURDATE() BETWEEN m.ValidFrom AND m.ValidTo
    ORDER BY m.EligibilityCriteriaPrice DESC, m.SchemeId;
END$$

-- The products a scheme gives, each with its first image.
CREATE OR REPLACE PROCEDURE Scheme_Product_Get_By_SchemeId(IN p_SchemeId BIGINT)
BEGIN
    SELECT sp.ProductId, p.ProductName,
           (SELECT i.ProductImageName FROM ProductImage i WHERE i.ProductId = sp.ProductId ORDER BY i.ProductImageId LIMIT 1) AS ProductImageName,
           p.MRP, sp.Quantity
    FROM SchemeProduct sp
    JOIN ProductMaster p ON p.ProductId = sp.ProductId
    WHERE sp.SchemeId = p_SchemeId
    ORDER BY sp.SchemeProductId;
END$$

-- The vouchers of a scheme, one for each of its products (the callers pair them in order).
CREATE OR REPLACE PROCEDURE SchemeVouchers_Get_By_SchemeId_V26092019(IN p_SchemeId BIGINT)
BEGIN
    DECLARE v_Products INT;
    SELECT COUNT(*) INTO v_Products FROM SchemeProduct sp WHERE sp.SchemeId = p_SchemeId;
    SELECT v.VoucherId AS VoucheId, v.VoucherCode
    FROM SchemeVouchers v
    WHERE v.SchemeId = p_SchemeId
    ORDER BY v.VoucherId
    LIMIT v_Products;
END$$

-- The products with a running scheme of their own (buy Quantity, get FreeQuantity free till ValidDate).
CREATE OR REPLACE PROCEDURE Scheme_Product_Details_Get_Retailer()
BEGIN
    SELECT p.ProductId, p.ProductCode, p.ProductName,
           (SELECT i.ProductImageName FROM ProductImage i WHERE i.ProductId = p.ProductId ORDER BY i.ProductImageId LIMIT 1) AS ProductImageName,
           p.Pack, p.MRP, p.PTR, p.SchemeName, p.Quantity, p.FreeQuantity, p.ValidDate
    FROM ProductMaster p
    WHERE p.Status = 1 AND p.Quantity > 0 AND p.FreeQuantity > 0 AND (p.ValidDate IS NULL OR p.ValidDate >= CURDATE())
    ORDER BY p.ProductName;
END$$

-- The running schemes with their division.
CREATE OR REPLACE PROCEDURE SchemeMaster_Get_4_BM()
BEGIN
    SELECT m.SchemeId, m.SchemeName, IFNULL(m.SchemePhoto, '') AS SchemePhoto, IFNULL(m.SchemeDescription, '') AS SchemeDescription,
           m.EligibilityCriteriaPrice, IFNULL(m.DivisionId, 0) AS DivisionId, IFNULL(d.Product_DivisionName, '') AS Product_DivisionName
    FROM SchemeMaster m
    LEFT JOIN ProductDivision d ON d.DivisionId = m.DivisionId
    WHERE m.Status = 1 AND CURDATE() BETWEEN m.ValidFrom AND m.ValidTo
    ORDER BY m.EligibilityCriteriaPrice, m.SchemeId;
END$$

-- The schemes of the two procedures below: all of them (p_AllTypes 1), or those for the customer type.
CREATE OR REPLACE PROCEDURE SchemeMaster_Get_Running(IN p_AllTypes TINYINT(1), IN p_CustomerTypeId INT)
BEGIN
    SELECT m.SchemeId, m.SchemeName, m.SchemeDescription, m.SchemePhoto, m.EligibilityCriteriaPrice,
           m.ValidFrom, m.ValidTo, m.SchemeTypeId, t.SchemeTypeName
    FROM SchemeMaster m
    LEFT JOIN SchemeTypeMaster t ON t.SchemeTypeId = m.SchemeTypeId
    WHERE m.Status = 1 AND m.ValidTo >= CURDATE() AND (p_AllTypes = 1 OR IFNULL(m.CustomerTypeId, 0) IN (0, p_CustomerTypeId))
    ORDER BY m.ValidFrom, m.SchemeId;
END$$

-- The active schemes that have not ended, with their type.
CREATE OR REPLACE PROCEDURE SchemeMaster_Get_4_BMRMZM()
BEGIN
    CALL SchemeMaster_Get_Running(1, NULL);
END$$

-- ... for the customer type (schemes without one are for all).
CREATE OR REPLACE PROCEDURE SchemeMaster_Get_4_BusinessPartner(IN p_CustomerTypeId INT, IN p_BusinessPartnerId BIGINT)
BEGIN
    CALL SchemeMaster_Get_Running(0, p_CustomerTypeId);
END$$

CREATE OR REPLACE PROCEDURE Order_Stockist_Save(IN p_OrderId BIGINT, IN p_StockistId BIGINT)
BEGIN
    INSERT INTO OrderStockist (OrderId, StockistId) VALUES (p_OrderId, p_StockistId);
END$$

DELIMITER ;
