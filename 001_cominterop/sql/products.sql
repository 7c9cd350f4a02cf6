-- Northwind: the products table that WebForm1 lists, with a few sample rows
create table products (
	ProductID int identity(1,1) not null,
	ProductName nvarchar(40) not null,
	SupplierID int null,
	CategoryID int null,
	QuantityPerUnit nvarchar(20) null,
	UnitPrice money null,
	UnitsInStock smallint null,
	UnitsOnOrder smallint null,
	ReorderLevel smallint null,
	Discontinued bit not null
);
insert into products (ProductName, SupplierID, CategoryID, QuantityPerUnit, UnitPrice, UnitsInStock, UnitsOnOrder, ReorderLevel, Discontinued) values ('Chai', 1, 1, '10 boxes x 20 bags', 18, 39, 0, 10, 0);
insert into products (ProductName, SupplierID, CategoryID, QuantityPerUnit, UnitPrice, UnitsInStock, UnitsOnOrder, ReorderLevel, Discontinued) values ('Chang', 1, 1, '24 - 12 oz bottles', 19, 17, 40, 25, 0);
insert into products (ProductName, SupplierID, CategoryID, QuantityPerUnit, UnitPrice, UnitsInStock, UnitsOnOrder, ReorderLevel, Discontinued) values ('Pâté chinois', 25, 6, '24 boxes x 2 pies', 24, 115, 0, 20, 0);
insert into products (ProductName, SupplierID, CategoryID, QuantityPerUnit, UnitPrice, UnitsInStock, UnitsOnOrder, ReorderLevel, Discontinued) values ('Chef Anton''s Cajun Seasoning', 2, 2, '48 - 6 oz jars', 22, 53, 0, 0, 0);
insert into products (ProductName, SupplierID, CategoryID, QuantityPerUnit, UnitPrice, UnitsInStock, UnitsOnOrder, ReorderLevel, Discontinued) values ('Chef Anton''s Gumbo Mix', 2, 2, '36 boxes', 21.35, 0, 0, 0, 1);
