-- Database 01pr1: the tables that Data/DbHelper.cs reads and writes, and the bouquet catalogue.
CREATE TABLE IF NOT EXISTS "Users" (
    "Id" serial PRIMARY KEY,
    "Login" text,
    "Password" text,
    "FullName" text,
    "Phone" text,
    "Address" text
);

CREATE TABLE IF NOT EXISTS "Bouquets" (
    "Id" serial PRIMARY KEY,
    "Name" text,
    "Price" numeric,
    "ImageName" text
);

CREATE TABLE IF NOT EXISTS "CartItems" (
    "Id" serial PRIMARY KEY,
    "UserId" integer REFERENCES "Users",
    "BouquetId" integer REFERENCES "Bouquets",
    "Quantity" integer
);

CREATE TABLE IF NOT EXISTS "Orders" (
    "Id" serial PRIMARY KEY,
    "UserId" integer REFERENCES "Users",
    "CustomerName" text,
    "Phone" text,
    "Address" text,
    "ItemsSummary" text,
    "TotalAmount" numeric
);

INSERT INTO "Bouquets" ("Name", "Price", "ImageName")
SELECT * FROM (VALUES
    ('Красные розы', 3500, 'roses.png'),
    ('Весенние тюльпаны', 2200, 'tulips.png'),
    ('Полевые ромашки', 1500, 'daisies.png')) AS seed
WHERE NOT EXISTS (SELECT 1 FROM "Bouquets");
