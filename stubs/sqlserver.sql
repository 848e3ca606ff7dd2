-- Stand-in for SQL Server's built-ins that the program's SQL calls, as PostgreSQL functions and operators.
-- Loaded before db/schema.sql; everything lives in schema dbo, which is on the search path.
create schema if not exists dbo;
set search_path = dbo, public;

create function getdate() returns timestamp language sql as 'select localtimestamp';
create function isnull(anyelement, anyelement) returns anyelement language sql as 'select coalesce($1, $2)';
create function charindex(text, text) returns int language sql as 'select strpos($2, $1)';
create function dateadd(text, bigint, timestamp) returns timestamp language sql as 'select $3 + ($2 || '' '' || $1)::interval';
create function year(timestamp) returns int language sql as 'select extract(year from $1)::int';
create function month(timestamp) returns int language sql as 'select extract(month from $1)::int';
create operator + (leftarg = text, rightarg = text, function = textcat);
