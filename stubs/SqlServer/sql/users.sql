-- Stands in for the SQL Server repository's user, group, role and permission procedures (Common.p_*,
-- notes/repository-procedures.md §2.6). Conventions: see the top of schema.sql.
-- Role names (common.configuration, also readable through p_GetProductConfig): the dashboard's administrator and
-- guest roles are CWF_ADMIN_ROLE and CWF_GUEST_ROLE, a product's administrator role is PRODUCT_ADMIN_ROLE.
-- Group accounts are users of type 'G'; a permission a user inherits from a group records that group (GroupID).

INSERT INTO common.configuration (key, value) VALUES
    ('CWF_ADMIN_ROLE', 'DashboardAdministrator'),
    ('CWF_GUEST_ROLE', 'DashboardGuest'),
    ('PRODUCT_ADMIN_ROLE', 'ProductAdministrator');

CREATE FUNCTION common.f_config(k text) RETURNS text
LANGUAGE sql STABLE AS $$ SELECT c.value FROM common.configuration c WHERE c.key = k $$;

-- Parses a list parameter (<Root><Item>v</Item>...</Root>) into its item texts; invalid XML is an error of class 16.
CREATE FUNCTION common.f_xmlitems(doc text, path text) RETURNS SETOF text
LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
    x xml;
BEGIN
    IF doc IS NULL OR btrim(doc) = '' THEN RETURN; END IF;
    BEGIN
        x := xmlparse(document doc);
    EXCEPTION WHEN OTHERS THEN
        RAISE EXCEPTION 'Invalid XML parameter: %', SQLERRM USING ERRCODE = 'MS016';
    END;
    RETURN QUERY SELECT t.v FROM XMLTABLE(path PASSING x COLUMNS v text PATH '.') t;
END $$;

CREATE FUNCTION common.f_xmlids(doc text, path text) RETURNS SETOF int
LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
    s text;
BEGIN
    FOR s IN SELECT common.f_xmlitems(doc, path) LOOP
        IF btrim(s) !~ '^-?[0-9]+$' THEN
            RAISE EXCEPTION 'Invalid id ''%'' in the XML parameter.', s USING ERRCODE = 'MS016';
        END IF;
        RETURN NEXT btrim(s)::int;
    END LOOP;
END $$;

-- Identifies the current login: RS1 its administrator flag, RS2 its identifiers.
CREATE FUNCTION common.p_getuseridentifiers() RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
DECLARE
    admin refcursor;
    ids refcursor;
BEGIN
    OPEN admin FOR SELECT coalesce(current_setting('standin.sysadmin', true) = 'on', false) AS "IsAdmin";
    RETURN NEXT admin;
    OPEN ids FOR SELECT current_setting('standin.login', true) AS "SID"
        WHERE coalesce(current_setting('standin.login', true), '') <> '';
    RETURN NEXT ids;
END $$;

CREATE FUNCTION common.p_getusers() RETURNS SETOF common.v_userpermissions
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_userpermissions v ORDER BY v."UserID", v."PermissionID";
END $$;

CREATE FUNCTION common.p_getuserforname(account text) RETURNS SETOF common.v_userpermissions
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_userpermissions v WHERE v."Account" = lower(account) ORDER BY v."PermissionID";
END $$;

CREATE FUNCTION common.p_getuser(userid int) RETURNS SETOF common.v_userpermissions
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_userpermissions v WHERE v."UserID" = userid ORDER BY v."PermissionID";
END $$;

-- Users holding permissions inherited from the group account @GroupID, with all their permissions.
CREATE FUNCTION common.p_getusersforgroup(groupid int) RETURNS SETOF common.v_userpermissions
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_userpermissions v
        WHERE v."UserID" IN (SELECT p.userid FROM common.permissions p WHERE p.groupid = groupid)
        ORDER BY v."UserID", v."PermissionID";
END $$;

-- The group accounts with their permissions.
CREATE FUNCTION common.p_getcwfgroups() RETURNS SETOF common.v_userpermissions
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_userpermissions v WHERE v."UserType" = 'G' ORDER BY v."UserID", v."PermissionID";
END $$;

