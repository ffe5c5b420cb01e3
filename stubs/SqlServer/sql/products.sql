-- Stands in for the SQL Server repository's product procedures (Common.p_*, notes/repository-procedures.md §2.1)
-- and dbo.f_GetRepositoryVersion(). Conventions: see the top of schema.sql. PL/pgSQL functions resolve a bare name to
-- the argument (#variable_conflict use_variable); table columns are always written with their table alias.

CREATE FUNCTION dbo.f_getrepositoryversion() RETURNS text
LANGUAGE sql STABLE AS $$ SELECT version FROM dbo.repositoryinfo LIMIT 1 $$;

-- Registers a product; the first product registered (the dashboard itself) gets ID 1.
CREATE FUNCTION common.p_registerproduct(
    instancename text DEFAULT NULL, shortname text DEFAULT NULL, name text DEFAULT NULL, version text DEFAULT NULL,
    registeringuser text DEFAULT NULL, registrationdatetime timestamp DEFAULT NULL, location text DEFAULT NULL,
    connectionuser text DEFAULT NULL, connectionpassword text DEFAULT NULL, status text DEFAULT NULL,
    resturl text DEFAULT NULL, weburl text DEFAULT NULL, jarfile text DEFAULT NULL, description text DEFAULT NULL,
    defaultpage text DEFAULT NULL, restfile text DEFAULT NULL, isloadable boolean DEFAULT NULL,
    productserviceshost text DEFAULT NULL, productservicesport int DEFAULT NULL, istaggable boolean DEFAULT NULL,
    isredirectable boolean DEFAULT NULL, iswarenabled boolean DEFAULT NULL, warfilepath text DEFAULT NULL,
    isselfhosted boolean DEFAULT NULL, mincwfversion text DEFAULT NULL,
    OUT productid int, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO common.registeredproducts AS rp
        (name, shortname, version, instancename, registeringuser, registrationdatetime, location, connectionuser,
         connectionpassword, status, resturl, weburl, jarfile, description, defaultpage, restfile, isloadable,
         productserviceshost, productservicesport, istaggable, isredirectable, iswarenabled, warfilepath,
         isselfhosted, mincwfversion, taborder)
    VALUES
        (coalesce(name, ''), coalesce(shortname, ''), coalesce(version, ''), instancename,
         coalesce(registeringuser, ''), coalesce(registrationdatetime, now() AT TIME ZONE 'utc'), coalesce(location, ''),
         connectionuser, connectionpassword, coalesce(status, ''), coalesce(resturl, ''), coalesce(weburl, ''),
         coalesce(jarfile, ''), coalesce(description, ''), coalesce(defaultpage, ''), coalesce(restfile, ''),
         coalesce(isloadable, true), coalesce(productserviceshost, ''), coalesce(productservicesport, 0),
         coalesce(istaggable, false), coalesce(isredirectable, false), coalesce(iswarenabled, false), warfilepath,
         coalesce(isselfhosted, false), coalesce(mincwfversion, ''),
         (SELECT coalesce(max(x.taborder), 0) + 1 FROM common.registeredproducts x))
    RETURNING rp.id INTO productid;
    rowcount := 1;
END $$;

CREATE FUNCTION common.p_getproductbyid(productid int) RETURNS SETOF common.v_products
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_products v WHERE v."ID" = productid;
END $$;

-- NULL filters match everything.
CREATE FUNCTION common.p_getproducts(shortname text DEFAULT NULL, name text DEFAULT NULL) RETURNS SETOF common.v_products
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_products v
        WHERE (shortname IS NULL OR lower(v."ShortName") = lower(shortname))
          AND (name IS NULL OR lower(v."Name") = lower(name))
        ORDER BY v."ID";
END $$;

CREATE FUNCTION common.p_getcountofproductsbynameandversion(name text DEFAULT NULL, version text DEFAULT NULL)
RETURNS TABLE ("Count" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT count(*)::int FROM common.registeredproducts rp
        WHERE lower(rp.name) = lower(name) AND (version IS NULL OR rp.version = version);
END $$;

-- NULL instance name or version: not filtered.
CREATE FUNCTION common.p_getproductbynameandversion(name text DEFAULT NULL, instancename text DEFAULT NULL, version text DEFAULT NULL)
RETURNS SETOF common.v_products
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_products v
        WHERE lower(v."Name") = lower(name)
          AND (instancename IS NULL OR lower(coalesce(v."InstanceName", '')) = lower(instancename))
          AND (version IS NULL OR v."Version" = version)
        ORDER BY v."ID";
END $$;

-- Every registered product (one per instance name) of that name, of one version or all versions.
CREATE FUNCTION common.p_getinstancesofproduct(name text DEFAULT NULL, version text DEFAULT NULL)
RETURNS SETOF common.v_products
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_products v
        WHERE lower(v."Name") = lower(name) AND (version IS NULL OR v."Version" = version)
        ORDER BY v."ID";
END $$;

-- @InstanceID is the registered product (product instance) id.
CREATE FUNCTION common.p_getconnectioncredentialsofinstance(instanceid int)
RETURNS TABLE ("Location" text, "ConnectionUser" text, "ConnectionPassword" text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT rp.location, rp.connectionuser, rp.connectionpassword
        FROM common.registeredproducts rp WHERE rp.id = instanceid;
END $$;

-- Changes a product's connection details; NULL leaves a value unchanged.
CREATE FUNCTION common.p_updateproduct(productid int, shortname text DEFAULT NULL, location text DEFAULT NULL,
    connectionuser text DEFAULT NULL, connectionpassword text DEFAULT NULL, instancename text DEFAULT NULL)
RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.registeredproducts rp SET
        shortname = coalesce(shortname, rp.shortname),
        location = coalesce(location, rp.location),
        connectionuser = coalesce(connectionuser, rp.connectionuser),
        connectionpassword = coalesce(connectionpassword, rp.connectionpassword),
        instancename = coalesce(instancename, rp.instancename)
    WHERE rp.id = productid;
END $$;

-- Overwrites the dashboard's own product row (hosting, packaging and version columns are not passed).
CREATE FUNCTION common.p_updatecwfproduct(productid int, shortname text DEFAULT NULL, location text DEFAULT NULL,
    connectionuser text DEFAULT NULL, connectionpassword text DEFAULT NULL, instancename text DEFAULT NULL,
    name text DEFAULT NULL, version text DEFAULT NULL, registeringuser text DEFAULT NULL,
    registrationdatetime timestamp DEFAULT NULL, status text DEFAULT NULL, resturl text DEFAULT NULL,
    weburl text DEFAULT NULL, jarfile text DEFAULT NULL, restfile text DEFAULT NULL, description text DEFAULT NULL,
    defaultpage text DEFAULT NULL)
RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.registeredproducts rp SET
        shortname = coalesce(shortname, ''),
        location = coalesce(location, ''),
        connectionuser = connectionuser,
        connectionpassword = connectionpassword,
        instancename = instancename,
        name = coalesce(name, rp.name),
        version = coalesce(version, ''),
        registeringuser = coalesce(registeringuser, ''),
        registrationdatetime = coalesce(registrationdatetime, rp.registrationdatetime),
        status = coalesce(status, ''),
        resturl = coalesce(resturl, ''),
        weburl = coalesce(weburl, ''),
        jarfile = coalesce(jarfile, ''),
        restfile = coalesce(restfile, ''),
        description = coalesce(description, ''),
        defaultpage = coalesce(defaultpage, '')
    WHERE rp.id = productid;
END $$;

-- Overwrites a product's definition. NULL host, port or IsTaggable keep the current value.
CREATE FUNCTION common.p_upgradeproduct(productid int, shortname text DEFAULT NULL, name text DEFAULT NULL,
    version text DEFAULT NULL, jarfile text DEFAULT NULL, description text DEFAULT NULL, defaultpage text DEFAULT NULL,
    restfile text DEFAULT NULL, location text DEFAULT NULL, productserviceshost text DEFAULT NULL,
    productservicesport int DEFAULT NULL, istaggable boolean DEFAULT NULL, iswarenabled boolean DEFAULT NULL,
    warfilepath text DEFAULT NULL, isselfhosted boolean DEFAULT NULL, mincwfversion text DEFAULT NULL)
RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.registeredproducts rp SET
        shortname = coalesce(shortname, ''),
        name = coalesce(name, rp.name),
        version = coalesce(version, ''),
        jarfile = coalesce(jarfile, ''),
        description = coalesce(description, ''),
        defaultpage = coalesce(defaultpage, ''),
        restfile = coalesce(restfile, ''),
        location = coalesce(location, ''),
        productserviceshost = coalesce(productserviceshost, rp.productserviceshost),
        productservicesport = coalesce(productservicesport, rp.productservicesport),
        istaggable = coalesce(istaggable, rp.istaggable),
        iswarenabled = coalesce(iswarenabled, rp.iswarenabled),
        warfilepath = warfilepath,
        isselfhosted = coalesce(isselfhosted, rp.isselfhosted),
        mincwfversion = coalesce(mincwfversion, '')
    WHERE rp.id = productid;
END $$;

-- Deletes the product and everything hanging off it (foreign keys cascade: roles, permissions, instance and
-- database registrations, tags, alerts, metadata, widgets and their placements, licence, migrations).
-- @InstanceCount: how many registered products of the same name and version remain.
CREATE FUNCTION common.p_deleteproduct(productid int, OUT instancecount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    pname text;
    pversion text;
BEGIN
    DELETE FROM common.registeredproducts rp WHERE rp.id = productid RETURNING rp.name, rp.version INTO pname, pversion;
    SELECT count(*)::int INTO instancecount FROM common.registeredproducts rp
        WHERE rp.name = pname AND rp.version = pversion;
END $$;

-- Only during uninstallation: every product except the dashboard.
CREATE FUNCTION common.p_deleteallregisteredproducts(dashboardid int, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common.registeredproducts rp WHERE rp.id <> dashboardid;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

-- Called with the properties of JarFileParameter<string> as parameters (the jar path as @JarFile).
CREATE FUNCTION common.p_getproductscountthatusejar(jarfile text DEFAULT NULL) RETURNS TABLE ("Count" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT count(*)::int FROM common.registeredproducts rp WHERE rp.jarfile = jarfile;
END $$;

CREATE FUNCTION common.p_getproductconfig(key text) RETURNS TABLE ("Value" text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT c.value FROM common.configuration c WHERE c.key = key;
END $$;
