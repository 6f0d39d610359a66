-- The master lists: places, customer types, products, stockists and the options of the employee app.

CREATE TABLE StateMaster (
    StateId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    StateName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedBy BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE CityMaster (
    CityId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    StateId BIGINT NOT NULL,
    CityName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedBy BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE CityAreaMaster (
    CityAreaId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CityId BIGINT NOT NULL,
    CityAreaName VARCHAR(100) NOT NULL,
    PinCode VARCHAR(10) NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedBy BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE AreaTerritoryMaster (
    AreaTerritoryId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CityAreaId BIGINT NOT NULL,
    AreaTerritoryName VARCHAR(100) NOT NULL,
    -- A territory runs from its area (CityAreaId) to another area.
    ToCityAreaId BIGINT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE CustomerTypeMaster (
    CustomerTypeId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CustomerTypeName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

-- The code takes customer type 2 for a stockist.
INSERT INTO CustomerTypeMaster (CustomerTypeId, CustomerTypeName) VALUES (1, 'Retailer'), (2, 'Stockist');

CREATE TABLE ProductCategory (
    CategoryId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CategoryName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE ProductSubcategory (
    SubCategoryId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CategoryId BIGINT NOT NULL,
    SubCategoryName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE ProductDivision (
    DivisionId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Product_DivisionName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE ProductBrand (
    BrandId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    BrandName VARCHAR(100) NOT NULL,
    CategoryId BIGINT NULL,
    SubCategoryId BIGINT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE ProductMaster (
    ProductId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ProductName VARCHAR(200) NOT NULL,
    CategoryId BIGINT NOT NULL,
    SubCategoryId BIGINT NULL,
    BrandId BIGINT NULL,
    DivisionId BIGINT NULL,
    ProductCode VARCHAR(50) NULL,
    ProductDescription VARCHAR(1000) NULL,
    Pack VARCHAR(100) NULL,
    MRP DECIMAL(18,2) NOT NULL DEFAULT 0,
    PTR DECIMAL(18,2) NOT NULL DEFAULT 0,
    NetPrice DECIMAL(18,2) NOT NULL DEFAULT 0,
    PTS DECIMAL(18,2) NOT NULL DEFAULT 0, -- price to stockist and its net price (order products)
    NetPTS DECIMAL(18,2) NOT NULL DEFAULT 0,
    DiscountApplicable DECIMAL(18,2) NOT NULL DEFAULT 0,
    GST DECIMAL(18,2) NOT NULL DEFAULT 0,
    VideoLink VARCHAR(500) NULL,
    ProductTag VARCHAR(100) NULL, -- a search tag that the retailer app offers in its filter
    -- The product's own quantity scheme: buy Quantity, get FreeQuantity free, until ValidDate.
    SchemeName VARCHAR(200) NULL,
    Quantity INT NOT NULL DEFAULT 0,
    FreeQuantity INT NOT NULL DEFAULT 0,
    SpecialSchemeApplicable TINYINT(1) NOT NULL DEFAULT 0,
    ValidDate DATE NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE ProductImage (
    ProductImageId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ProductId BIGINT NOT NULL,
    ProductImageName VARCHAR(200) NOT NULL
);

-- Certificates of analysis (COA) of a product: files under admin/media/coa/.
CREATE TABLE ProductCOA (
    ProductCOAId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ProductId BIGINT NOT NULL,
    COAFileName VARCHAR(200) NOT NULL
);

CREATE TABLE StockistMaster (
    StockistId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    StockistCode VARCHAR(50) NULL,
    StockistName VARCHAR(200) NOT NULL,
    HeadQuaterId INT NULL,
    Address1 VARCHAR(300) NULL,
    Address2 VARCHAR(300) NULL,
    Address3 VARCHAR(300) NULL,
    StateId BIGINT NULL,
    CityId BIGINT NULL,
    CityAreaId BIGINT NULL,
    PinCode VARCHAR(10) NULL,
    ContactNo VARCHAR(20) NULL,
    Email VARCHAR(150) NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE TravelType (
    TravelTypeId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TravelTypeName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE OtherFieldWork (
    OtherFieldWorkId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OtherFieldWorkName VARCHAR(100) NOT NULL,
    NeedRemark TINYINT(1) NOT NULL DEFAULT 0,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE ExpenseTypeMaster (
    ExpenseTypeId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ExpenseTypeName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

-- The options a BM picks for the outcome of a meeting.
CREATE TABLE BMMeetingOptions (
    BMMeetingOptionsId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OptionName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);
