-- The retailer app's dashboard: figures and monthly order amounts of a business partner.
DELIMITER $$

-- Three result sets: wished products, amount of the orders, number of the orders.
CREATE OR REPLACE PROCEDURE BusinessPartner_Dashboard_Statistics(IN p_BusinessPartnerId BIGINT)
BEGIN
    SELECT COUNT(*) AS WishlistProductCnt FROM ProductWishlist w WHERE w.BusinessPartnerId = p_BusinessPartnerId;
    SELECT IFNULL(SUM(o.TotalAmount), 0) AS OrderAmount FROM Orders o WHERE o.BusinessPartnerId = p_BusinessPartnerId;
    SELECT COUNT(*) AS OrderCount FROM Orders o WHERE o.BusinessPartnerId = p_BusinessPartnerId;
END$$

-- Twelve result sets, January to December of the year: one row each with the month's name and the
-- amount of the business partner's orders (NULL when there are none).
CREATE OR REPLACE PROCEDURE Get_BP_Statictics(IN p_BusinessPartnerId BIGINT, IN p_Year INT)
BEGIN
    DECLARE v_Month INT DEFAULT 1;
    WHILE v_Month <= 12 DO
        SELECT MONTHNAME(MAKEDATE(p_Year, 1) + INTERVAL (v_Month - 1) MONTH) AS MonthName,
               (SELECT SUM(o.TotalAmount) FROM Orders o
                WHERE o.BusinessPartnerId = p_BusinessPartnerId AND YEAR(o.CreatedDateTime) = p_Year
                  AND MONTH(o.CreatedDateTime) = v_Month) AS TotalAmount;
        SET v_Month = v_Month + 1;
    END WHILE;
END$$

DELIMITER ;
