-- Stands in for the SQL Server repository's tag procedures (Common.p_*, notes/repository-procedures.md §2.4).
-- Conventions: see the top of schema.sql; XML helpers in access.sql. A tag belongs to a product; tags of the
-- dashboard product are the global tags. Tag names are kept lower-case, unique per product. A tag resource is an
-- instance (ResourceType 1) or a database (2) by id.

-- Row shape [T]: the tag and its product's row shape [PT] (product columns ID, Name, ... as in [P]).
CREATE VIEW common.v_tags AS
SELECT t.id AS "TagID", t.name AS "TagName", t.description AS "TagDescription", t.productid AS "ProductID", p.*
FROM common.tags t
JOIN common.v_products p ON p."ID" = t.productid;

-- Adds the tag unless the product has one of that name; returns its id.
CREATE FUNCTION common.f_addtag(tname text, tdescription text, pid int) RETURNS int
LANGUAGE plpgsql AS $$
DECLARE
    tid int;
BEGIN
    SELECT t.id INTO tid FROM common.tags t WHERE t.productid = pid AND t.name = lower(btrim(tname));
    IF tid IS NULL THEN
        INSERT INTO common.tags AS t (productid, name, description) VALUES (pid, lower(btrim(tname)), nullif(tdescription, ''))
            RETURNING t.id INTO tid;
    END IF;
    RETURN tid;
END $$;

-- @TagsXML: <Tags><Tag><Name>n</Name><Description>d</Description><ProductID>p</ProductID></Tag>...</Tags>.
-- Adds the tags (an existing one of the same product and name is kept); returns them in the order given.
CREATE FUNCTION common.p_registerproducttag(tagsxml text DEFAULT NULL) RETURNS SETOF common.v_tags
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    ids int[] := '{}';
    r record;
BEGIN
    FOR r IN SELECT t.name, t.description, common.f_int(t.productid) AS pid
             FROM XMLTABLE('/Tags/Tag' PASSING common.f_xml(tagsxml)
                           COLUMNS name text PATH 'Name', description text PATH 'Description', productid text PATH 'ProductID') t LOOP
        IF coalesce(btrim(r.name), '') = '' THEN
            RAISE EXCEPTION 'A tag without name was given.' USING ERRCODE = 'MS016';
        END IF;
        ids := ids || common.f_addtag(r.name, r.description, r.pid);
    END LOOP;
    RETURN QUERY SELECT v.* FROM common.v_tags v WHERE v."TagID" = ANY (ids) ORDER BY array_position(ids, v."TagID");
END $$;

CREATE FUNCTION common.p_gettags() RETURNS SETOF common.v_tags
LANGUAGE plpgsql STABLE AS $$
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_tags v ORDER BY v."TagID";
END $$;

CREATE FUNCTION common.p_gettagforid(id int) RETURNS SETOF common.v_tags
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_tags v WHERE v."TagID" = id;
END $$;

-- Tags on the resource id, instance or database alike.
CREATE FUNCTION common.p_gettagsforresource(resourceid int) RETURNS SETOF common.v_tags
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_tags v
        WHERE v."TagID" IN (SELECT tr.tagid FROM common.tagresources tr WHERE tr.resourceid = resourceid)
        ORDER BY v."TagID";
END $$;

-- The product's own tags and the global tags.
CREATE FUNCTION common.p_gettagsforproductid(productid int) RETURNS SETOF common.v_tags
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_tags v
        WHERE v."ProductID" IN (productid, common.f_dashboardid()) ORDER BY v."TagID";
END $$;

-- @ProductsXML <Products><ID>1</ID>...</Products>: tags of those products. @InstancesXML <Instances><ID>..</ID></Instances>
-- and @DatabasesXML <Databases><ID>..</ID></Databases>: tags on any of those instances or databases. Empty lists
-- do not filter.
CREATE FUNCTION common.p_getfilteredtags(productsxml text DEFAULT NULL, instancesxml text DEFAULT NULL,
    databasesxml text DEFAULT NULL)
