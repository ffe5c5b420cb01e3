-- Stands in for the SQL Server repository's instance procedures (Common.p_*, notes/repository-procedures.md §2.2).
-- Conventions: see the top of schema.sql; viewer rules and XML helpers in access.sql. Instance names are stored
-- upper-case. Registration status (Status) is PluginCommon.InstanceStatus: 0 Enabled, 1 Unmanaged, 2 Managed,
-- 3 Unlicensed, 4 Licensed, 5 Active, 6 UnSupported.

-- Row shape [I].
CREATE VIEW common.v_instances AS
SELECT i.id AS "ID", i.name AS "Name", i.utcfirstseen AS "UTCFirstSeen", i.utclastseen AS "UTCLastSeen",
       i.edition AS "Edition", i.version AS "Version", i.location AS "Location", i.owner AS "Owner",
       i.comments AS "Comments"
FROM common.instances i;

-- Row shape [PI] + [PIP]: one row per product an instance is registered to, one row with NULL product columns for
-- an instance registered to none. Column 0 is the instance id. NumberOfServers: instances registered to the product.
CREATE VIEW common.v_productinstances AS
SELECT i.id AS "InstanceID", i.name AS "Name", i.utcfirstseen AS "UTCFirstSeen", i.utclastseen AS "UTCLastSeen",
       i.edition AS "Edition", i.version AS "InstanceVersion", i.owner AS "Owner", i.location AS "Location",
       i.comments AS "Comments",
       rp.id AS "ProductID", rp.name AS "ProductName", rp.version AS "ProductVersion", rp.location AS "ProductLocation",
       rp.shortname AS "ShortName", rp.instancename AS "InstanceName", ir.status AS "Status",
       (SELECT count(*)::int FROM common."instance-registeredproduct" x WHERE x.productid = ir.productid) AS "NumberOfServers"
FROM common.instances i
LEFT JOIN common."instance-registeredproduct" ir ON ir.instanceid = i.id
LEFT JOIN common.registeredproducts rp ON rp.id = ir.productid;

CREATE FUNCTION common.p_getinstance(instanceid int) RETURNS SETOF common.v_instances
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_instances v WHERE v."ID" = instanceid;
END $$;

-- The rows of the given instances, then (second result set) their tags: InstanceID + row shape [T].
CREATE FUNCTION common.f_instancesandtags(ids int[]) RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
DECLARE
    rows refcursor;
    tags refcursor;
BEGIN
    OPEN rows FOR SELECT v.* FROM common.v_productinstances v WHERE v."InstanceID" = ANY (ids)
        ORDER BY v."InstanceID", v."ProductID";
    RETURN NEXT rows;
    OPEN tags FOR SELECT tr.resourceid AS "InstanceID", t.*
        FROM common.tagresources tr JOIN common.v_tags t ON t."TagID" = tr.tagid
        WHERE tr.resourcetype = 1 AND tr.resourceid = ANY (ids)
        ORDER BY tr.resourceid, t."TagID";
    RETURN NEXT tags;
END $$;

-- NULL filters match everything; names, owners and locations compare case-insensitively. With @ViewerUserId only
-- the instances that user may see (@DashboardId is the dashboard product; its administrators and guests come
-- with a NULL viewer).
CREATE FUNCTION common.p_getinstances(name text DEFAULT NULL, owner text DEFAULT NULL, location text DEFAULT NULL,
    vieweruserid int DEFAULT NULL, dashboardid int DEFAULT NULL)
RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT common.f_instancesandtags(array(
        SELECT i.id FROM common.instances i
        WHERE (name IS NULL OR upper(i.name) = upper(name))
          AND (owner IS NULL OR lower(i.owner) = lower(owner))
          AND (location IS NULL OR lower(i.location) = lower(location))
          AND (vieweruserid IS NULL OR i.id IN (SELECT common.f_visibleinstances(vieweruserid)))));
END $$;

CREATE FUNCTION common.p_getinstanceshavingdatabase() RETURNS SETOF common.v_productinstances
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_productinstances v
        WHERE EXISTS (SELECT 1 FROM common.databases d WHERE d.instanceid = v."InstanceID")
        ORDER BY v."InstanceID", v."ProductID";
END $$;

-- Adds the instance (by upper-case name) or refreshes it (last seen, and the details given); with @ProductID also
-- registers it to that product with @Status. Returns its id and 'Created' or 'Updated'.
CREATE FUNCTION common.p_createinstance(name text, firstseen timestamp DEFAULT NULL, lastseen timestamp DEFAULT NULL,
    version text DEFAULT NULL, edition text DEFAULT NULL, owner text DEFAULT NULL, location text DEFAULT NULL,
    comments text DEFAULT NULL, productid int DEFAULT NULL, status int DEFAULT NULL)
