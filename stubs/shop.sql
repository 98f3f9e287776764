-- Sample database for the OleDb stand-in (stubs/OleDb): MariaDB with sql_mode=MSSQL, loaded by
-- run.sh when the database starts. Products is the table that TableRow maps; ProductsInStock is a
-- stored procedure with one parameter that returns rows of it.
DROP DATABASE IF EXISTS shop;
CREATE DATABASE shop;
USE shop;

CREATE TABLE Products (
    ID DOUBLE PRIMARY KEY,
    [Product Name] VARCHAR(50),
    [Stock Quantity] DOUBLE
);

INSERT INTO Products VALUES (1, 'Apples', 10), (2, 'Bananas', 0), (3, 'Cherries', 25);

DELIMITER //
CREATE PROCEDURE ProductsInStock(IN MinimumQuantity DOUBLE)
BEGIN
    SELECT ID, [Product Name], [Stock Quantity] FROM Products
    WHERE [Stock Quantity] >= MinimumQuantity ORDER BY ID;
END//
DELIMITER ;
