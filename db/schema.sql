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

-- ===== Shared by the student, payment and notification pages =====

-- Students; FTABLENAME is the registration number, MC the name, FCITY the class, FTYPE '预报名' marks a
-- pre-registration, FDELETE the fast-pay state.
create table TALVEBEX_CUST_STU (
    FTABLENAME varchar(64) primary key,
    MC varchar(64),
    FTYPE varchar(16),
    FCARDNO varchar(64),
    FSEX varchar(8),
    FCITY varchar(64),
    FSTUMC varchar(64),
    FAREABANK varchar(64),
    FMEMO varchar(256),
    QUERUCARDNO varchar(64),
    school_id varchar(64),
    FDELETE varchar(8),
    ORGNUM varchar(64),
    FFREEITEM9 varchar(64),
    FFREEITEM10 varchar(64),
    FFREEITEM11 varchar(64),
    FFREEITEM21 varchar(64),
    FFREEITEM31 varchar(64),
    FFREEITEM61 varchar(64),
    -- what the e-signature contracts print
    出生日期 varchar(32), 学生电话 varchar(32), 监护人姓名 varchar(64), 与学生关系 varchar(16), 家长电话 varchar(32),
    家庭地址 varchar(256), 合计大写 varchar(64), 合计小写 numeric(12, 2), 项目 varchar(64), 招生老师 varchar(64),
    课时费 numeric(12, 2), 培训资料费 numeric(12, 2), 其他费用 numeric(12, 2)
);

-- Purges the pre-registration students; dataState 0 is success.
create function bs_sp_delPreRegStuData() returns table (dataState int) language sql as $$
    delete from TALVEBEX_CUST_STU where FTYPE = '预报名';
    select 0;
$$;

-- The students as the WeChat pages query them.
create view VIEW_SCHOOLwx_STUQUERY as
    select FTABLENAME, FCARDNO, MC, FSEX, FCITY, FSTUMC, FAREABANK, FMEMO, QUERUCARDNO, school_id,
           FCARDNO as 身份证号, MC as 姓名, FSEX as 性别, 出生日期, 学生电话, 监护人姓名, 与学生关系, 家长电话, 家庭地址,
           合计大写, 合计小写, 项目, 招生老师, 课时费, 培训资料费, 其他费用
    from TALVEBEX_CUST_STU;

-- System parameters; SOFTUSEDW is the school's name.
create table PRP_SYS_PARA (
    SOFTUSEDW varchar(128)
);

-- Fee orders and their receipts. An order placed online (CREATE_BY '网络') waits with FCHECKERID '待支付' until
-- a bank's notice or a poll marks it paid: FCHECKERID cleared, REZF_LSH the bank's serial. FPIAOHAO holds the
-- e-invoice number. MARKETBH is the order number the banks see, ITEMBH the student's registration number.
create table SCHOOL_SKFREE (
    ID serial primary key,
    MARKETBH varchar(64),
    MARKETID varchar(32),
    ITEMBH varchar(64),
    ITEMMC varchar(64),
    FDEBITTOTAL numeric(12, 2),
    FDATE timestamp default localtimestamp,
    FMEMO varchar(256),
    CREATE_BY varchar(16) default '网络',
    FCHECKERID varchar(32) default '待支付',
    REZF_LSH varchar(64),
    FPIAOHAO varchar(128)
);

-- Bank serials of paid orders that could not be marked paid.
create table w_order_query (
    id serial primary key,
    orderId varchar(64),
    wxOrderId varchar(64),
    totalFee varchar(32),
    CreateTime timestamp
);

-- Marks an order paid: message 1 and the receipt id when it was waiting, else message 0 and billid 0.
create function SP_PostData_wxSCHOOL_SKFREEsucciD(p_order varchar, p_lsh varchar)
returns table (message int, billid int, STUID varchar, open_id varchar) language sql as $$
    with paid as (
        update SCHOOL_SKFREE set FCHECKERID = null, REZF_LSH = p_lsh
        where MARKETBH = p_order and coalesce(FCHECKERID, '') <> ''
        returning ID, ITEMBH
    )
    select 1, paid.ID, paid.ITEMBH, (select u.open_id from w_user u where u.user_id = paid.ITEMBH limit 1) from paid
    union all
    select 0, 0, '', '' where not exists (select 1 from paid);
$$;

-- The same for the order polls.
create function SP_PostData_wxSCHOOL_SKFREEsucciD_repair(p_order varchar, p_lsh varchar)
returns table (message int, billid int) language sql as $$
    select message, billid from SP_PostData_wxSCHOOL_SKFREEsucciD(p_order, p_lsh);
$$;

