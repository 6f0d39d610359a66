-- The master lists of the employee app: places, customer types, products, stockists and options.
-- A list procedure takes the id of one row, or 0 for all rows; the callers filter on Status where they mean to.
DELIMITER $$

CREATE OR REPLACE PROCEDURE CustomerTypeMaster_Get(IN p_CustomerTypeId INT)
BEGIN
    SELECT CustomerTypeId, CustomerTypeName, Status FROM CustomerTypeMaster
    WHERE IFNULL(p_CustomerTypeId, 0) = 0 OR CustomerTypeId = p_CustomerTypeId
    ORDER BY CustomerTypeId;
END$$

CREATE OR REPLACE PROCEDURE StateMaster_Get_4_APP(IN p_StateId BIGINT)
BEGIN
    SELECT StateId, StateName, Status FROM StateMaster
    WHERE Status = 1 AND (IFNULL(p_StateId, 0) = 0 OR StateId = p_StateId)
    ORDER BY StateName;
END$$

CREATE OR REPLACE PROCEDURE CityMaster_Get_By_StateId(IN p_StateId BIGINT)
BEGIN
    SELECT CityId, StateId, CityName, Status FROM CityMaster WHERE StateId = p_StateId ORDER BY CityName;
END$$

CREATE OR REPLACE PROCEDURE CityAreaMaster_Get_By_CityId(IN p_CityId BIGINT)
BEGIN
    SELECT CityAreaId, CityId, CityAreaName AS AreaName, PinCode, Status FROM CityAreaMaster
    WHERE CityId = p_CityId ORDER BY CityAreaName;
END$$

CREATE OR REPLACE PROCEDURE AreaTerritoryMaster_Get_By_Area(IN p_CityAreaId BIGINT)
BEGIN
    SELECT AreaTerritoryId, AreaTerritoryName, CityAreaId AS FromCityAreaId, ToCityAreaId, Status
    FROM AreaTerritoryMaster WHERE CityAreaId = p_CityAreaId ORDER BY AreaTerritoryName;
END$$

CREATE OR REPLACE PROCEDURE ProductCategory_Get(IN p_CategoryId BIGINT)
BEGIN
    SELECT CategoryId, CategoryName, Status FROM ProductCategory
    WHERE IFNULL(p_CategoryId, 0) = 0 OR CategoryId = p_CategoryId
    ORDER BY CategoryName;
END$$

CREATE OR REPLACE PROCEDURE ProductSubcategory_Get_By_CategoryId(IN p_CategoryId BIGINT)
BEGIN
    SELECT SubCategoryId, CategoryId, SubCategoryName AS subCategoryName, Status FROM ProductSubcategory
    WHERE CategoryId = p_CategoryId ORDER BY SubCategoryName;
END$$

CREATE OR REPLACE PROCEDURE ProductSubcategory_Get_All()
BEGIN
    SELECT SubCategoryId, CategoryId, SubCategoryName AS subCategoryName, Status FROM ProductSubcategory
    ORDER BY SubCategoryName;
END$$

-- The brands of a category and subcategory (0 for either: any).
CREATE OR REPLACE PROCEDURE ProductBrand_Get_Filter_by_Category_SubCategory_Koffice(IN p_CategoryId BIGINT, IN p_SubCategoryId BIGINT)
BEGIN
    SELECT b.BrandId AS ProductBrandId, b.BrandName, b.Status, b.CategoryId, b.SubCategoryId,
           c.CategoryName, s.SubCategoryName AS subCategoryName
    FROM ProductBrand b
    LEFT JOIN ProductCategory c ON c.CategoryId = b.CategoryId
    LEFT JOIN ProductSubcategory s ON s.SubCategoryId = b.SubCategoryId
    WHERE (IFNULL(p_CategoryId, 0) = 0 OR b.CategoryId = p_CategoryId)
      AND (IFNULL(p_SubCategoryId, 0) = 0 OR b.SubCategoryId = p_SubCategoryId)
    ORDER BY b.BrandName;
END$$

CREATE OR REPLACE PROCEDURE ProductMaster_Get_Koffice(IN p_ProductId BIGINT)
BEGIN
    SELECT ProductId, ProductCode, ProductName, ProductDescription, Pack, GST, Status FROM ProductMaster
    WHERE IFNULL(p_ProductId, 0) = 0 OR ProductId = p_ProductId
    ORDER BY ProductName;
END$$

-- Active products of a category, subcategory and brand (each optional) whose name, code, category,
-- subcategory or brand holds the keyword; IsWishlist tells whether the business partner keeps
-- the product on the wishlist (the employee app passes the id as sent: '' for none).
CREATE OR REPLACE PROCEDURE ProductMaster_Get_By_CategoryId_SubCategoryId_BrandId(IN p_CategoryId BIGINT, IN p_SubCategoryId BIGINT,
    IN p_BrandId BIGINT, IN p_SearchKeyword VARCHAR(200), IN p_BusinessPartnerId VARCHAR(20))