RETURNS TABLE ("ID" int, "Action" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    now_utc timestamp := now() AT TIME ZONE 'utc';
    iid int;
    act text;
BEGIN
    SELECT i.id INTO iid FROM common.instances i WHERE i.name = upper(name);
    IF iid IS NULL THEN
        INSERT INTO common.instances AS i (name, utcfirstseen, utclastseen, version, edition, owner, location, comments)
            VALUES (upper(name), coalesce(firstseen, lastseen, now_utc), coalesce(lastseen, firstseen, now_utc),
                    version, edition, owner, location, comments)
            RETURNING i.id INTO iid;
        act := 'Created';
    ELSE
        UPDATE common.instances i SET
            utcfirstseen = least(i.utcfirstseen, coalesce(firstseen, i.utcfirstseen)),
            utclastseen = greatest(i.utclastseen, coalesce(lastseen, now_utc)),
            version = coalesce(version, i.version),
            edition = coalesce(edition, i.edition),
            owner = coalesce(owner, i.owner),
            location = coalesce(location, i.location),
            comments = coalesce(comments, i.comments)
        WHERE i.id = iid;
        act := 'Updated';
    END IF;
    IF productid IS NOT NULL THEN
        PERFORM common.f_registerinstance(iid, productid, status);
    END IF;
    RETURN QUERY SELECT iid, act;
END $$;

-- Registers the instance to the product with the status (NULL: Enabled), or changes the status of the registration.
CREATE FUNCTION common.f_registerinstance(iid int, pid int, st int) RETURNS void
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE common."instance-registeredproduct" ir SET status = coalesce(st, ir.status)
        WHERE ir.instanceid = iid AND ir.productid = pid;
    IF NOT FOUND THEN
        INSERT INTO common."instance-registeredproduct" (instanceid, productid, status) VALUES (iid, pid, coalesce(st, 0));
    END IF;
END $$;

-- Deletes an unmanaged instance with its databases and tag links. An instance a product manages (a registration
-- other than Unmanaged or Unlicensed) is an error of class 16.
CREATE FUNCTION common.p_deleteinstance(instanceid int) RETURNS void
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF EXISTS (SELECT 1 FROM common."instance-registeredproduct" ir WHERE ir.instanceid = instanceid AND ir.status NOT IN (1, 3)) THEN
        RAISE EXCEPTION 'Instance % is managed by a product and cannot be deleted.', instanceid USING ERRCODE = 'MS016';
    END IF;
    DELETE FROM common.tagresources tr
        WHERE (tr.resourcetype = 1 AND tr.resourceid = instanceid)
           OR (tr.resourcetype = 2 AND tr.resourceid IN (SELECT d.id FROM common.databases d WHERE d.instanceid = instanceid));
    DELETE FROM common.instances i WHERE i.id = instanceid;
END $$;

-- Registers the instance to the product (or changes the registration's status); returns the instance with all its
-- products.
CREATE FUNCTION common.p_registerproductinstance(instanceid int, productid int, status int DEFAULT NULL)
RETURNS SETOF common.v_productinstances
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    PERFORM common.f_registerinstance(instanceid, productid, status);
    RETURN QUERY SELECT v.* FROM common.v_productinstances v WHERE v."InstanceID" = instanceid ORDER BY v."ProductID";
END $$;

-- @InstanceXML: <Instances><Instance><ID>3</ID></Instance>...</Instances>. Removes the registrations of the product
-- on those instances and the product's permissions restricted to them.
CREATE FUNCTION common.p_unregisterproductinstances(instancexml text DEFAULT NULL, productid int DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    ids int[] := array(SELECT common.f_xmlids(instancexml, '/Instances/Instance/ID'));
BEGIN
    DELETE FROM common.permissioninstances pi USING common.permissions p
        WHERE pi.permissionid = p.id AND p.productid = productid AND pi.instanceid = ANY (ids);
    DELETE FROM common."instance-registeredproduct" ir WHERE ir.productid = productid AND ir.instanceid = ANY (ids);
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

-- @ProductsXML: <Products><Product><ProductID>5</ProductID><Status>2</Status></Product>...</Products>. Sets the status
-- of each product's registration on the instance (registering it when needed); returns the instance with its products.
CREATE FUNCTION common.p_updateinstance(productsxml text DEFAULT NULL, instanceid int DEFAULT NULL)
RETURNS SETOF common.v_productinstances
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    r record;
BEGIN
    FOR r IN SELECT common.f_int(t.productid) AS pid, common.f_int(t.status) AS st
             FROM XMLTABLE('/Products/Product' PASSING common.f_xml(productsxml)
                           COLUMNS productid text PATH 'ProductID', status text PATH 'Status') t LOOP
        PERFORM common.f_registerinstance(instanceid, r.pid, r.st);
    END LOOP;
    RETURN QUERY SELECT v.* FROM common.v_productinstances v WHERE v."InstanceID" = instanceid ORDER BY v."ProductID";
END $$;

-- @InstancesXML: <Instances><ID>5</ID><ID>9</ID></Instances>.
CREATE FUNCTION common.p_getinstancesforids(instancesxml text DEFAULT NULL) RETURNS SETOF common.v_instances
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_instances v
        WHERE v."ID" IN (SELECT common.f_xmlids(instancesxml, '/Instances/ID')) ORDER BY v."ID";
END $$;

-- Row shape [MI]: the instances registered to the product, with the registration's status.
CREATE FUNCTION common.p_getinstancesmanagedbyproduct(productid int)
RETURNS TABLE ("InstanceID" int, "Name" text, "UTCFirstSeen" timestamp, "UTCLastSeen" timestamp, "Edition" text,
               "InstanceVersion" text, "Owner" text, "Location" text, "Comments" text, "Status" int)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v."InstanceID", v."Name", v."UTCFirstSeen", v."UTCLastSeen", v."Edition", v."InstanceVersion",
                        v."Owner", v."Location", v."Comments", v."Status"
        FROM common.v_productinstances v WHERE v."ProductID" = productid ORDER BY v."InstanceID";
END $$;

CREATE FUNCTION common.p_getinstancesallowedforcurrentuser(vieweruserid int DEFAULT NULL)
RETURNS TABLE ("InstanceId" int, "InstanceName" text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT i.id, i.name FROM common.instances i
        WHERE i.id IN (SELECT common.f_visibleinstances(vieweruserid)) ORDER BY i.id;
END $$;

-- Instance search; each NULL (or empty list) is no filter. @Name and @MSSQLVersion: part of the name / version,
-- case-insensitive. @TagsXML <Tags><TagID>1</TagID>...</Tags>: carries any of the tags. First seen / last seen
-- within the bounds. @ProductID: registered to that product. @InstanceStatusXML <Status><ID>2</ID>...</Status>: a
-- registration (of @ProductID when given) has one of the statuses; an instance registered to no product counts as
-- Unmanaged (1). @ViewerUserId: only what that user may see. Result sets as p_GetInstances.
CREATE FUNCTION common.p_getfilteredinstances(name text DEFAULT NULL, mssqlversion text DEFAULT NULL,
    tagsxml text DEFAULT NULL, discoveredafter timestamp DEFAULT NULL, discoveredbefore timestamp DEFAULT NULL,
    lastseenafter timestamp DEFAULT NULL, lastseenbefore timestamp DEFAULT NULL, productid int DEFAULT NULL,
    instancestatusxml text DEFAULT NULL, vieweruserid int DEFAULT NULL, dashboardid int DEFAULT NULL)
RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    tagids int[] := array(SELECT common.f_xmlids(tagsxml, '/Tags/TagID'));
    statuses int[] := array(SELECT common.f_xmlids(instancestatusxml, '/*/ID'));
BEGIN
    RETURN QUERY SELECT common.f_instancesandtags(array(
        SELECT i.id FROM common.instances i
        WHERE (coalesce(name, '') = '' OR strpos(upper(i.name), upper(name)) > 0)
          AND (coalesce(mssqlversion, '') = '' OR strpos(lower(coalesce(i.version, '')), lower(mssqlversion)) > 0)
          AND (cardinality(tagids) = 0 OR EXISTS (
                SELECT 1 FROM common.tagresources tr WHERE tr.resourcetype = 1 AND tr.resourceid = i.id AND tr.tagid = ANY (tagids)))
          AND (discoveredafter IS NULL OR i.utcfirstseen >= discoveredafter)
          AND (discoveredbefore IS NULL OR i.utcfirstseen <= discoveredbefore)
          AND (lastseenafter IS NULL OR i.utclastseen >= lastseenafter)
          AND (lastseenbefore IS NULL OR i.utclastseen <= lastseenbefore)
          AND (productid IS NULL OR EXISTS (
                SELECT 1 FROM common."instance-registeredproduct" ir WHERE ir.instanceid = i.id AND ir.productid = productid))
          AND (cardinality(statuses) = 0
               OR EXISTS (SELECT 1 FROM common."instance-registeredproduct" ir
                          WHERE ir.instanceid = i.id AND (productid IS NULL OR ir.productid = productid) AND ir.status = ANY (statuses))
               OR (1 = ANY (statuses) AND NOT EXISTS (SELECT 1 FROM common."instance-registeredproduct" ir WHERE ir.instanceid = i.id)))
          AND (vieweruserid IS NULL OR i.id IN (SELECT common.f_visibleinstances(vieweruserid)))));
END $$;