-- Stores the e-invoice number on a receipt.
create function sp_byschool_dzfapiaoretu_Single(p_billid int, p_billno varchar)
returns table (响应状态 int, 相应消息 varchar) language sql as $$
    with billed as (update SCHOOL_SKFREE set FPIAOHAO = p_billno where ID = p_billid returning ID)
    select case when exists (select 1 from billed) then 1 else 0 end,
           case when exists (select 1 from billed) then '开票成功' else '单据不存在' end::varchar;
$$;

-- ===== Order polling =====

-- Online orders still waiting for payment, as the order polls ask the banks about them.
create view VIEW_BS_BANKSKQUERY as
    select MARKETBH as 交易流水号, FDATE as 交易日期 from SCHOOL_SKFREE
    where CREATE_BY = '网络' and coalesce(FCHECKERID, '') <> '';

-- How many times the polls have asked a bank about an order (up to SendNumLimit).
create table w_order_pay_query (
    id serial primary key,
    orderId varchar(64),
    createTime timestamp,
    queryNum int
);

-- ===== Bank payment notifications =====

-- Meal-card top-ups. An order placed online waits with FCHECKERID '待支付' until the bank's notice marks it paid:
-- FMONEY the amount paid, REZF_LSH the bank's serial; its ID is the serial the recharge service is told.
create table SCHOOL_MEALCARD (
    ID serial primary key,
    MARKETBH varchar(64),
    ITEMBH varchar(64),
    FMONEY numeric(12, 2),
    FDATE timestamp default localtimestamp,
    FCHECKERID varchar(32) default '待支付',
    REZF_LSH varchar(64)
);

-- Marks a top-up paid: state 1 and its serial when it was waiting, else state 0 and no serial.
create function SP_PostData_wxSCHOOL_Mealcardre_retu(p_order varchar, p_money numeric, p_lsh varchar)
returns table (Reture_State int, Reture_LSH varchar) language sql as $$
    with paid as (
        update SCHOOL_MEALCARD set FCHECKERID = null, FMONEY = p_money, REZF_LSH = p_lsh
        where MARKETBH = p_order and coalesce(FCHECKERID, '') <> ''
        returning ID
    )
    select 1, ID::varchar from paid
    union all
    select 0, ''::varchar where not exists (select 1 from paid);
$$;

-- The fee items of an order (PARID is SCHOOL_SKFREE.ID): item name, type and amount.
create table SCHOOL_SKFREEENTRY (
    ID serial primary key,
    PARID int,
    ITEMMC varchar(64),
    FTYPE varchar(32),
    FMONEY numeric(12, 2)
);

-- Dictionary: LB the kind, BH the code, MC the name. For LB '银行分账ID' BH is a split account and MC a fee item,
-- FMONEY1 the school's rate, FMONEY2 the partner's, FMONEY3 the platform's.
create table GD_DICT (
    ID serial primary key,
    LB varchar(64),
    BH varchar(64),
    MC varchar(64),
    FMONEY1 numeric(12, 4),
    FMONEY2 numeric(12, 4),
    FMONEY3 numeric(12, 4)
);

-- A paid order the bank split between accounts, and each account's share.
create table Prorate (
    ID serial primary key,
    OrderCode varchar(64),
    StuPayFee numeric(12, 2),
    CreateDate timestamp
);

create table ProrateRecord (
    ID serial primary key,
    OrderCode varchar(64),
    AccountCode varchar(64),
    AccountAmount numeric(12, 2),
    SchServiceFee numeric(12, 2),
    ByServiceFee numeric(12, 2),
    PartnerServiceFee numeric(12, 2),
    SchRate numeric(12, 4),
    ByRate numeric(12, 4),
    PartnerRate numeric(12, 4),
    ItemName varchar(64),
    ItemType varchar(32),
    SchChargeFee numeric(12, 2)
);

-- ===== Project-fee and staff pages =====

-- Staff (head teachers, finance staff, leaders): AUTOID is the id bound in w_user.user_id, FTYPE '新建' marks
-- a current record.
create table PRP_STUFF_INFO (
    AUTOID varchar(64) primary key,
    STUFF_NAME varchar(64),
    FTYPE varchar(16)
);

-- The choices a student makes for a way of paying (FPAYWAY, e.g. '迎新报名') that the add-fee pages show.
create table SCHOOL_PLAN (
    FTABLENAME varchar(64),
    FPAYWAY varchar(32),
    住宿类别 varchar(32),
    是否助学贷款 varchar(8),
    贷款金额 numeric(12, 2),
    是否缓交学费 varchar(8),
    缓交金额 numeric(12, 2),
    自愿购买床上用品 varchar(8),
    primary key (FTABLENAME, FPAYWAY)
);

