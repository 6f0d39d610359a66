-- Product catalogue of the retailer app and of Service1: divisions, brands, products, tags.
DELIMITER $$

-- p_DivisionId 0: every division. The callers skip the rows whose Status is false.
CREATE OR REPLACE PROCEDURE Product_Division_Get(IN p_DivisionId BIGINT)
BEGIN
    SELECT d.DivisionId AS Product_DivisionId, d.Product_DivisionName, d.Status
    FROM ProductDivision d
    WHERE IFNULL(p_DivisionId, 0) = 0 OR d.DivisionId = p_DivisionId
    ORDER BY d.Product_DivisionName;
END$$

-- The brands that have a product of the division; p_DivisionId 0: every brand.
CREATE OR REPLACE PROCEDURE ProductBrand_Get_Filter_by_DivisionId(IN p_DivisionId BIGINT)
BEGIN
    SELECT b.BrandId AS ProductBrandId, b.BrandName, b.Status
    FROM ProductBrand b
    WHERE IFNULL(p_DivisionId, 0) = 0
       OR EXISTS (SELECT 1 FROM ProductMaster p WHERE p.BrandId = b.BrandId AND p.DivisionId = p_DivisionId AND p.Status = 1)
    ORDER BY b.BrandName;
END$$

-- The brands of a category and subcategory; 0 for either: any.
CREATE OR REPLACE PROCEDURE ProductBrand_Get_Filter_by_Category_SubCategory(IN p_CategoryId BIGINT, IN p_SubCategoryId BIGINT)
BEGIN
    SELECT b.BrandId AS ProductBrandId, b.BrandName, b.Status
    FROM ProductBrand b
    WHERE (IFNULL(p_CategoryId, 0) = 0 OR b.CategoryId = p_CategoryId)
      AND (IFNULL(p_SubCategoryId, 0) = 0 OR b.SubCategoryId = p_SubCategoryId)
    ORDER BY b.BrandName;
END$$

-- One product, or every product for p_ProductId 0 (the callers skip the inactive ones).
CREATE OR REPLACE PROCEDURE ProductMaster_Get(IN p_ProductId BIGINT)
BEGIN
    SELECT p.ProductId, IFNULL(p.ProductCode, '') AS ProductCode, p.ProductName,
           IFNULL(p.ProductDescription, '') AS ProductDescription, IFNULL(p.Pack, '') AS Pack,
           p.MRP, p.PTR, p.NetPrice, p.GST, p.SchemeName, p.Quantity, p.FreeQuantity, p.ValidDate, p.Status
    FROM ProductMaster p
    WHERE IFNULL(p_ProductId, 0) = 0 OR p.ProductId = p_ProductId
    ORDER BY p.ProductName;
END$$

CREATE OR REPLACE PROCEDURE ProductMaster_Get_By_BrandId(IN p_BrandId BIGINT)
BEGIN
    SELECT p.ProductId, IFNULL(p.ProductCode, '') AS ProductCode, p.ProductName
    FROM ProductMaster p
    WHERE p.BrandId = p_BrandId AND p.Status = 1
    ORDER BY p.ProductName;
END$$

CREATE OR REPLACE PROCEDURE ProductTag_Get_Distinct_Tag()
BEGIN
    SELECT DISTINCT p.ProductTag AS TagName
    FROM ProductMaster p
    WHERE p.Status = 1 AND IFNULL(p.ProductTag, '') <> ''
    ORDER BY p.ProductTag;
END$$

-- ProductMaster_Get_By_CategoryId_SubCategoryId_BrandId_ProductDivisinId: the active products that
-- match every filter given (NULL or 0 / '' : no filter); the keyword is looked for in the names of
-- the product, its category, subcategory, brand and division, its code and its tag. IsWishlist: the
-- business partner wishes it. ValidDate (of the product's own scheme) as MM/dd/yyyy, as the callers
-- split it.
CREATE OR REPLACE PROCEDURE ProductMaster_Get_By_CategoryId_SubCategoryId_BrandId_P_23ba56eb(
    IN p_CategoryId BIGINT, IN p_SubCategoryId BIGINT, IN p_BrandId BIGINT, IN p_DivisionId BIGINT,
    IN p_SearchKeyword VARCHAR(200), IN p_BusinessPartnerId BIGINT, IN p_ProductId BIGINT, IN p_TagName VARCHAR(100))
BEGIN
    SELECT p.ProductId, IFNULL(p.ProductCode, '') AS ProductCode, p.ProductName,
           IFNULL(p.ProductDescription, '') AS ProductDescription, p.ProductTag, p.Pack, p.MRP, p.PTR,
           p.NetPrice, p.DiscountApplicable, p.VideoLink, c.CategoryName, s.SubCategoryName AS subCategoryName,
           b.BrandName, p.GST, p.SchemeName, p.Quantity, p.FreeQuantity,
           DATE_FORMAT(p.ValidDate, '%m/%d/%Y') AS ValidDate,
           EXISTS (SELECT 1 FROM ProductWishlist w WHERE w.BusinessPartnerId = p_BusinessPartnerId AND w.ProductId = p.ProductId) AS IsWishlist
    FROM ProductMaster p
    LEFT JOIN ProductCategory c ON c.CategoryId = p.CategoryId
    LEFT JOIN ProductSubcategory s ON s.SubCategoryId = p.SubCategoryId
    LEFT JOIN ProductBrand b ON b.BrandId = p.BrandId
    LEFT JOIN ProductDivision d ON d.DivisionId = p.DivisionId
    WHERE p.Status = 1
      AND (IFNULL(p_CategoryId, 0) = 0 OR p.CategoryId = p_CategoryId)
      AND (IFNULL(p_SubCategoryId, 0) = 0 OR p.SubCategoryId = p_SubCategoryId)
      AND (IFNULL(p_BrandId, 0) = 0 OR p.BrandId = p_BrandId)
      AND (IFNULL(p_DivisionId, 0) = 0 OR p.DivisionId = p_DivisionId)
      AND (IFNULL(p_ProductId, 0) = 0 OR p.ProductId = p_ProductId)
      AND (IFNULL(p_TagName, '') = '' OR p.ProductTag = p_TagName)
      AND (IFNULL(p_SearchKeyword, '') = ''
           OR CONCAT_WS('|', p.ProductName, p.ProductCode, p.ProductTag, c.CategoryName, s.SubCategoryName,
                        b.BrandName, d.Product_DivisionName) LIKE CONCAT('%', p_SearchKeyword, '%'))
    ORDER BY p.ProductName;
END$$

DELIMITER ;
