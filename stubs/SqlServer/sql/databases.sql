-- Stands in for the SQL Server repository's database procedures (Common.p_*, notes/repository-procedures.md §2.3).
-- Conventions: see the top of schema.sql; viewer rules and XML helpers in access.sql. Database names are stored
-- upper-case, unique per instance. Registration status is PluginCommon.DatabaseStatus (0 Active).
-- The core services' ad-hoc database query (RepositoryHelper.GetProductDatabases) runs as SQL on these tables.

-- Row shape [DI] (its leading part is [D]): the database and its instance.
CREATE VIEW common.v_databases AS
SELECT d.id AS "DatabaseID", d.name AS "DatabaseName", d.utcfirstseen AS "DatabaseUTCFirstSeen",
       d.utclastseen AS "DatabaseUTCLastSeen", d.owner AS "DatabaseOwner",
       i.id AS "ID", i.name AS "Name", i.utcfirstseen AS "UTCFirstSeen", i.utclastseen AS "UTCLastSeen",
       i.edition AS "Edition", i.version AS "Version", i.location AS "Location", i.owner AS "Owner",
       i.comments AS "Comments"
FROM common.databases d
JOIN common.instances i ON i.id = d.instanceid;

-- Row shape [PD] + [DP]: one row per product a database is registered to (NULL product columns when none), with
-- the database's instance. Column 0 is the database id.
CREATE VIEW common.v_productdatabases AS
SELECT d.id AS "DatabaseID", d.name AS "DatabaseName", d.utcfirstseen AS "DatabaseUTCFirstSeen",
       d.utclastseen AS "DatabaseUTCLastSeen", d.owner AS "DatabaseOwner",
       i.id AS "InstanceID", i.name AS "Name", i.utcfirstseen AS "UTCFirstSeen", i.utclastseen AS "UTCLastSeen",
       i.edition AS "Edition", i.version AS "InstanceVersion", i.owner AS "Owner", i.location AS "Location",
       i.comments AS "Comments",
       rp.id AS "ProductID", rp.name AS "ProductName", rp.version AS "ProductVersion", rp.location AS "ProductLocation",
       rp.shortname AS "ShortName", rp.instancename AS "InstanceName", dr.status AS "Status"
FROM common.databases d
JOIN common.instances i ON i.id = d.instanceid
LEFT JOIN common."database-registeredproduct" dr ON dr.databaseid = d.id
LEFT JOIN common.registeredproducts rp ON rp.id = dr.productid;

-- Adds the database (by instance and upper-case name) or refreshes it; with @ProductID also registers it to that
-- product with @Status. Returns its id and 'Created' or 'Updated'.
CREATE FUNCTION common.p_createdatabase(name text, firstseen timestamp DEFAULT NULL, lastseen timestamp DEFAULT NULL,
    owner text DEFAULT NULL, productid int DEFAULT NULL, status int DEFAULT NULL, instanceid int DEFAULT NULL)
