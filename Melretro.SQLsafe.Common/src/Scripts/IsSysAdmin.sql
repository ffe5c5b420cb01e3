-- 1 when the current login is a member of the sysadmin server role, else 0.
SELECT IS_SRVROLEMEMBER('sysadmin')