RETURNS SETOF common.v_tags
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
DECLARE
    pids int[] := array(SELECT common.f_xmlids(productsxml, '/*/ID'));
    iids int[] := array(SELECT common.f_xmlids(instancesxml, '/*/ID'));
    dids int[] := array(SELECT common.f_xmlids(databasesxml, '/*/ID'));
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_tags v
        WHERE (cardinality(pids) = 0 OR v."ProductID" = ANY (pids))
          AND ((cardinality(iids) = 0 AND cardinality(dids) = 0)
               OR EXISTS (SELECT 1 FROM common.tagresources tr
                          WHERE tr.tagid = v."TagID"
                            AND ((tr.resourcetype = 1 AND tr.resourceid = ANY (iids))
                                 OR (tr.resourcetype = 2 AND tr.resourceid = ANY (dids)))))
        ORDER BY v."TagID";
END $$;

-- @TagsXML: <Tags><Tag><ID>5</ID></Tag>...</Tags>. Deletes the tags with their resource links; @deleteResources = 1
-- (a product's request for its local tags) deletes only tags of @productId. The count is the tags deleted.
CREATE FUNCTION common.p_deletetags(tagsxml text DEFAULT NULL, deleteresources boolean DEFAULT false,
    productid int DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    DELETE FROM common.tags t
        WHERE t.id IN (SELECT common.f_xmlids(tagsxml, '/Tags/Tag/ID'))
          AND (NOT coalesce(deleteresources, false) OR t.productid = productid);
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

CREATE FUNCTION common.p_renametag(tagid int, newtag text, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    IF coalesce(btrim(newtag), '') = '' THEN
        RAISE EXCEPTION 'The new tag name is empty.' USING ERRCODE = 'MS016';
    END IF;
    UPDATE common.tags t SET name = lower(btrim(newtag)) WHERE t.id = tagid;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

-- @ResourcesXML: <Resources><Resource ResourceID="12" ResourceType="1" TagID="5"></Resource>...</Resources>;
-- @action 'add' links the resources to the tags, 'delete' unlinks them.
CREATE FUNCTION common.p_settagresources(resourcesxml text DEFAULT NULL, action text DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    r record;
    n int;
BEGIN
    IF lower(action) NOT IN ('add', 'delete') THEN
        RAISE EXCEPTION 'Unknown action ''%''.', action USING ERRCODE = 'MS016';
    END IF;
    rowcount := 0;
    FOR r IN SELECT common.f_int(t.resourceid) AS rid, common.f_int(t.resourcetype) AS rtype, common.f_int(t.tagid) AS tid
             FROM XMLTABLE('/Resources/Resource' PASSING common.f_xml(resourcesxml)
                           COLUMNS resourceid text PATH '@ResourceID', resourcetype text PATH '@ResourceType',
                                   tagid text PATH '@TagID') t LOOP
        IF lower(action) = 'add' THEN
            INSERT INTO common.tagresources (tagid, resourcetype, resourceid)
                SELECT r.tid, r.rtype, r.rid
                WHERE NOT EXISTS (SELECT 1 FROM common.tagresources tr
                                  WHERE tr.tagid = r.tid AND tr.resourcetype = r.rtype AND tr.resourceid = r.rid);
        ELSE
            DELETE FROM common.tagresources tr WHERE tr.tagid = r.tid AND tr.resourcetype = r.rtype AND tr.resourceid = r.rid;
        END IF;
        GET DIAGNOSTICS n = ROW_COUNT;
        rowcount := rowcount + n;
    END LOOP;
END $$;

-- @TagsXML: <Tags><Tag><TagID>5</TagID><NewTagName>n</NewTagName></Tag>...</Tags>. Without a new name the tag becomes
-- global (moved to @DashboardID, merged into a global tag of the same name if there is one): paction 'Import'.
-- With a new name a global copy of that name gets the tag's resources: paction 'Copy'. One row per tag given:
-- the resulting global tag, what was done, and the product that owned the tag.
CREATE FUNCTION common.p_importtag(tagsxml text DEFAULT NULL, dashboardid int DEFAULT NULL)
RETURNS TABLE ("TagID" int, "paction" text, "OldProductID" int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    r record;
    src common.tags;
    dest int;
BEGIN
    dashboardid := coalesce(dashboardid, common.f_dashboardid());
    FOR r IN SELECT common.f_int(t.tagid) AS tid, t.newtagname AS newname
             FROM XMLTABLE('/Tags/Tag' PASSING common.f_xml(tagsxml)
                           COLUMNS tagid text PATH 'TagID', newtagname text PATH 'NewTagName', ord FOR ORDINALITY) t
             ORDER BY t.ord LOOP
        SELECT t.* INTO src FROM common.tags t WHERE t.id = r.tid;
        IF NOT FOUND THEN
            RAISE EXCEPTION 'Tag % does not exist.', r.tid USING ERRCODE = 'MS016';
        END IF;
        IF coalesce(btrim(r.newname), '') = '' THEN
            IF src.productid = dashboardid THEN
                RETURN QUERY SELECT src.id, 'None'::text, src.productid;
                CONTINUE;
            END IF;
            SELECT t.id INTO dest FROM common.tags t WHERE t.productid = dashboardid AND t.name = src.name;
            IF dest IS NULL THEN
                UPDATE common.tags t SET productid = dashboardid WHERE t.id = src.id;
                dest := src.id;
            ELSE
                INSERT INTO common.tagresources (tagid, resourcetype, resourceid)
                    SELECT dest, tr.resourcetype, tr.resourceid FROM common.tagresources tr
                    WHERE tr.tagid = src.id
                      AND NOT EXISTS (SELECT 1 FROM common.tagresources x
                                      WHERE x.tagid = dest AND x.resourcetype = tr.resourcetype AND x.resourceid = tr.resourceid);
                DELETE FROM common.tags t WHERE t.id = src.id;
            END IF;
            RETURN QUERY SELECT dest, 'Import'::text, src.productid;
        ELSE
            dest := common.f_addtag(r.newname, src.description, dashboardid);
            INSERT INTO common.tagresources (tagid, resourcetype, resourceid)
                SELECT dest, tr.resourcetype, tr.resourceid FROM common.tagresources tr
                WHERE tr.tagid = src.id
                  AND NOT EXISTS (SELECT 1 FROM common.tagresources x
                                  WHERE x.tagid = dest AND x.resourcetype = tr.resourcetype AND x.resourceid = tr.resourceid);
            RETURN QUERY SELECT dest, 'Copy'::text, src.productid;
        END IF;
    END LOOP;
END $$;

-- @TagsXML: <Tags><Tag><Name>n</Name><Description>d</Description><ProductID>p</ProductID></Tag>...</Tags> (missing tags
-- are added); @ResourcesXML: <Resources><Resource><Name>tag</Name><ProductID>p</ProductID><ResourceType>1</ResourceType>
-- <ResourceID>12</ResourceID></Resource>...</Resources> (links the tag of that product and name to the resource).
-- Returns the tags given.
CREATE FUNCTION common.p_addtagstoproduct(tagsxml text DEFAULT NULL, resourcesxml text DEFAULT NULL)
RETURNS SETOF common.v_tags
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    ids int[] := '{}';
    r record;
    tid int;
BEGIN
    FOR r IN SELECT t.name, t.description, common.f_int(t.productid) AS pid
             FROM XMLTABLE('/Tags/Tag' PASSING common.f_xml(tagsxml)
                           COLUMNS name text PATH 'Name', description text PATH 'Description', productid text PATH 'ProductID') t LOOP
        ids := ids || common.f_addtag(r.name, r.description, r.pid);
    END LOOP;
    FOR r IN SELECT t.name, common.f_int(t.productid) AS pid, common.f_int(t.resourcetype) AS rtype,
                    common.f_int(t.resourceid) AS rid
             FROM XMLTABLE('/Resources/Resource' PASSING common.f_xml(resourcesxml)
                           COLUMNS name text PATH 'Name', productid text PATH 'ProductID',
                                   resourcetype text PATH 'ResourceType', resourceid text PATH 'ResourceID') t LOOP
        tid := common.f_addtag(r.name, NULL, r.pid);
        INSERT INTO common.tagresources (tagid, resourcetype, resourceid)
            SELECT tid, r.rtype, r.rid
            WHERE NOT EXISTS (SELECT 1 FROM common.tagresources tr
                              WHERE tr.tagid = tid AND tr.resourcetype = r.rtype AND tr.resourceid = r.rid);
    END LOOP;
    RETURN QUERY SELECT v.* FROM common.v_tags v WHERE v."TagID" = ANY (ids) ORDER BY array_position(ids, v."TagID");
END $$;

-- Row shape [MT]: the product's tags with each of their resources (a tag without resource: one row with NULL
-- resource columns), and the global tags on the product's instances and databases with those resources.
CREATE FUNCTION common.p_gettagsusedbyproduct(productid int, dashboardid int DEFAULT NULL)
RETURNS TABLE ("TagName" text, "Description" text, "ISGLOBAL" boolean, "ID" int, "ResourceID" int,
               "ResourceType" int, "ResourceName" text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    dashboardid := coalesce(dashboardid, common.f_dashboardid());
    RETURN QUERY
    WITH res AS (
        SELECT 1 AS rtype, i.id AS rid, i.name AS rname FROM common.instances i
        UNION ALL
        SELECT 2, d.id, d.name FROM common.databases d
    ), own AS (
        SELECT 1 AS rtype, ir.instanceid AS rid FROM common."instance-registeredproduct" ir WHERE ir.productid = productid
        UNION
        SELECT 2, dr.databaseid FROM common."database-registeredproduct" dr WHERE dr.productid = productid
    )
    SELECT t.name, t.description, t.productid = dashboardid, t.id, tr.resourceid, tr.resourcetype, coalesce(res.rname, '')
    FROM common.tags t
    LEFT JOIN common.tagresources tr ON tr.tagid = t.id
    LEFT JOIN res ON res.rtype = tr.resourcetype AND res.rid = tr.resourceid
    WHERE t.productid = productid AND productid <> dashboardid
    UNION ALL
    SELECT t.name, t.description, true, t.id, tr.resourceid, tr.resourcetype, coalesce(res.rname, '')
    FROM common.tags t
    JOIN common.tagresources tr ON tr.tagid = t.id
    JOIN own ON own.rtype = tr.resourcetype AND own.rid = tr.resourceid
    LEFT JOIN res ON res.rtype = tr.resourcetype AND res.rid = tr.resourceid
    WHERE t.productid = dashboardid
    ORDER BY 4, 6, 5;
END $$;

-- Instances carrying the tag, with their products (column 0 the instance id).
CREATE FUNCTION common.p_getinstancesfortagid(tagid int) RETURNS SETOF common.v_productinstances
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_productinstances v
        WHERE v."InstanceID" IN (SELECT tr.resourceid FROM common.tagresources tr WHERE tr.tagid = tagid AND tr.resourcetype = 1)
        ORDER BY v."InstanceID", v."ProductID";
END $$;

-- Databases carrying the tag, with their instance and products (column 0 the database id).
CREATE FUNCTION common.p_getdatabasesfortagid(tagid int) RETURNS SETOF common.v_productdatabases
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT v.* FROM common.v_productdatabases v
        WHERE v."DatabaseID" IN (SELECT tr.resourceid FROM common.tagresources tr WHERE tr.tagid = tagid AND tr.resourcetype = 2)
        ORDER BY v."DatabaseID", v."ProductID";
END $$;

-- @TagsXML: <Tags><TagID>3</TagID>...</Tags>. The instances carrying any of the tags (column 0 the instance id): one
-- row per product the instance is registered to ([PI] + [PIP]), each with a tag of those owned by that product
-- ([TI] + [PTI]: TagID..., and the product columns ID, ProductStatus, ...); a tag whose product is not registered to
-- the instance (e.g. a global tag) comes on a row of its own with NULL product columns (the tag without product).
CREATE FUNCTION common.p_getinstancesfortagids(tagsxml text DEFAULT NULL) RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    ids int[] := array(SELECT common.f_xmlids(tagsxml, '/Tags/TagID'));
    c refcursor;
BEGIN
    OPEN c FOR
    WITH tagged AS (
        SELECT tr.resourceid AS iid, t.id AS tid, t.name AS tname, t.description AS tdesc, t.productid AS tpid
        FROM common.tagresources tr JOIN common.tags t ON t.id = tr.tagid
        WHERE tr.resourcetype = 1 AND tr.tagid = ANY (ids)
    )
    SELECT pi.*, tg.tid AS "TagID", tg.tname AS "TagName", tg.tdesc AS "TagDescription",
           p."ID", p."RegisteringUser", p."RegistrationDateTime", p."Status" AS "ProductStatus", p."WebURL", p."RestURL",
           p."JarFile", p."Description", p."DefaultPage", p."IsLoadable", p."RestFile", p."ConnectionUser",
           p."ConnectionPassword"
    FROM common.v_productinstances pi
    LEFT JOIN tagged tg ON tg.iid = pi."InstanceID" AND tg.tpid = pi."ProductID"
    LEFT JOIN common.v_products p ON p."ID" = pi."ProductID"
    WHERE pi."InstanceID" IN (SELECT tagged.iid FROM tagged)
    UNION ALL
    SELECT i.id, i.name, i.utcfirstseen, i.utclastseen, i.edition, i.version, i.owner, i.location, i.comments,
           NULL::int, NULL::text, NULL::text, NULL::text, NULL::text, NULL::text, NULL::int, NULL::int,
           tg.tid, tg.tname, tg.tdesc,
           NULL::int, NULL::text, NULL::timestamp, NULL::text, NULL::text, NULL::text, NULL::text, NULL::text, NULL::text,
           NULL::boolean, NULL::text, NULL::text, NULL::text
    FROM tagged tg JOIN common.instances i ON i.id = tg.iid
    WHERE NOT EXISTS (SELECT 1 FROM common."instance-registeredproduct" ir WHERE ir.instanceid = tg.iid AND ir.productid = tg.tpid)
    ORDER BY 1, 10 NULLS LAST, 18;
    RETURN NEXT c;
END $$;

-- @TagsXML: <Tags><TagID>3</TagID>...</Tags>. The databases carrying any of the tags (column 0 the database id), rows as
-- p_GetInstancesForTagIDs: [PD] + [DP] per product registration with a tag of that product, tags of other products
-- on rows of their own.
CREATE FUNCTION common.p_getdatabasesfortagids(tagsxml text DEFAULT NULL) RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    ids int[] := array(SELECT common.f_xmlids(tagsxml, '/Tags/TagID'));
    c refcursor;
BEGIN
    OPEN c FOR
    WITH tagged AS (
        SELECT tr.resourceid AS did, t.id AS tid, t.name AS tname, t.description AS tdesc, t.productid AS tpid
        FROM common.tagresources tr JOIN common.tags t ON t.id = tr.tagid
        WHERE tr.resourcetype = 2 AND tr.tagid = ANY (ids)
    )
    SELECT pd.*, tg.tid AS "TagID", tg.tname AS "TagName", tg.tdesc AS "TagDescription",
           p."ID", p."RegisteringUser", p."RegistrationDateTime", p."Status" AS "ProductStatus", p."WebURL", p."RestURL",
           p."JarFile", p."Description", p."DefaultPage", p."IsLoadable", p."RestFile", p."ConnectionUser",
           p."ConnectionPassword"
    FROM common.v_productdatabases pd
    LEFT JOIN tagged tg ON tg.did = pd."DatabaseID" AND tg.tpid = pd."ProductID"
    LEFT JOIN common.v_products p ON p."ID" = pd."ProductID"
    WHERE pd."DatabaseID" IN (SELECT tagged.did FROM tagged)
    UNION ALL
    SELECT d.id, d.name, d.utcfirstseen, d.utclastseen, d.owner,
           i.id, i.name, i.utcfirstseen, i.utclastseen, i.edition, i.version, i.owner, i.location, i.comments,
           NULL::int, NULL::text, NULL::text, NULL::text, NULL::text, NULL::text, NULL::int,
           tg.tid, tg.tname, tg.tdesc,
           NULL::int, NULL::text, NULL::timestamp, NULL::text, NULL::text, NULL::text, NULL::text, NULL::text, NULL::text,
           NULL::boolean, NULL::text, NULL::text, NULL::text
    FROM tagged tg JOIN common.databases d ON d.id = tg.did JOIN common.instances i ON i.id = d.instanceid
    WHERE NOT EXISTS (SELECT 1 FROM common."database-registeredproduct" dr WHERE dr.databaseid = tg.did AND dr.productid = tg.tpid)
    ORDER BY 1, 15 NULLS LAST, 22;
    RETURN NEXT c;
END $$;
