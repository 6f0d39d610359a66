-- Products wished by a business partner (the visit app's wishlist calls them too).
DELIMITER $$

-- Keeps the product once per business partner.
CREATE OR REPLACE PROCEDURE Product_Wishlist_Save(IN p_BusinessPartnerId BIGINT, IN p_EmployeeId BIGINT,
    IN p_TourPlanDetailId BIGINT, IN p_ProductId BIGINT)
BEGIN
    INSERT IGNORE INTO ProductWishlist (BusinessPartnerId, ProductId, EmployeeId, TourPlanDetailId)
    VALUES (p_BusinessPartnerId, p_ProductId, p_EmployeeId, p_TourPlanDetailId);
END$$

-- The wished products with their details; ValidDate (of the product's own scheme) as MM/dd/yyyy, as the callers split it.
CREATE OR REPLACE PROCEDURE Product_Wishlist_Get_By_BusinessPartnerId(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT p.ProductId, IFNULL(p.ProductCode, '') AS ProductCode, p.ProductName,
           IFNULL(p.ProductDescription, '') AS ProductDescription, p.Pack, p.MRP, p.PTR, p.NetPrice,
           p.DiscountApplicable, IFNULL(p.VideoLink, '') AS VideoLink, c.CategoryName,
           s.SubCategoryName AS subCategoryName, b.BrandName, p.GST, p.SchemeName, p.Quantity, p.FreeQuantity,
           DATE_FORMAT(p.ValidDate, '%m/%d/%Y') AS ValidDate
    FROM ProductWishlist w
    JOIN ProductMaster p ON p.ProductId = w.ProductId
    LEFT JOIN ProductCategory c ON c.CategoryId = p.CategoryId
    LEFT JOIN ProductSubcategory s ON s.SubCategoryId = p.SubCategoryId
    LEFT JOIN ProductBrand b ON b.BrandId = p.BrandId
    WHERE w.BusinessPartnerId = p_BusinessPartnerId
    ORDER BY w.WishlistId DESC;
END$$

CREATE OR REPLACE PROCEDURE Product_Wishlist_Delete(IN p_BusinessPartnerId BIGINT, IN p_ProductId BIGINT)
BEGIN
    DELETE FROM ProductWishlist WHERE BusinessPartnerId = p_BusinessPartnerId AND ProductId = p_ProductId;
END$$

DELIMITER ;