-- A student's plan row for one way of paying.
create function SP_PostData_wxSCHOOL_PLANselect(p_stu varchar, p_payway varchar)
returns table (住宿类别 varchar, 是否助学贷款 varchar, 贷款金额 numeric, 是否缓交学费 varchar, 缓交金额 numeric,
               自愿购买床上用品 varchar) language sql as $$
    select 住宿类别, 是否助学贷款, 贷款金额, 是否缓交学费, 缓交金额, 自愿购买床上用品
    from SCHOOL_PLAN where FTABLENAME = p_stu and FPAYWAY = p_payway;
$$;

-- ===== Student pages =====

-- E-signatures of a student: EsType 1 the student's own, 2 and 3 the two that PayFeeList asks for when
-- IsUseESignature is "2"; PicUrl the signed image.
create table w_esignature (
    Id serial primary key,
    StuID varchar(64),
    EsType int,
    PicUrl varchar(256),
    CreateTime timestamp
);

-- Whether a student must first fill in the fee plan (PayFeeList, IsUseQueryPlanFee "0"): Reture_State 1 while
-- the student's plan is empty (ORGNUM, or FFREEITEM9 as Cyraro's form saves it).
create function SP_PostData_wxSCHOOL_PLANselcheck(p_stu varchar)
returns table (Reture_State int, messageerr varchar) language sql as $$
    select case when coalesce(ORGNUM, '') || coalesce(FFREEITEM9, '') = '' then 1 else 0 end,
           case when coalesce(ORGNUM, '') || coalesce(FFREEITEM9, '') = '' then '请先补充收费计划' else '' end::varchar
    from TALVEBEX_CUST_STU where FTABLENAME = p_stu;
$$;

-- ===== Receipt, e-signature and notice images =====

-- The fee lines of a paid receipt for its images, p_rows lines an image: V119SCBZ numbers the image, the
-- P_V119/P_V120 columns are what the receipt layouts print (those the schema holds no value for stay null).
create function SP_FM_SCHOOL_SKFREEEDIT_eBILL(p_id int, p_rows int)
returns table (V119SCBZ int, P_V119注册号 varchar, P_V119缴费日期 timestamp, P_V119姓名 varchar, P_V119学期年级 varchar,
    P_V119专业标准 varchar, P_V119专业班级 varchar, P_V119缴费学期 varchar, P_V119收费方式 varchar, P_V119备注 varchar,
    P_V119收款人 varchar, P_V12缴费方式 varchar, P_V120注册号 varchar, P_V120身份证号 varchar, P_V120性别 varchar,
    P_V120家长电话 varchar, P_V120学号 varchar, P_V120学制层次 varchar, P_V120单位名称 varchar, P_V120招生老师姓名 varchar,
    P_V120招生老师电话 varchar, P_V120缴费类别 varchar, P_V120赠送项目 varchar, P_V120票据抬头 varchar,
    P_V120票据地址 varchar, P_V120盖章地址 varchar, P_V120制单人 varchar, P_V120应收费项目 varchar, P_V120金额 numeric)
language sql as $$
    select ((row_number() over (order by e.ID) - 1) / p_rows + 1)::int,
           s.ITEMBH, s.FDATE, t.MC, t.FSTUMC, null, t.FCITY, s.MARKETID, s.CREATE_BY, s.FMEMO,
           null, null, s.ITEMBH, t.FCARDNO, t.FSEX, t.家长电话, null, null, null, t.招生老师,
           null, e.FTYPE, null, null, null, null, null, e.ITEMMC, e.FMONEY
    from SCHOOL_SKFREE s
    join SCHOOL_SKFREEENTRY e on e.PARID = s.ID
    left join TALVEBEX_CUST_STU t on t.FTABLENAME = s.ITEMBH
    where s.ID = p_id and coalesce(s.FCHECKERID, '') = ''
    order by e.ID;
$$;

-- Admission notices: Phone/My/Notification draws a student's row from CreateTime on.
create table Notification (
    ID serial primary key,
    StuId varchar(64),
    Term varchar(64),
    Level varchar(64),
    Level1 varchar(64),
    Level2 varchar(64),
    Name varchar(64),
    BegTime timestamp,
    EndTime timestamp,
    CreateTime timestamp
);

-- ===== Paid fees, receipts, e-invoices, top-ups and refunds as the student pages list them =====

