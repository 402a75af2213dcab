-- Stand-in for SQL Server: what PostgreSQL lacks of the T-SQL that ZalreDex and db/ use.
-- Run by the stand-in in every base it creates.
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp AS 'SELECT LOCALTIMESTAMP(3)' LANGUAGE sql;
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
-- bit columns take 0 and 1, as in SQL Server.
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
