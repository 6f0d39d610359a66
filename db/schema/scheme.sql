-- Schemes offered to business partners, their products and vouchers.

CREATE TABLE SchemeMaster (
    SchemeId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SchemeName VARCHAR(200) NOT NULL,
    SchemeTypeId INT NULL,
    CustomerTypeId INT NULL,
    EligibilityPrice DECIMAL(18,2) NOT NULL DEFAULT 0,
    Status TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE SchemeProduct (
    SchemeProductId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SchemeId BIGINT NOT NULL,
    ProductId BIGINT NOT NULL
);

CREATE TABLE SchemeVouchers (
    VoucherId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SchemeId BIGINT NOT NULL
);