-- A student's paid online fee lines summed by term, fee type and item, for one term or all (p_term '全部' or
-- empty). FTYPE '代收费' marks an agency charge, any other a school fee.
create function BYSCHOOL_ITEMBILLSUM(p_stu varchar, p_term varchar)
returns table (MARKETID varchar, FTYPE varchar, ITEMMC varchar, FMONEY numeric) language sql as $$
    select s.MARKETID, e.FTYPE, e.ITEMMC, sum(e.FMONEY)
    from SCHOOL_SKFREE s join SCHOOL_SKFREEENTRY e on e.PARID = s.ID
    where s.ITEMBH = p_stu and s.CREATE_BY = '网络' and coalesce(s.FCHECKERID, '') = ''
      and (coalesce(p_term, '') in ('', '全部') or s.MARKETID = p_term)
    group by s.MARKETID, e.FTYPE, e.ITEMMC
    order by s.MARKETID, e.FTYPE, e.ITEMMC;
$$;

-- A student's paid online receipts (p_stu; the first value, the school's, is not compared): p_type 0 all of
-- them, 1 those with an e-invoice number. p_search names the invoice kind; there is one.
create function sp_byschool_dzfapiaoface_list(p_school varchar, p_stu varchar, p_type int, p_search int)
returns table (ID int, MARKETBH varchar, MARKETID varchar, FDATE timestamp, FDEBITTOTAL numeric, FPIAOHAO varchar)
language sql as $$
    select ID, MARKETBH, MARKETID, FDATE, FDEBITTOTAL, FPIAOHAO from SCHOOL_SKFREE
    where ITEMBH = p_stu and CREATE_BY = '网络' and coalesce(FCHECKERID, '') = ''
      and (p_type = 0 or coalesce(FPIAOHAO, '') <> '')
    order by FDATE desc, ID desc;
$$;

-- A student's paid meal-card top-ups, newest first.
create function SP_PostData_wxSCHOOL_Mealcard_list(p_stu varchar)
returns table (MARKETBH varchar, FDATE timestamp, FMONEY numeric) language sql as $$
    select MARKETBH, FDATE, FMONEY from SCHOOL_MEALCARD
    where ITEMBH = p_stu and coalesce(FCHECKERID, '') = ''
    order by FDATE desc, ID desc;
$$;

-- The lines of the paid receipts, one row a line: MM_单据号 the line's id, MM_退费金额 what of it is not yet
-- asked back. A refund request is a SCHOOL_SKFREE row of its own: CREATE_BY '退费', FMEMO the order it refunds,
-- REZF_LSH that order's bank serial, FCHECKERID '待审核' until it is approved, its lines the items asked back
-- with negative amounts.
create view V_SCHOOL_ENTRYSKMX as
    select s.ITEMBH as MM_注册号, t.MC as MM_学生姓名, t.FSEX as MM_性别, s.FDATE as MM_发生时间, s.MARKETID as MM_期间,
           e.ITEMMC as MM_项目名称,
           case when e.FTYPE = '代收费' then r.left_fee else 0 end as MM_代收费退费金额,
           case when e.FTYPE = '代收费' then 0 else r.left_fee end as MM_学杂费退费金额,
           r.left_fee as MM_退费金额, s.FMEMO as MM_其他说明, null::varchar as MM_票面备注, t.FCARDNO as MM_身份证号码,
           t.FTYPE as MM_学生状态, t.FCITY as MM_分班班级, s.CREATE_BY as MM_结算方式, s.MARKETBH as MM_发票号码,
           s.CREATE_BY as MM_操作员, s.FDATE as MM_操作时间, e.ID as MM_单据号, t.FSTUMC as SK_FSTUFFMC,
           null::varchar as MM_学习层次, null::varchar as MM_所在院系, null::varchar as SK_RELATIONMC
    from SCHOOL_SKFREE s
    join SCHOOL_SKFREEENTRY e on e.PARID = s.ID
    left join TALVEBEX_CUST_STU t on t.FTABLENAME = s.ITEMBH
    cross join lateral (
        select e.FMONEY + coalesce(sum(re.FMONEY), 0) as left_fee
        from SCHOOL_SKFREE rs join SCHOOL_SKFREEENTRY re on re.PARID = rs.ID
        where rs.CREATE_BY = '退费' and rs.FMEMO = s.MARKETBH and re.ITEMMC = e.ITEMMC and re.FTYPE = e.FTYPE
    ) r
    where coalesce(s.FCHECKERID, '') = '';