BEGIN
    DECLARE v_BusinessPartnerId BIGINT DEFAULT IFNULL(CAST(NULLIF(TRIM(p_BusinessPartnerId), '') AS INT), 0);
    SELECT p.ProductId, p.ProductCode, p.ProductName, p.ProductDescription, p.Pack, p.MRP, p.PTR, p.NetPrice,
           p.DiscountApplicable, p.VideoLink, c.CategoryName, s.SubCategoryName AS subCategoryName, b.BrandName, p.GST,
           p.SchemeName, p.Quantity, p.FreeQuantity, p.SpecialSchemeApplicable,
           DATE_FORMAT(p.ValidDate, '%m/%d/%Y') AS ValidDate,
           EXISTS (SELECT 1 FROM ProductWishlist w WHERE w.BusinessPartnerId = v_BusinessPartnerId AND w.ProductId = p.ProductId) AS IsWishlist
    FROM ProductMaster p
    LEFT JOIN ProductCategory c ON c.CategoryId = p.CategoryId
    LEFT JOIN ProductSubcategory s ON s.SubCategoryId = p.SubCategoryId
    LEFT JOIN ProductBrand b ON b.BrandId = p.BrandId
    WHERE p.Status = 1
      AND (IFNULL(p_CategoryId, 0) = 0 OR p.CategoryId = p_CategoryId)
      AND (IFNULL(p_SubCategoryId, 0) = 0 OR p.SubCategoryId = p_SubCategoryId)
      AND (IFNULL(p_BrandId, 0) = 0 OR p.BrandId = p_BrandId)
      AND (IFNULL(p_SearchKeyword, '') = ''
           OR p.ProductName LIKE CONCAT('%', p_SearchKeyword, '%')
           OR p.ProductCode LIKE CONCAT('%', p_SearchKeyword, '%')
           OR c.CategoryName LIKE CONCAT('%', p_SearchKeyword, '%')
           OR s.SubCategoryName LIKE CONCAT('%', p_SearchKeyword, '%')
           OR b.BrandName LIKE CONCAT('%', p_SearchKeyword, '%'))
    ORDER BY p.ProductName;
END$$

CREATE OR REPLACE PROCEDURE ProductImage_Get_By_ProductId(IN p_ProductId BIGINT)
BEGIN
    SELECT ProductImageId, ProductId, ProductImageName FROM ProductImage WHERE ProductId = p_ProductId ORDER BY ProductImageId;
END$$

CREATE OR REPLACE PROCEDURE Product_COA_Get_By_ProductId(IN p_ProductId BIGINT)
BEGIN
    SELECT ProductCOAId, ProductId, COAFileName FROM ProductCOA WHERE ProductId = p_ProductId ORDER BY ProductCOAId;
END$$

-- The stockists of the headquarters of the employee and of the employees under them (p_StockistId 0: all of them).
CREATE OR REPLACE PROCEDURE StockistMaster_Get_4_App_HQs(IN p_StockistId BIGINT, IN p_EmployeeId BIGINT)
BEGIN
    WITH team AS (SELECT EmployeeId, HeadQuaterId FROM EmployeeTeam WHERE ManagerId = p_EmployeeId)
    SELECT s.StockistId, s.StockistCode, s.StockistName, s.HeadQuaterId, s.HQName, s.Address1, s.Address2, s.Address3,
           s.StateId, s.StateName, s.CityId, s.CityName, s.CityAreaId, s.CityAreaName AS AreaName, s.PinCode, s.ContactNo,
           s.Status, s.CreatedDateTime
    FROM StockistWithNames s
    WHERE s.HeadQuaterId IN (SELECT HeadQuaterId FROM team)
      AND (IFNULL(p_StockistId, 0) = 0 OR s.StockistId = p_StockistId)
    ORDER BY s.StockistName;
END$$

CREATE OR REPLACE PROCEDURE BM_Meeting_Option_Get(IN p_BMMeetingOptionsId INT)
BEGIN
    SELECT BMMeetingOptionsId, OptionName, Status FROM BMMeetingOptions
    WHERE IFNULL(p_BMMeetingOptionsId, 0) = 0 OR BMMeetingOptionsId = p_BMMeetingOptionsId
    ORDER BY BMMeetingOptionsId;
END$$

CREATE OR REPLACE PROCEDURE TravelType_Get(IN p_TravelTypeId INT)
BEGIN
    SELECT TravelTypeId, TravelTypeName, Status FROM TravelType
    WHERE IFNULL(p_TravelTypeId, 0) = 0 OR TravelTypeId = p_TravelTypeId
    ORDER BY TravelTypeId;
END$$

-- The caller passes the id as the app sent it: '' as for 0.
CREATE OR REPLACE PROCEDURE OtherFieldWork_Get(IN p_OtherFieldWorkId VARCHAR(20))
BEGIN
    DECLARE v_Id INT DEFAULT IFNULL(CAST(NULLIF(TRIM(p_OtherFieldWorkId), '') AS INT), 0);
    SELECT OtherFieldWorkId, OtherFieldWorkName, Status, NeedRemark FROM OtherFieldWork
    WHERE v_Id = 0 OR OtherFieldWorkId = v_Id
    ORDER BY OtherFieldWorkId;
END$$

CREATE OR REPLACE PROCEDURE ExpenseTypeMaster_Get(IN p_ExpenseTypeId INT)
BEGIN
    SELECT ExpenseTypeId, ExpenseTypeName, Status FROM ExpenseTypeMaster
    WHERE IFNULL(p_ExpenseTypeId, 0) = 0 OR ExpenseTypeId = p_ExpenseTypeId
    ORDER BY ExpenseTypeId;
END$$

DELIMITER ;
