-- Schemes offered to business partners, their types, gift products and vouchers.

CREATE TABLE SchemeTypeMaster (
    SchemeTypeId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SchemeTypeName VARCHAR(100) NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

-- A scheme gives its products (SchemeProduct) to an order worth EligibilityCriteriaPrice (a slab).
-- A scheme with a SpecialProductId is a special scheme: it counts only the amount ordered of that
-- product, and the slab schemes leave it out; isFreeGift: that amount still counts for the slabs.
-- CustomerTypeId NULL: for every customer type.
CREATE TABLE SchemeMaster (
    SchemeId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SchemeName VARCHAR(200) NOT NULL,
    SchemeDescription VARCHAR(1000) NULL,
    SchemePhoto VARCHAR(200) NULL,
    SchemeTypeId INT NULL,
    CustomerTypeId INT NULL,
    DivisionId BIGINT NULL,
    EligibilityCriteriaPrice DECIMAL(18,2) NOT NULL DEFAULT 0,
    SpecialProductId BIGINT NULL,
    isFreeGift TINYINT(1) NOT NULL DEFAULT 0,
    ValidFrom DATE NOT NULL,
    ValidTo DATE NOT NULL,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE SchemeProduct (
    SchemeProductId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SchemeId BIGINT NOT NULL,
    ProductId BIGINT NOT NULL,
    Quantity INT NOT NULL DEFAULT 1
);

-- Scratch-card vouchers of a scheme: the n-th voucher goes with the n-th product of the scheme.
CREATE TABLE SchemeVouchers (
    VoucherId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SchemeId BIGINT NOT NULL,
    VoucherCode VARCHAR(50) NOT NULL
);