-- Asks back the chosen lines (p_feeids, comma-joined line ids) of a student's paid online order whose bank
-- serial is p_wxorder, each in what is left of it: message 1 and the refund's id, or message 0 and why not.
create function Proc_CreateRefund(p_stu varchar, p_feeids varchar, p_order varchar, p_wxorder varchar)
returns table (message int, msg varchar) language sql as $$
    with lines as (
        select e.ITEMMC, e.FTYPE, v.MM_退费金额 as FMONEY, s.MARKETID, s.ITEMMC as STUMC
        from V_SCHOOL_ENTRYSKMX v
        join SCHOOL_SKFREEENTRY e on e.ID = v.MM_单据号
        join SCHOOL_SKFREE s on s.ID = e.PARID
        where v.MM_发票号码 = p_order and v.MM_注册号 = p_stu and v.MM_操作员 = '网络' and s.REZF_LSH = p_wxorder
          and v.MM_退费金额 > 0 and v.MM_单据号::varchar = any (string_to_array(p_feeids, ','))
    ), refund as (
        insert into SCHOOL_SKFREE (MARKETID, ITEMBH, ITEMMC, FDEBITTOTAL, FMEMO, CREATE_BY, FCHECKERID, REZF_LSH)
        select min(MARKETID), p_stu, min(STUMC), -sum(FMONEY), p_order, '退费', '待审核', p_wxorder from lines
        having count(*) > 0
        returning ID
    ), refund_lines as (
        insert into SCHOOL_SKFREEENTRY (PARID, ITEMMC, FTYPE, FMONEY)
        select refund.ID, lines.ITEMMC, lines.FTYPE, -lines.FMONEY from refund, lines
    )
    select 1, ('退费申请已提交，退费单号：' || ID)::varchar from refund
    union all
    select 0, '此订单没有可退的费用'::varchar where not exists (select 1 from lines);
$$;

-- ===== Staff and project-fee pages: class queries, attendance, finance counts, leader query, fee plans =====

-- Classes: MC the class name (the students' FCITY), FMASTERNAME the head teacher's name.
create table TALVEBEX_STOCK_STU (
    MC varchar(64) primary key,
    FMASTERNAME varchar(64)
);

-- The terms the orders of a class's students are in, latest first (the head teacher's term choice).
create function sp_wx_claslist(p_class varchar)
returns table (MARKETID varchar) language sql as $$
    select distinct s.MARKETID from SCHOOL_SKFREE s join TALVEBEX_CUST_STU t on t.FTABLENAME = s.ITEMBH
    where t.FCITY = p_class order by s.MARKETID desc;
$$;

-- The current students of one of the head teacher's classes with what each paid in the term (its paid orders,
-- FCHECKERID cleared), p_size a page:
-- p_state 0 all, 1 those who paid, 2 those who did not; p_search a part of the name or registration number.
create function sp_wx_clasquery(p_class varchar, p_term varchar, p_state int, p_search varchar, p_page int,
                                p_size int, p_master varchar)
returns table (FTABLENAME varchar, MC varchar, FCARDNO varchar, 已交金额 numeric, 交费状态 varchar) language sql as $$
    select FTABLENAME, MC, FCARDNO, FPAID, 交费状态 from (
        select t.FTABLENAME, t.MC, t.FCARDNO, coalesce(p.FPAID, 0) as FPAID,
               (case when p.FPAID > 0 then '已交' else '未交' end)::varchar as 交费状态,
               row_number() over (order by t.FTABLENAME) as n
        from TALVEBEX_CUST_STU t
        join TALVEBEX_STOCK_STU c on c.MC = t.FCITY and c.FMASTERNAME = p_master
        left join (select ITEMBH, sum(FDEBITTOTAL) as FPAID from SCHOOL_SKFREE
                   where MARKETID = p_term and coalesce(FCHECKERID, '') = '' group by ITEMBH) p on p.ITEMBH = t.FTABLENAME
        where t.FCITY = p_class and t.FTYPE = '新建'
          and (coalesce(p_search, '') = '' or strpos(t.MC, p_search) > 0 or strpos(t.FTABLENAME, p_search) > 0)
          and (p_state = 0 or (p_state = 1) = (coalesce(p.FPAID, 0) > 0))
    ) q where n between (p_page - 1) * p_size + 1 and p_page * p_size order by n;
$$;

-- Attendance of students that a head teacher (Creator) records: IsAttendance, IsType, LeaveStatus as the
-- Model.Enum types of those names.
create table STUDENT_Attendance (
    ID serial primary key,
    StudentNo varchar(64),
    AttendanceDate timestamp,
    IsAttendance int,
    IsType int,
    StartDate timestamp,
    EndDate timestamp,
    LeaveStatus int,
    Creator varchar(64),
    CreateDate timestamp,
    Editor varchar(64),
    EditDate timestamp,
    Remark varchar(256)
);

-- Staff punches: the name of the one punching, when, the result, the address it came from and the reason given.
create table PRP_SYS_KQ (
    ID serial primary key,
    操作员姓名 varchar(64),
    考勤时间 timestamp,
    考勤结果 varchar(16),
    IPADDRESS varchar(64),
    ComputerName varchar(256)
);