RETURNS TABLE ("ID" int, "Action" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    now_utc timestamp := now() AT TIME ZONE 'utc';
    did int;
    act text;
BEGIN
    SELECT d.id INTO did FROM common.databases d WHERE d.instanceid = instanceid AND d.name = upper(name);
    IF did IS NULL THEN
        INSERT INTO common.databases AS d (instanceid, name, utcfirstseen, utclastseen, owner)
            VALUES (instanceid, upper(name), coalesce(firstseen, lastseen, now_utc), coalesce(lastseen, firstseen, now_utc), owner)
            RETURNING d.id INTO did;
        act := 'Created';
    ELSE
        UPDATE common.databases d SET
            utcfirstseen = least(d.utcfirstseen, coalesce(firstseen, d.utcfirstseen)),
            utclastseen = greatest(d.utclastseen, coalesce(lastseen, now_utc)),
            owner = coalesce(owner, d.owner)
        WHERE d.id = did;
        act := 'Updated';
    END IF;
    IF productid IS NOT NULL THEN
        PERFORM common.f_registerdatabase(did, productid, status);
    END IF;
    RETURN QUERY SELECT did, act;
END $$;

-- Registers the database to the product with the status (NULL: Active), or changes the status of the registration.
CREATE FUNCTION common.f_registerdatabase(did int, pid int, st int) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE common."database-registeredproduct" dr SET status = coalesce(st, dr.status)
        WHERE dr.databaseid = did AND dr.productid = pid;
    IF NOT FOUND THEN
        INSERT INTO common."database-registeredproduct" (databaseid, productid, status) VALUES (did, pid, coalesce(st, 0));
    END IF;
END $$;

CREATE FUNCTION common.p_getdatabase(databaseid int) RETURNS SETOF common.v_databases
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_databases v WHERE v."DatabaseID" = databaseid;
END $$;

CREATE FUNCTION common.p_getdatabasesforinstanceid(instanceid int) RETURNS SETOF common.v_databases
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_databases v WHERE v."ID" = instanceid ORDER BY v."DatabaseID";
END $$;

-- @DatabasesXML: <Databases><ID>3</ID><ID>7</ID></Databases>.
CREATE FUNCTION common.p_getdatabasesforids(databasesxml text DEFAULT NULL) RETURNS SETOF common.v_databases
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_databases v
        WHERE v."DatabaseID" IN (SELECT common.f_xmlids(databasesxml, '/Databases/ID')) ORDER BY v."DatabaseID";
END $$;

CREATE FUNCTION common.p_getdatabases() RETURNS SETOF common.v_databases
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_databases v ORDER BY v."DatabaseID";
END $$;

-- Registers the database to the product (or changes the status). Result set 1: the database with its products
-- (row shape [PD1] + [DP], column 0 the database id); result set 2: one row, the database's instance ([PI]).
CREATE FUNCTION common.p_registerproductdatabase(databaseid int, productid int, status int DEFAULT NULL)
RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    db refcursor;
    inst refcursor;
BEGIN
    PERFORM common.f_registerdatabase(databaseid, productid, status);
    OPEN db FOR SELECT v."DatabaseID", v."DatabaseName" AS "Name", v."DatabaseUTCFirstSeen" AS "UTCFirstSeen",
                       v."DatabaseUTCLastSeen" AS "UTCLastSeen", v."DatabaseOwner" AS "Owner",
                       v."ProductID", v."ProductName", v."ShortName", v."ProductLocation", v."ProductVersion",
                       v."InstanceName", v."Status"
        FROM common.v_productdatabases v WHERE v."DatabaseID" = databaseid ORDER BY v."ProductID";
    RETURN NEXT db;
    OPEN inst FOR SELECT pi.* FROM common.v_productinstances pi
        WHERE pi."InstanceID" = (SELECT d.instanceid FROM common.databases d WHERE d.id = databaseid)
        ORDER BY pi."ProductID" = productid DESC, pi."ProductID"
        LIMIT 1;
    RETURN NEXT inst;
END $$;

-- @DatabaseXML: <Databases><Database><ID>3</ID></Database>...</Databases>.
CREATE FUNCTION common.p_unregisterproductdatabases(databasexml text DEFAULT NULL, productid int DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common."database-registeredproduct" dr
        WHERE dr.productid = productid
          AND dr.databaseid IN (SELECT common.f_xmlids(databasexml, '/Databases/Database/ID'));
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

-- One row per database registered to the product, with its instance and that registration.
CREATE FUNCTION common.p_getdatabasesmanagedbyproduct(productid int) RETURNS SETOF common.v_productdatabases
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_productdatabases v WHERE v."ProductID" = productid ORDER BY v."DatabaseID";
END $$;

CREATE FUNCTION common.p_getdatabasesallowedforcurrentuser(vieweruserid int DEFAULT NULL)
RETURNS TABLE ("DatabaseId" int, "DatabaseName" text, "InstanceId" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT d.id, d.name, d.instanceid FROM common.databases d
        WHERE d.id IN (SELECT common.f_visibledatabases(vieweruserid)) ORDER BY d.id;
END $$;
