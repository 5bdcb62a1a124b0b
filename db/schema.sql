-- The tables and view of the host's databases that the Connected Banking DLL reads and writes (PostgreSQL),
-- and the settings of bank 1. Licence rows and the host's own data come from a licensed installation.

-- host: licences, employees, shop
create table addon_saas_config (addon_prod_code integer, addon_service_user_id text, addon_passcode text);
create table med_addon_lic_mast (addon_prod_code integer, addon_ncl text);
create table med_addon_lic_user_dtl (prod_code integer, user_code integer, active integer default 1);
create table rsm_employee_master (rem_emp_id integer primary key, rem_emp_userid text, rem_active text default 'A');
create table med_shop_mast (msm_shop_name text, msm_rad_lic_no text, msm_subsc_lic text, msm_prod_code text, msm_customerid text, msm_default integer default 1);
create table med_seq_mast (msqm_tran_slno integer, msqm_tran_date timestamp, msqm_tran_tag text, msqm_tran_type text);

-- host: accounts
create table accgroupmaster (groupcode integer primary key, secondarylvl_basegroupcode integer);
create table accledgermaster (ledgercode integer primary key, ledgername text, groupcode integer);
create table accledger_beneficiary (ledgercode integer, accountno text, bankname text, branchname text, ifsccode text,
    accounttype text, bencode integer, acholdername text);
create table accvoucherbeneficiarydtl (voucherno integer, bankledgercode integer, creditacc text, ifsc text, amount numeric(18,2),
    currency text default 'INR', txntype text, payeename text, remarks text, uniqueid text, bulkid text, trans_state text, utrno text);

-- connected banking
create table accconnectedbanks (bankid integer primary key, bankname text, addonlicensecode integer);
create table accconbanktechdetails (bankid integer, property text, value text);
create table accconbankuserdtl (bankid integer, corpid text, userid text, aliasid text, urn text, emp_id integer,
    registration_state integer default 0, privileges integer default 0);
create table accconbankledgermapping (bankid integer, corpid text, userid text, aliasid text, bankledgercode integer, accountno text, ifsccode text);
create table accconbankestmt_temp (bankid integer, bankledgercode integer, empid integer, valuedate timestamp, amount numeric(18,2),
    crdr text, chequeno text, txndate timestamp, remarks text, tranid text, runningbalance numeric(18,2));
create table accconbankestmt (bankid integer, bankledgercode integer, empid integer, valuedate timestamp, amount numeric(18,2),
    crdr text, chequeno text, txndate timestamp, tranid text, remarks text, runningbalance numeric(18,2), uniqueid text, utrno text);
create table tracdlllog (logid bigserial primary key, functionname text, inputdateandtime timestamp, inputparameters text, ts timestamp,
    systemname text, outputdateandtime timestamp, generatedoutput text, timestamp bigserial);

-- the beneficiary vouchers not yet processed, with their bank user and debit account
create view view_cb_transprocess as
select acbl.bankid, acbl.corpid, acbl.userid, acbu.urn, acbl.accountno debitacc, avbd.creditacc, avbd.ifsc, avbd.amount, avbd.currency,
       avbd.txntype, avbd.payeename, avbd.uniqueid, avbd.bulkid, avbd.remarks, avbd.voucherno
from accvoucherbeneficiarydtl avbd
join accconbankledgermapping acbl on avbd.bankledgercode = acbl.bankledgercode
join accconbankuserdtl acbu on acbu.bankid = acbl.bankid and acbu.corpid = acbl.corpid and acbu.userid = acbl.userid
where coalesce(avbd.trans_state, 'NOT PROCESSED') = 'NOT PROCESSED';

-- bank 1: its addon licence, the function of each apitype, and the function's URL on the bank's API
insert into accconnectedbanks values (1, 'Connected Bank', 732);
insert into accconbanktechdetails values
    (1, '1', 'RegistrationAPI'), (1, '2', 'DeRegistrationAPI'), (1, '3', 'RegistrationStatusAPI'), (1, '4', 'OTPGenerationAPI'),
    (1, '5', 'TransactionAPI'), (1, '6', 'TransactionCheckAPI'), (1, '7', 'BalanceCheckAPI'), (1, '8', 'AccountStatementAPI'),
    (1, 'RegistrationAPI', 'http://localhost:8642/api/RegistrationAPI'),
    (1, 'DeRegistrationAPI', 'http://localhost:8642/api/DeRegistrationAPI'),
    (1, 'RegistrationStatusAPI', 'http://localhost:8642/api/RegistrationStatusAPI'),
    (1, 'OTPGenerationAPI', 'http://localhost:8642/api/OTPGenerationAPI'),
    (1, 'TransactionAPI', 'http://localhost:8642/api/TransactionAPI'),
    (1, 'TransactionCheckAPI', 'http://localhost:8642/api/TransactionCheckAPI'),
    (1, 'BalanceCheckAPI', 'http://localhost:8642/api/BalanceCheckAPI'),
    (1, 'AccountStatementAPI', 'http://localhost:8642/api/AccountStatementAPI'),
    (1, 'MaximumDayslimitBnkStmt', '30'),
    (1, 'AccountCreation', 'http://localhost:8642/accountcreation?source=trac'),
    (1, 'Store', 'http://localhost:8642/store/'),
    (1, 'Storetest', 'http://localhost:8642/storetest/');