-- A punch of the current staff member p_user: FRESULT 1 when recorded, 0 when no current staff record has that id.
create function sp_crm_dkhand_app(p_user varchar, p_computer varchar, p_ip varchar)
returns table (FRESULT int) language sql as $$
    with punched as (
        insert into PRP_SYS_KQ (操作员姓名, 考勤时间, 考勤结果, IPADDRESS, ComputerName)
        select STUFF_NAME, localtimestamp, '正常', p_ip, p_computer from PRP_STUFF_INFO
        where AUTOID = p_user and FTYPE = '新建'
        returning ID
    )
    select count(*)::int from punched;
$$;

-- The takings of the paid orders a day between two dates, both included, for the charge office's staff member
-- p_staff (one charge office a database: it is not compared).
create function sp_wx_sksum(p_staff varchar, p_beg varchar, p_end varchar)
returns table (日期 date, 笔数 int, 金额 numeric) language sql as $$
    select FDATE::date, count(*)::int, sum(FDEBITTOTAL) from SCHOOL_SKFREE
    where coalesce(FCHECKERID, '') = '' and FDATE >= p_beg::date and FDATE < p_end::date + 1
    group by FDATE::date order by 1;
$$;

-- The finance staff's bill queries (QUERYFLAG as BYSCHOOL_SCHOOL_SDZXXXCLASS takes it) and the terms the
-- leaders choose from.
create view VIEW_BS_WXQUERY_CW as
    select * from (values ('按班级', '1'), ('按收费项目', '2')) v (COLUMNALIAS, QUERYFLAG);
create view VIEW_BS_WXQUERY_LEAD as
    select MARKETID as COLUMNALIAS from SCHOOL_SKFREE group by MARKETID;

-- What the paid orders of a term took, by class (p_flag '1') or by fee item (p_flag '2'): the students who paid
-- and the amount. The other arguments are the desktop report's and are not used here.
create function BYSCHOOL_SCHOOL_SDZXXXCLASS(p_type int, p_flag varchar, p_3 int, p_4 int, p_5 varchar, p_6 varchar,
    p_7 varchar, p_8 varchar, p_9 varchar, p_10 varchar, p_11 varchar, p_term varchar)
returns table (项目 varchar, 人数 int, 金额 numeric) language sql as $$
    select t.FCITY, count(distinct s.ITEMBH)::int, sum(s.FDEBITTOTAL) from SCHOOL_SKFREE s
    join TALVEBEX_CUST_STU t on t.FTABLENAME = s.ITEMBH
    where p_flag = '1' and s.MARKETID = p_term and coalesce(s.FCHECKERID, '') = '' group by t.FCITY
    union all
    select e.ITEMMC, count(distinct s.ITEMBH)::int, sum(e.FMONEY) from SCHOOL_SKFREE s
    join SCHOOL_SKFREEENTRY e on e.PARID = s.ID
    where p_flag = '2' and s.MARKETID = p_term and coalesce(s.FCHECKERID, '') = '' group by e.ITEMMC
    order by 1;
$$;

-- The leader's query: the term's takings by class, for the leader p_tel (not compared).
create function BYSCHOOL_SCHOOL_SDZXXXCLASS_LEAD(p_tel varchar, p_sel varchar)
returns table (项目 varchar, 人数 int, 金额 numeric) language sql as $$
    select * from BYSCHOOL_SCHOOL_SDZXXXCLASS(0, '1', 0, 0, '', '', '', '', '', '', '', p_sel);
$$;

-- A student's plan rows, every way of paying.
create function sp_byschool_planselect_list(p_stu varchar)
returns table (FPAYWAY varchar, 住宿类别 varchar, 是否助学贷款 varchar, 贷款金额 numeric, 是否缓交学费 varchar,
               缓交金额 numeric, 自愿购买床上用品 varchar) language sql as $$
    select FPAYWAY, 住宿类别, 是否助学贷款, 贷款金额, 是否缓交学费, 缓交金额, 自愿购买床上用品
    from SCHOOL_PLAN where FTABLENAME = p_stu order by FPAYWAY;
$$;

