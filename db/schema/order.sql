-- Orders taken by employees or placed by retailers, and their products.

CREATE TABLE Orders (
    OrderId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OrderNo VARCHAR(50) NOT NULL,
    BusinessPartnerId BIGINT NOT NULL,
    EmployeeId BIGINT NULL,
    StockistId BIGINT NULL,
    OrderDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE OrderProducts (
    OrderProductId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OrderId BIGINT NOT NULL,
    ProductId BIGINT NOT NULL,
    Qty INT NOT NULL DEFAULT 0,
    Amount DECIMAL(18,2) NOT NULL DEFAULT 0
);
