-- The program's database on PostgreSQL: the tables, views and stored procedures (as functions) that the
-- code reads, writes and calls. Load after stubs/sqlserver.sql.
create schema if not exists dbo;
set search_path = dbo, public;

-- WeChat/DingTalk access tokens; expires_in is a Unix time in seconds.
create table w_wechat_token (
    appid varchar(64) primary key,
    access_token varchar(512),
    expires_in bigint
);

-- A WeChat user and the students (registration numbers) or staff id bound to it.
create table w_user (
    id serial primary key,
    user_type int,
    user_id varchar(64),
    open_id varchar(128),
    user_ids varchar(1024)
);

-- Payment-query binding of a phone number to a WeChat user.
create table w_user_query (
    id serial primary key,
    user_tel varchar(32),
    open_id varchar(128)
);

-- Students; FTABLENAME is the registration number, FTYPE '预报名' marks a pre-registration.
create table TALVEBEX_CUST_STU (
    FTABLENAME varchar(64) primary key,
    MC varchar(64),
    FTYPE varchar(16)
);

-- Purges the pre-registration students; dataState 0 is success.
create function bs_sp_delPreRegStuData() returns table (dataState int) language sql as $$
    delete from TALVEBEX_CUST_STU where FTYPE = '预报名';
    select 0;
$$;