-- Refreshes the student's enrolment plan ('迎新报名') from the fields the add-fee pages save (ORGNUM the
-- accommodation, FFREEITEM11/21 the loan and its amount, FFREEITEM31/10 the deferral and its amount, FFREEITEM9
-- the bedding); Reture_State 1 and the message while the accommodation, which PayFeeList waits for, is empty.
create function SP_PostData_wxSCHOOL_PLANxqcheck(p_stu varchar)
returns table (Reture_State int, messageerr varchar) language sql as $$
    insert into SCHOOL_PLAN (FTABLENAME, FPAYWAY, 住宿类别, 是否助学贷款, 贷款金额, 是否缓交学费, 缓交金额, 自愿购买床上用品)
    select FTABLENAME, '迎新报名', ORGNUM, FFREEITEM11,
           case when FFREEITEM21 ~ '^[0-9]+(\.[0-9]+)?$' then FFREEITEM21::numeric end, FFREEITEM31,
           case when FFREEITEM10 ~ '^[0-9]+(\.[0-9]+)?$' then FFREEITEM10::numeric end, FFREEITEM9
    from TALVEBEX_CUST_STU where FTABLENAME = p_stu
    on conflict (FTABLENAME, FPAYWAY) do update set 住宿类别 = excluded.住宿类别, 是否助学贷款 = excluded.是否助学贷款,
        贷款金额 = excluded.贷款金额, 是否缓交学费 = excluded.是否缓交学费, 缓交金额 = excluded.缓交金额,
        自愿购买床上用品 = excluded.自愿购买床上用品;
    select case when coalesce(ORGNUM, '') = '' then 1 else 0 end,
           case when coalesce(ORGNUM, '') = '' then '请选择住宿类别' else '' end::varchar
    from TALVEBEX_CUST_STU where FTABLENAME = p_stu;
$$;

-- ===== Binding by ID card and mobile, SMS codes =====

-- A staff member's ID card, which Bind/UserBind's form asks for with the mobile (AUTOID).
alter table PRP_STUFF_INFO add column FCARDNO varchar(64);

-- Checks a user to be bound: message 1 when found, message2 the id bound in w_user (a registration number or a
-- staff AUTOID), else why not. Phone/Default hands p_type '学生' with a registration number and the school's
-- name (one school a database, it is not compared); Bind/UserBind hands the user type (1 a student, 2..5
-- staff) with the ID card and the mobile (a student's own or a parent's).
create function sp_wxcheck_usr(p_type varchar, p_id varchar, p_school varchar)
returns table (message int, message2 varchar) language sql as $$
    with found as (
        select FTABLENAME as id from TALVEBEX_CUST_STU where p_type = '学生' and FTABLENAME = p_id
        union all
        select FTABLENAME from TALVEBEX_CUST_STU where p_type = '1' and FCARDNO = p_id and p_school in (学生电话, 家长电话)
        union all
        select AUTOID from PRP_STUFF_INFO where p_type in ('2', '3', '4', '5') and FTYPE = '新建' and FCARDNO = p_id and AUTOID = p_school)
    select case when exists (select 1 from found) then 1 else 0 end,
           coalesce((select id from found limit 1), '身份证号或手机号码不正确')::varchar;
$$;

-- SMS codes sent to a mobile; state_id 0 saved, 1 sent, 3 sending failed.
create table w_sms_vaild (
    id serial primary key,
    mobile_phone varchar(32),
    send_date timestamp,
    vaild_code varchar(16),
    state_id varchar(8)
);

-- ===== Paying fees and topping up the meal card from the student pages =====

-- What a student owes: one line a fee item (ITEMMC) a term (MARKETID); FTYPE the kind of fee (FeeNameSet),
-- FMONEY the amount due. A line is paid by the paid orders' SCHOOL_SKFREEENTRY lines of that item and term.
create table SCHOOL_FEEDUE (
    ID serial primary key,
    FTABLENAME varchar(64),
    MARKETID varchar(32),
    ITEMMC varchar(64),
    FTYPE varchar(32),
    FMONEY numeric(12, 2)
);

-- A student's lines still owed (FOWE, the amount due less what was paid), of one term and kind of fee; an
-- empty term or kind means all.
create function SP_PostData_wxSCHOOL_SKFREEselect(p_stu varchar, p_term varchar, p_feetype varchar)
returns table (ID int, MARKETID varchar, ITEMMC varchar, FTYPE varchar, FMONEY numeric, FOWE numeric) language sql as $$
    select * from (
        select d.ID, d.MARKETID, d.ITEMMC, d.FTYPE, d.FMONEY, d.FMONEY - coalesce((
            select sum(e.FMONEY) from SCHOOL_SKFREEENTRY e join SCHOOL_SKFREE s on s.ID = e.PARID
            where s.ITEMBH = d.FTABLENAME and s.MARKETID = d.MARKETID and e.ITEMMC = d.ITEMMC and e.FTYPE = d.FTYPE
              and coalesce(s.FCHECKERID, '') = ''), 0)
        from SCHOOL_FEEDUE d
        where d.FTABLENAME = p_stu and (coalesce(p_term, '') = '' or d.MARKETID = p_term)
          and (coalesce(p_feetype, '') = '' or d.FTYPE = p_feetype)
    ) owed (ID, MARKETID, ITEMMC, FTYPE, FMONEY, FOWE)
    where FOWE > 0 order by MARKETID, ID;
$$;

