-- Orders taken by employees or placed by retailers, their products, vouchers and gifts, and the
-- invoice claims of orders with their images.

CREATE TABLE OrderStatusMaster (
    OrderStatusId INT NOT NULL PRIMARY KEY,
    OrderStatusName VARCHAR(50) NOT NULL
);

INSERT INTO OrderStatusMaster (OrderStatusId, OrderStatusName) VALUES (1, 'Order Placed'), (2, 'Dispatched'), (3, 'Delivered'), (4, 'Cancelled');

-- The numbers that Order_Get_New_OrderNo hands out.
CREATE SEQUENCE OrderNo_Sequence START WITH 1 INCREMENT BY 1;

-- An order: TotalAmount is the sum of the amounts of its products (Order_Products_Save_Via_App).
CREATE TABLE Orders (
    OrderId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OrderNo VARCHAR(50) NOT NULL UNIQUE,
    BusinessPartnerId BIGINT NULL,
    EmployeeId BIGINT NULL,
    StockistId BIGINT NULL,
    TourPlanDetailId BIGINT NULL,
    TotalAmount DECIMAL(18,2) NOT NULL DEFAULT 0,
    Remark VARCHAR(1000) NULL,
    OrderViaEmployee TINYINT(1) NOT NULL DEFAULT 0,
    OrderStatusId INT NOT NULL DEFAULT 1,
    IsOrderFinished TINYINT(1) NOT NULL DEFAULT 0,
    PlaceByNetPrice TINYINT(1) NOT NULL DEFAULT 0,
    CreatedDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- A product of an order, with the prices of the product when the order was placed.
CREATE TABLE OrderProducts (
    OrderProductId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OrderId BIGINT NOT NULL,
    ProductId BIGINT NOT NULL,
    Qty INT NOT NULL DEFAULT 0,
    FreeQuantity INT NOT NULL DEFAULT 0,
    MRP DECIMAL(18,2) NOT NULL DEFAULT 0,
    PTR DECIMAL(18,2) NOT NULL DEFAULT 0,
    PTS DECIMAL(18,2) NOT NULL DEFAULT 0,
    NetPTS DECIMAL(18,2) NOT NULL DEFAULT 0,
    NetPrice DECIMAL(18,2) NOT NULL DEFAULT 0,
    GST DECIMAL(18,2) NOT NULL DEFAULT 0,
    Amount DECIMAL(18,2) NOT NULL DEFAULT 0,
    KEY (OrderId)
);

-- A scheme opted with an order: the voucher with its code and the gift product (not in the total).
CREATE TABLE OrderVouchers (
    OrderVoucherId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OrderId BIGINT NOT NULL,
    SchemeId BIGINT NOT NULL,
    VoucherId BIGINT NULL,
    VoucherCode VARCHAR(50) NULL,
    ProductId BIGINT NULL,
    Qty INT NOT NULL DEFAULT 1,
    Amount DECIMAL(18,2) NOT NULL DEFAULT 0,
    SchemeOpted TINYINT(1) NOT NULL DEFAULT 0,
    KEY (OrderId)
);

-- An invoice claimed against an order, approved or rejected by the RM and then by the ZM.
CREATE TABLE OrderInvoiceClaim (
    OrderInvoiceClaimId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OrderId BIGINT NOT NULL,
    InvoiceNo VARCHAR(50) NOT NULL,
    InvoiceDate DATE NULL,
    InvoiceValue DECIMAL(18,2) NOT NULL DEFAULT 0,
    KoyeInvoiceValue DECIMAL(18,2) NOT NULL DEFAULT 0,
    DivisionId BIGINT NULL,
    InvoiceClaimDateTime DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    ClaimApproveByRM DATETIME NULL,
    ClaimRejectByRM DATETIME NULL,
    ClaimApproveByZM DATETIME NULL,
    ClaimRejectByZM DATETIME NULL,
    KEY (OrderId)
);

-- The images (files) of an invoice claim.
CREATE TABLE OrderInvoiceImage (
    OrderInvoiceImageId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OrderInvoiceClaimId BIGINT NOT NULL,
    InvoiceImage VARCHAR(200) NOT NULL,
    KEY (OrderInvoiceClaimId)
);
