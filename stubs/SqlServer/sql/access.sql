-- Stands in for the SQL Server repository's shared helpers of the instance, database, tag, alert and dashboard
-- procedures: what a viewing user may see, and the parsing of the XML list parameters' values.
-- Conventions: see the top of schema.sql. PL/pgSQL throughout, so these may call functions of files loaded later.

-- Constants.MelretroDashboardID: the dashboard's own product (the first one registered).
CREATE FUNCTION common.f_dashboardid() RETURNS int
LANGUAGE sql IMMUTABLE AS $$ SELECT 1 $$;

-- Parses an XML list parameter; NULL or blank text gives NULL (no rows), invalid XML an error of class 16.
CREATE FUNCTION common.f_xml(doc text) RETURNS xml
LANGUAGE plpgsql IMMUTABLE AS $$
BEGIN
    IF doc IS NULL OR btrim(doc) = '' THEN RETURN NULL; END IF;
    RETURN xmlparse(document doc);
EXCEPTION WHEN OTHERS THEN
    RAISE EXCEPTION 'Invalid XML parameter: %', SQLERRM USING ERRCODE = 'MS016';
END $$;

-- The text of an XML element as a number, date or flag; an empty element is NULL. Dates come as
-- 'yyyy-MM-dd H:mm:ss.fff', flags as .NET's True/False.
CREATE FUNCTION common.f_int(s text) RETURNS int
LANGUAGE plpgsql IMMUTABLE AS $$
BEGIN
    RETURN nullif(btrim(s), '')::int;
EXCEPTION WHEN invalid_text_representation OR numeric_value_out_of_range THEN
    RAISE EXCEPTION 'Invalid number ''%'' in the XML parameter.', s USING ERRCODE = 'MS016';
END $$;

CREATE FUNCTION common.f_date(s text) RETURNS timestamp
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN nullif(btrim(s), '')::timestamp;
EXCEPTION WHEN OTHERS THEN
    RAISE EXCEPTION 'Invalid date ''%'' in the XML parameter.', s USING ERRCODE = 'MS016';
END $$;

CREATE FUNCTION common.f_bool(s text) RETURNS boolean
LANGUAGE plpgsql IMMUTABLE AS $$
BEGIN
    RETURN nullif(btrim(s), '')::boolean;
EXCEPTION WHEN OTHERS THEN
    RAISE EXCEPTION 'Invalid flag ''%'' in the XML parameter.', s USING ERRCODE = 'MS016';
END $$;

-- NULL viewer (the callers send none for dashboard administrators and guests), or a user holding the dashboard's
-- administrator or guest role: sees everything.
CREATE FUNCTION common.f_iscoreuser(viewer int) RETURNS boolean
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN viewer IS NULL OR EXISTS (
        SELECT 1 FROM common.permissions p JOIN common.roles r ON r.id = p.roleid
        WHERE p.userid = viewer AND r.name IN (common.f_config('CWF_ADMIN_ROLE'), common.f_config('CWF_GUEST_ROLE')));
END $$;

-- Products the viewer holds a permission on.
CREATE FUNCTION common.f_visibleproducts(viewer int) RETURNS SETOF int
LANGUAGE plpgsql STABLE AS $$
BEGIN
    IF common.f_iscoreuser(viewer) THEN
        RETURN QUERY SELECT rp.id FROM common.registeredproducts rp;
    ELSE
        RETURN QUERY SELECT DISTINCT p.productid FROM common.permissions p WHERE p.userid = viewer;
    END IF;
END $$;

-- Instances the viewer may see: those registered to a product he holds a permission on (only the permission's
-- instances when it is restricted to some), and those a permission of his is restricted to.
CREATE FUNCTION common.f_visibleinstances(viewer int) RETURNS SETOF int
LANGUAGE plpgsql STABLE AS $$
BEGIN
    IF common.f_iscoreuser(viewer) THEN
        RETURN QUERY SELECT i.id FROM common.instances i;
    ELSE
        RETURN QUERY
        SELECT ir.instanceid FROM common."instance-registeredproduct" ir
        JOIN common.permissions p ON p.productid = ir.productid AND p.userid = viewer
        WHERE NOT EXISTS (SELECT 1 FROM common.permissioninstances pi WHERE pi.permissionid = p.id)
        UNION
        SELECT pi.instanceid FROM common.permissioninstances pi
        JOIN common.permissions p ON p.id = pi.permissionid AND p.userid = viewer;
    END IF;
END $$;

-- Databases on the instances the viewer may see.
CREATE FUNCTION common.f_visibledatabases(viewer int) RETURNS SETOF int
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT d.id FROM common.databases d WHERE d.instanceid IN (SELECT common.f_visibleinstances(viewer));
END $$;

-- Active (not deleted) alerts the viewer may see: of products he holds a permission on, on the permission's
-- instances (by name) when it is restricted to some. @InstanceName: only the alerts of that instance (NULL or ''
-- = all).
CREATE FUNCTION common.f_visiblealerts(viewer int, instancename text DEFAULT NULL) RETURNS SETOF common.alerts
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
DECLARE
    core boolean := common.f_iscoreuser(viewer);
BEGIN
    RETURN QUERY SELECT a.* FROM common.alerts a
        WHERE NOT a.isdeleted
          AND (coalesce(instancename, '') = '' OR upper(a.instance) = upper(instancename))
          AND (core OR EXISTS (
                SELECT 1 FROM common.permissions p
                WHERE p.userid = viewer AND p.productid = a.productid
                  AND (NOT EXISTS (SELECT 1 FROM common.permissioninstances pi WHERE pi.permissionid = p.id)
                       OR EXISTS (SELECT 1 FROM common.permissioninstances pi JOIN common.instances i ON i.id = pi.instanceid
                                  WHERE pi.permissionid = p.id AND upper(i.name) = upper(a.instance)))));
END $$;