-- Places a fee order waiting for payment: the lines p_feeids (SCHOOL_FEEDUE ids) at the amounts p_moneys, both
-- comma-joined, each still owed by the student and of one term. message 1 with the order number and amount,
-- else 0 and messageerr. The way of paying and FITEMTYPE are not kept.
create function SP_PostData_wxSCHOOL_SKFREEgetID(p_feetype varchar, p_paytype varchar, p_stu varchar, p_term varchar,
    p_feeids varchar, p_moneys varchar, p_fitemtype varchar)
returns table (message int, messageerr varchar, MARKETBH varchar, FDEBITTOTAL numeric) language sql as $$
    with lines as (
        select f.ID, f.MARKETID, f.ITEMMC, f.FTYPE, f.FOWE,
               case when l.amt ~ '^[0-9]+(\.[0-9]{1,2})?$' then l.amt::numeric end as AMT
        from unnest(string_to_array(p_feeids, ','), string_to_array(p_moneys, ',')) l (fid, amt)
        left join SP_PostData_wxSCHOOL_SKFREEselect(p_stu, p_term, p_feetype) f on f.ID::text = l.fid
    ), checked as (
        select case when count(*) = 0 then '请选择缴费项目'
                    when count(*) filter (where ID is null or AMT is null or AMT <= 0 or AMT > FOWE) > 0
                      or count(distinct ID) <> count(*) or count(distinct MARKETID) <> 1 then '缴费项目或金额有误'
                    else '' end as err
        from lines
    ), placed as (
        insert into SCHOOL_SKFREE (ID, MARKETBH, MARKETID, ITEMBH, ITEMMC, FDEBITTOTAL, FMEMO)
        select n, 'F' || to_char(localtimestamp, 'YYYYMMDDHH24MISS') || lpad(n::text, 8, '0'), o.term, p_stu,
               (select MC from TALVEBEX_CUST_STU where FTABLENAME = p_stu), o.total, o.memo
        from (select max(MARKETID) term, sum(AMT) total, string_agg(distinct FTYPE, ',') memo from lines) o, checked,
             nextval(pg_get_serial_sequence('school_skfree', 'id')) n
        where checked.err = ''
        returning ID, MARKETBH, FDEBITTOTAL
    ), entries as (
        insert into SCHOOL_SKFREEENTRY (PARID, ITEMMC, FTYPE, FMONEY)
        select placed.ID, l.ITEMMC, l.FTYPE, l.AMT from placed, lines l order by l.ID
    )
    select 1, ''::varchar, MARKETBH, FDEBITTOTAL from placed
    union all
    select 0, err::varchar, null, null from checked where err <> '';
$$;

-- The same for every line the student still owes in the term, at its full amount.
create function SP_PostData_wxSCHOOL_SKFREEgetPeridID(p_stu varchar, p_term varchar, p_paytype varchar)
returns table (message int, messageerr varchar, MARKETBH varchar, FDEBITTOTAL numeric) language sql as $$
    select g.* from (
        select string_agg(ID::text, ',' order by ID) ids, string_agg(FOWE::text, ',' order by ID) amts
        from SP_PostData_wxSCHOOL_SKFREEselect(p_stu, p_term, null) where coalesce(p_term, '') <> ''
    ) a, SP_PostData_wxSCHOOL_SKFREEgetID(null, p_paytype, p_stu, p_term, a.ids, a.amts, null) g;
$$;

-- The terms in which a student still owes, and how much.
create function sp_wx_stu_pay_term(p_stu varchar)
returns table (MARKETID varchar, FOWE numeric) language sql as $$
    select MARKETID, sum(FOWE) from SP_PostData_wxSCHOOL_SKFREEselect(p_stu, null, null) group by MARKETID order by MARKETID;
$$;

-- Places a meal-card top-up of p_money waiting for payment: message 1 with its number and amount, else 0.
create function SP_PostData_wxSCHOOL_Mealcardrecharge(p_stu varchar, p_money varchar, p_paytype varchar)
returns table (message int, messageerr varchar, MARKETBH varchar, FMONEY numeric) language sql as $$
    with amount as (
        select case when p_money ~ '^[0-9]+(\.[0-9]{1,2})?$' then p_money::numeric end amt
    ), placed as (
        insert into SCHOOL_MEALCARD (ID, MARKETBH, ITEMBH, FMONEY)
        select n, 'C' || to_char(localtimestamp, 'YYYYMMDDHH24MISS') || lpad(n::text, 8, '0'), p_stu, amt
        from amount, nextval(pg_get_serial_sequence('school_mealcard', 'id')) n where amt > 0
        returning MARKETBH, FMONEY
    )
    select 1, ''::varchar, MARKETBH, FMONEY from placed
    union all
    select 0, '请输入充值金额'::varchar, null, null where not exists (select 1 from placed);
$$;
