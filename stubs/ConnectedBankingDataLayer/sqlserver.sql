-- Stand-in part of the host's data layer: the SQL Server functions and catalogue view that its queries use, on PostgreSQL.
create or replace function isnull(anyelement, anyelement) returns anyelement as 'select coalesce($1, $2)' language sql immutable;
create or replace function getdate() returns timestamp as 'select localtimestamp' language sql stable;
create or replace function charindex(text, text) returns integer as 'select strpos($2, $1)' language sql immutable;
create or replace function len(text) returns integer as 'select length(rtrim($1))' language sql immutable;
create schema if not exists sys;
create or replace view sys.views as select table_name::text as name from information_schema.views where table_schema = 'public';