-- Creates the user (enabled) unless the account exists; returns the account's user row.
CREATE FUNCTION common.p_createuser(account text, type text DEFAULT NULL, sid text DEFAULT NULL, displayname text DEFAULT NULL)
RETURNS TABLE ("UserID" int, "Account" text, "UserType" text, "SID" text, "Enabled" boolean, "DisplayName" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO common.users AS u (account, usertype, sid, enabled, displayname)
        SELECT lower(account), coalesce(nullif(type, ''), 'U'), sid, true, displayname
        WHERE NOT EXISTS (SELECT 1 FROM common.users x WHERE x.account = lower(account));
    RETURN QUERY SELECT u.id, u.account, u.usertype, u.sid, u.enabled, u.displayname
        FROM common.users u WHERE u.account = lower(account);
END $$;

-- NULL leaves a value unchanged.
CREATE FUNCTION common.p_updateuser(userid int, account text DEFAULT NULL, isenabled boolean DEFAULT NULL,
    sid text DEFAULT NULL, displayname text DEFAULT NULL)
RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.users u SET
        account = coalesce(lower(account), u.account),
        enabled = coalesce(isenabled, u.enabled),
        sid = coalesce(sid, u.sid),
        displayname = coalesce(displayname, u.displayname)
    WHERE u.id = userid;
END $$;

-- Deletes the user and what hangs off it; the count covers every row deleted.
CREATE FUNCTION common.p_deleteuser(userid int, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    n int;
BEGIN
    DELETE FROM common.permissioninstances pi USING common.permissions p
        WHERE pi.permissionid = p.id AND (p.userid = userid OR p.groupid = userid);
    GET DIAGNOSTICS rowcount = ROW_COUNT;
    DELETE FROM common.permissions p WHERE p.userid = userid OR p.groupid = userid;
    GET DIAGNOSTICS n = ROW_COUNT;
    rowcount := rowcount + n;
    DELETE FROM common.userproductwidgetconfig c WHERE c.userid = userid;
    GET DIAGNOSTICS n = ROW_COUNT;
    rowcount := rowcount + n;
    DELETE FROM common.users u WHERE u.id = userid;
    GET DIAGNOSTICS n = ROW_COUNT;
    rowcount := rowcount + n;
END $$;

-- @UsersXML: <Users><ID>3</ID><ID>7</ID></Users>
CREATE FUNCTION common.p_deleteusers(usersxml text, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    uid int;
    n int;
BEGIN
    rowcount := 0;
    FOR uid IN SELECT common.f_xmlids(usersxml, '/Users/ID') LOOP
        SELECT d.rowcount INTO n FROM common.p_deleteuser(uid) d;
        rowcount := rowcount + n;
    END LOOP;
END $$;

-- @PermissionsXML: <Permissions><Permission><RoleID>2</RoleID><ProductID>5</ProductID><GroupID>9</GroupID></Permission>...</Permissions>
CREATE FUNCTION common.p_createuserwithgrouppermissions(userid int, permissionsxml text DEFAULT NULL) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    x xml;
BEGIN
    PERFORM common.f_xmlitems(permissionsxml, '/Permissions/Permission');   -- validates the XML
    IF permissionsxml IS NULL OR btrim(permissionsxml) = '' THEN RETURN; END IF;
    x := xmlparse(document permissionsxml);
    INSERT INTO common.permissions (userid, productid, roleid, groupid)
        SELECT DISTINCT userid, t.productid, t.roleid, t.groupid
        FROM XMLTABLE('/Permissions/Permission' PASSING x
                      COLUMNS roleid int PATH 'RoleID', productid int PATH 'ProductID', groupid int PATH 'GroupID') t
        WHERE NOT EXISTS (SELECT 1 FROM common.permissions p
                          WHERE p.userid = userid AND p.productid = t.productid AND p.roleid = t.roleid
                            AND p.groupid IS NOT DISTINCT FROM t.groupid);
END $$;

-- Removes from every user the permissions inherited from this group.
CREATE FUNCTION common.p_clearpermissionsforusersofgroup(groupid int) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common.permissions p WHERE p.groupid = groupid;
END $$;

-- Turns a user created from a group account into a plain user (type 'U'): its inherited permissions become its own.
CREATE FUNCTION common.p_updateuserfromgroupaccount(userid int)
RETURNS TABLE ("UserID" int, "Account" text, "UserType" text, "SID" text, "Enabled" boolean, "DisplayName" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.permissions p SET groupid = NULL WHERE p.userid = userid;
    UPDATE common.users u SET usertype = 'U' WHERE u.id = userid;
    RETURN QUERY SELECT u.id, u.account, u.usertype, u.sid, u.enabled, u.displayname FROM common.users u WHERE u.id = userid;
END $$;

-- For each user named by id (<Users><ID>n</ID>...</Users>) or account (<Users><Name>x</Name>...</Users>): one row per
-- group it has permissions from, or one row with NULL group. Invalid input raises an error of class 16.
CREATE FUNCTION common.p_getusergroupsmap(useridsxml text DEFAULT NULL, usernamesxml text DEFAULT NULL)
RETURNS TABLE ("UserId" int, "UserName" text, "GroupName" text, "GroupId" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    PERFORM common.f_xmlids(useridsxml, '/*/*');
    PERFORM common.f_xmlitems(usernamesxml, '/*/*');
    RETURN QUERY
    WITH chosen AS (
        SELECT u.id, u.account FROM common.users u
        WHERE u.id IN (SELECT common.f_xmlids(useridsxml, '/*/*'))
           OR u.account IN (SELECT lower(btrim(s)) FROM common.f_xmlitems(usernamesxml, '/*/*') s)
    )
    SELECT c.id, c.account, g.account, g.id
    FROM chosen c
    LEFT JOIN (SELECT DISTINCT p.userid, p.groupid FROM common.permissions p WHERE p.groupid IS NOT NULL) pg ON pg.userid = c.id
    LEFT JOIN common.users g ON g.id = pg.groupid
    ORDER BY c.id, g.id;
END $$;

-- Users holding the administrator role of @ProductID or of the dashboard, with all their permissions.
CREATE FUNCTION common.p_getcwfandproductadministratorsforproduct(productid int, dashboardid int DEFAULT NULL)
RETURNS SETOF common.v_userpermissions
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_userpermissions v
        WHERE v."UserID" IN (
            SELECT p.userid FROM common.permissions p JOIN common.roles r ON r.id = p.roleid
            WHERE (p.productid = productid AND r.name = common.f_config('PRODUCT_ADMIN_ROLE'))
               OR (p.productid = dashboardid AND r.name = common.f_config('CWF_ADMIN_ROLE')))
        ORDER BY v."UserID", v."PermissionID";
END $$;

CREATE FUNCTION common.p_getusersassociatedwithproduct(productid int) RETURNS SETOF common.v_userpermissions
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_userpermissions v
        WHERE v."UserID" IN (SELECT p.userid FROM common.permissions p WHERE p.productid = productid)
        ORDER BY v."UserID", v."PermissionID";
END $$;

-- @UsersXML: <Users><User><Name>account</Name><RoleName>role</RoleName></User>...</Users>. Creates missing users and
-- grants each the named role of the product; @DryRun only validates. Unknown product or role: error of class 16.
CREATE FUNCTION common.p_adduserstoproduct(productid int, usersxml text DEFAULT NULL, dryrun boolean DEFAULT false)
RETURNS SETOF common.v_userpermissions
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    x xml;
    bad text;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM common.registeredproducts rp WHERE rp.id = productid) THEN
        RAISE EXCEPTION 'Product % does not exist.', productid USING ERRCODE = 'MS016';
    END IF;
    PERFORM common.f_xmlitems(usersxml, '/Users/User');
    IF usersxml IS NULL OR btrim(usersxml) = '' THEN RETURN; END IF;
    x := xmlparse(document usersxml);
    CREATE TEMP TABLE IF NOT EXISTS adduserstoproduct_input (account text, rolename text) ON COMMIT DROP;
    DELETE FROM adduserstoproduct_input;
    INSERT INTO adduserstoproduct_input
        SELECT lower(btrim(t.name)), btrim(t.rolename)
        FROM XMLTABLE('/Users/User' PASSING x COLUMNS name text PATH 'Name', rolename text PATH 'RoleName') t;
    SELECT i.rolename INTO bad FROM adduserstoproduct_input i
        WHERE NOT EXISTS (SELECT 1 FROM common.roles r WHERE r.productid = productid AND lower(r.name) = lower(i.rolename))
        LIMIT 1;
    IF FOUND THEN
        RAISE EXCEPTION 'Role ''%'' does not exist for product %.', bad, productid USING ERRCODE = 'MS016';
    END IF;
    SELECT i.account INTO bad FROM adduserstoproduct_input i WHERE coalesce(i.account, '') = '' LIMIT 1;
    IF FOUND THEN
        RAISE EXCEPTION 'A user without name was given.' USING ERRCODE = 'MS016';
    END IF;
    IF dryrun THEN RETURN; END IF;

    INSERT INTO common.users (account, usertype)
        SELECT DISTINCT i.account, 'U' FROM adduserstoproduct_input i
        WHERE NOT EXISTS (SELECT 1 FROM common.users u WHERE u.account = i.account);
    INSERT INTO common.permissions (userid, productid, roleid)
        SELECT DISTINCT u.id, productid, r.id
        FROM adduserstoproduct_input i
        JOIN common.users u ON u.account = i.account
        JOIN common.roles r ON r.productid = productid AND lower(r.name) = lower(i.rolename)
        WHERE NOT EXISTS (SELECT 1 FROM common.permissions p
                          WHERE p.userid = u.id AND p.productid = productid AND p.roleid = r.id AND p.groupid IS NULL);
    RETURN QUERY SELECT v.* FROM common.v_userpermissions v
        WHERE v."Account" IN (SELECT i.account FROM adduserstoproduct_input i)
        ORDER BY v."UserID", v."PermissionID";
END $$;

-- At every start: makes sure the dashboard's roles exist and every initial user (<Users><User>domain\user</User>...</Users>)
-- exists and is a dashboard administrator. The count is the number of rows added.
CREATE FUNCTION common.p_initializecoreservices(productid int, userxml text DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    n int;
    adminrole int;
BEGIN
    INSERT INTO common.roles (productid, name)
        SELECT productid, rn FROM (VALUES (common.f_config('CWF_ADMIN_ROLE')), (common.f_config('CWF_GUEST_ROLE'))) v(rn)
        WHERE NOT EXISTS (SELECT 1 FROM common.roles r WHERE r.productid = productid AND r.name = v.rn);
    GET DIAGNOSTICS rowcount = ROW_COUNT;
    SELECT r.id INTO adminrole FROM common.roles r WHERE r.productid = productid AND r.name = common.f_config('CWF_ADMIN_ROLE');

    INSERT INTO common.users (account, usertype)
        SELECT DISTINCT lower(btrim(a)), 'U' FROM common.f_xmlitems(userxml, '/Users/User') a
        WHERE btrim(a) <> '' AND NOT EXISTS (SELECT 1 FROM common.users u WHERE u.account = lower(btrim(a)));
    GET DIAGNOSTICS n = ROW_COUNT;
    rowcount := rowcount + n;

    INSERT INTO common.permissions (userid, productid, roleid)
        SELECT u.id, productid, adminrole FROM common.users u
        WHERE u.account IN (SELECT lower(btrim(a)) FROM common.f_xmlitems(userxml, '/Users/User') a)
          AND NOT EXISTS (SELECT 1 FROM common.permissions p
                          WHERE p.userid = u.id AND p.productid = productid AND p.roleid = adminrole AND p.groupid IS NULL);
    GET DIAGNOSTICS n = ROW_COUNT;
    rowcount := rowcount + n;
END $$;

-- Columns by position: RoleID, RoleName, ProductID. No @productID: every role.
CREATE FUNCTION common.p_getroles(productid int DEFAULT NULL) RETURNS TABLE ("RoleID" int, "RoleName" text, "ProductID" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT r.id, r.name, r.productid FROM common.roles r
        WHERE productid IS NULL OR r.productid = productid ORDER BY r.id;
END $$;

-- Adds the role to the product unless it exists; returns it (RoleID, RoleName).
CREATE FUNCTION common.p_registerroles(productid int, rolename text) RETURNS TABLE ("RoleID" int, "RoleName" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO common.roles (productid, name)
        SELECT productid, rolename
        WHERE NOT EXISTS (SELECT 1 FROM common.roles r WHERE r.productid = productid AND lower(r.name) = lower(rolename));
    RETURN QUERY SELECT r.id, r.name FROM common.roles r WHERE r.productid = productid AND lower(r.name) = lower(rolename);
END $$;

CREATE FUNCTION common.p_createpermission(userid int, productid int, roleid int) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO common.permissions (userid, productid, roleid)
        SELECT userid, productid, roleid
        WHERE NOT EXISTS (SELECT 1 FROM common.permissions p
                          WHERE p.userid = userid AND p.productid = productid AND p.roleid = roleid AND p.groupid IS NULL);
END $$;

CREATE FUNCTION common.p_updatepermission(permissionid int, userid int, productid int, roleid int) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.permissions p SET userid = userid, productid = productid, roleid = roleid WHERE p.id = permissionid;
END $$;

CREATE FUNCTION common.p_deletepermission(permissionid int, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common.permissions p WHERE p.id = permissionid;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

CREATE FUNCTION common.p_clearpermissionsforuser(userid int) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common.permissions p WHERE p.userid = userid;
END $$;

CREATE FUNCTION common.p_clearpermissionsforproduct(productid int) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common.permissions p WHERE p.productid = productid;
END $$;

-- Restricts a permission to an instance (@action 'add'/'assign') or lifts that restriction ('delete'/'remove'/'revoke').
CREATE FUNCTION common.p_assignpermissiontoinstance(permissionid int, productid int, instanceid int, action text DEFAULT NULL)
RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF NOT EXISTS (SELECT 1 FROM common.permissions p WHERE p.id = permissionid AND p.productid = productid) THEN
        RAISE EXCEPTION 'Permission % does not belong to product %.', permissionid, productid USING ERRCODE = 'MS016';
    END IF;
    IF lower(action) IN ('add', 'assign') THEN
        INSERT INTO common.permissioninstances (permissionid, instanceid)
            SELECT permissionid, instanceid
            WHERE NOT EXISTS (SELECT 1 FROM common.permissioninstances pi WHERE pi.permissionid = permissionid AND pi.instanceid = instanceid);
    ELSIF lower(action) IN ('delete', 'remove', 'revoke') THEN
        DELETE FROM common.permissioninstances pi WHERE pi.permissionid = permissionid AND pi.instanceid = instanceid;
    ELSE
        RAISE EXCEPTION 'Unknown action ''%''.', action USING ERRCODE = 'MS016';
    END IF;
END $$;
