-- Database ixsanor: the tables that Data/DbHelper.cs reads and writes, and the first administrator.
CREATE TABLE IF NOT EXISTS "Users" (
    "Id" serial PRIMARY KEY,
    "Login" text,
    "Password" text,
    "FullName" text,
    "Role" text,
    "BirthYear" integer,
    "PhotoData" bytea
);

CREATE TABLE IF NOT EXISTS "Games" (
    "Id" serial PRIMARY KEY,
    "Title" text,
    "Category" text,
    "Genre" text,
    "Theme" text,
    "AgeLimit" integer,
    "Description" text,
    "IsExclusive" boolean,
    "RentPrice" numeric,
    "PhotoData" bytea
);

CREATE TABLE IF NOT EXISTS "GameSessions" (
    "Id" serial PRIMARY KEY,
    "StartTime" timestamp,
    "MasterId" integer REFERENCES "Users" ON DELETE CASCADE,
    "MinPlayers" integer,
    "MaxPlayers" integer,
    "GamesList" text
);

CREATE TABLE IF NOT EXISTS "SessionRegistrations" (
    "SessionId" integer REFERENCES "GameSessions" ON DELETE CASCADE,
    "UserId" integer REFERENCES "Users" ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS "Tournaments" (
    "Id" serial PRIMARY KEY,
    "EventDateTime" timestamp,
    "AgeLimit" integer,
    "GameId" integer REFERENCES "Games" ON DELETE CASCADE,
    "Price" numeric,
    "MasterId" integer REFERENCES "Users" ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS "TournamentRegistrations" (
    "TournamentId" integer REFERENCES "Tournaments" ON DELETE CASCADE,
    "UserId" integer REFERENCES "Users" ON DELETE CASCADE,
    "PlayerFullName" text,
    "PlayerAge" integer
);

-- The administrator admin / admin; passwords are kept as "salt:hash" (DbHelper.HashPassword)
INSERT INTO "Users" ("Login", "Password", "FullName", "Role", "BirthYear")
SELECT 'admin', 'wtepW8ex7nT29BzOWIkGXg==:arJ2/lapJO5hrGtvuRQRNUnU7JECSPs5yyVBIYKqAvg=', 'Иванов Иван Иванович', 'Администратор', 1990
WHERE NOT EXISTS (SELECT 1 FROM "Users" WHERE "Login" = 'admin');

-- An administrator seeded by an earlier version with the password in plain text gets its hash
UPDATE "Users" SET "Password" = 'wtepW8ex7nT29BzOWIkGXg==:arJ2/lapJO5hrGtvuRQRNUnU7JECSPs5yyVBIYKqAvg=' WHERE "Login" = 'admin' AND "Password" = 'admin';
