-- What the retailer app keeps beside the catalogue: wished products, and the further stockists of an order.

-- Products wished by a business partner (from the retailer app, or by an employee during a visit).
CREATE TABLE ProductWishlist (
    WishlistId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    BusinessPartnerId BIGINT NOT NULL,
    ProductId BIGINT NOT NULL,
    EmployeeId BIGINT NULL,
    TourPlanDetailId BIGINT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    UNIQUE KEY (BusinessPartnerId, ProductId)
);

-- The stockists of an order after the first (Orders.StockistId holds the first).
CREATE TABLE OrderStockist (
    OrderStockistId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OrderId BIGINT NOT NULL,
    StockistId BIGINT NOT NULL
);
