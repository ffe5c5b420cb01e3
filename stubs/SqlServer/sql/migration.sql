-- Stands in for the SQL Server repository's product migration procedures (Common.p_*, notes/repository-procedures.md
-- §2.10): the migration attempts of a product, and the import of another product's users, instances, licence,
-- databases and tags into a product. Conventions: see the top of schema.sql; XML helpers in access.sql.
-- MigrationStatus: 0 InProgress, 1 MigratedSuccesfully, 2 Failed. Result: the JSON of the migrated data.

-- @attemptID: the new attempt's id.
CREATE FUNCTION common.p_addproductmigration(productid int, migrationstatus int DEFAULT NULL, lastupdatedon timestamp DEFAULT NULL,
    result text DEFAULT NULL, isactive boolean DEFAULT NULL, migratedby text DEFAULT NULL, destinationhost text DEFAULT NULL,
    destinationport int DEFAULT NULL, OUT attemptid int, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    INSERT INTO common.productmigrations AS m (productid, migrationstatus, lastupdatedon, result, isactive, migratedby,
                                                destinationhost, destinationport)
        VALUES (productid, coalesce(migrationstatus, 0), coalesce(lastupdatedon, now() AT TIME ZONE 'utc'), result,
                coalesce(isactive, true), migratedby, destinationhost, destinationport)
        RETURNING m.attemptid INTO attemptid;
    rowcount := 1;
END $$;

CREATE FUNCTION common.p_updateproductmigration(attemptid int, migrationstatus int DEFAULT NULL,
    lastupdatedon timestamp DEFAULT NULL, result text DEFAULT NULL, isactive boolean DEFAULT NULL, OUT rowcount int)
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
BEGIN
    UPDATE common.productmigrations m SET
        migrationstatus = coalesce(migrationstatus, m.migrationstatus),
        lastupdatedon = coalesce(lastupdatedon, now() AT TIME ZONE 'utc'),
        result = coalesce(result, m.result),
        isactive = coalesce(isactive, m.isactive)
    WHERE m.attemptid = attemptid;
    GET DIAGNOSTICS rowcount = ROW_COUNT;
END $$;

CREATE FUNCTION common.p_getproductmigrationdetails(attemptid int) RETURNS TABLE ("result" text)
LANGUAGE plpgsql STABLE AS $$
#variable_conflict use_variable
BEGIN
    RETURN QUERY SELECT coalesce(m.result, '{}') FROM common.productmigrations m WHERE m.attemptid = attemptid;
END $$;

-- Imports a product's data into @ProductID:
--  @UsersXML <Users><User><Name>account</Name><RoleName>role</RoleName><SourceID>n</SourceID></User>...</Users>: the users
--   (added when missing) get the role (added to the product when missing) on the product;
--  @InstancesXML <Instances><Instance><Name/><FirstSeen/><Version/><Edition/><Owner/><Location/><Comments/><ProductID/>
--   <Status/><SourceID/></Instance>...</Instances>: added or refreshed as by p_CreateInstance, registered to ProductID;
--  @LicenseXML <License>[<ProductID/><KeyString/><Repository/><Status/><IsTrial/><IsPermanent/><IsEnterprise/>
--   <LicenseAboutToExpire/><Expiration/><DaysToExpire/><LicensedServers/><MonitoredServers/><Comments/><RestURL/>
--   <WebURL/>]</License>: becomes @ProductID's licence;
--  @DatabaseXML <Databases><Database><Name/><FirstSeen/><Owner/><ProductID/><Status/><SourceID/><InstanceID/></Database>
--   ...</Databases>: on the imported instance of that source InstanceID, as by p_CreateDatabase;
--  @TagsXML <Tags><Tag><Name/><Description/><ProductID/><SourceID/></Tag>...</Tags>: added to their product (global
--   tags to @DashboardID); a tag of that product and name that exists already is used, and its name reported;
--  @ResourcesXML <Resources><Resource><Name>tag</Name><ProductID/><ResourceType/><ResourceName/><ResourceID>source id
--   </ResourceID></Resource>...</Resources>: the tags put on the imported instances and databases.
-- Result sets: 1 user mappings (SourceID, DestID, Name); 2 users that existed already (same shape); 3 names of the
-- tags that existed already (Name); 4 tag mappings; 5 instance mappings; 6 database mappings (+ ServerName).
-- @DryRun: everything is undone afterwards; the result sets say what would have been done (new ids included).
CREATE FUNCTION common.p_migrateproduct(productid int, usersxml text DEFAULT NULL, instancesxml text DEFAULT NULL,
    licensexml text DEFAULT NULL, databasexml text DEFAULT NULL, tagsxml text DEFAULT NULL,
    resourcesxml text DEFAULT NULL, dashboardid int DEFAULT NULL, dryrun boolean DEFAULT false)
RETURNS SETOF refcursor
LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
    users jsonb := '[]';
    existing jsonb := '[]';
    conflicts jsonb := '[]';
    tagmap jsonb := '[]';
    instmap jsonb := '[]';
    dbmap jsonb := '[]';
    r record;
    uid int;
    rid int;
    iid int;
    did int;
    tid int;
    c1 refcursor; c2 refcursor; c3 refcursor; c4 refcursor; c5 refcursor; c6 refcursor;
BEGIN
    dashboardid := coalesce(dashboardid, common.f_dashboardid());
    BEGIN
        IF coalesce(dryrun, false) THEN   -- a dry run's product (-1) is not registered yet: a row for it, undone below
            INSERT INTO common.registeredproducts (id, name)
                SELECT productid, '' WHERE NOT EXISTS (SELECT 1 FROM common.registeredproducts p WHERE p.id = productid);
        END IF;

        FOR r IN SELECT lower(btrim(t.name)) AS account, btrim(t.rolename) AS rolename, common.f_int(t.sourceid) AS sid
                 FROM XMLTABLE('/Users/User' PASSING common.f_xml(usersxml) COLUMNS
                     name text PATH 'Name', rolename text PATH 'RoleName', sourceid text PATH 'SourceID') t LOOP
            CONTINUE WHEN coalesce(r.account, '') = '';
            SELECT u.id INTO uid FROM common.users u WHERE u.account = r.account;
            IF uid IS NULL THEN
                INSERT INTO common.users AS u (account, usertype) VALUES (r.account, 'U') RETURNING u.id INTO uid;
            ELSE
                existing := existing || jsonb_build_object('SourceID', r.sid, 'DestID', uid, 'Name', r.account);
            END IF;
            IF coalesce(r.rolename, '') <> '' THEN
                SELECT ro.id INTO rid FROM common.roles ro WHERE ro.productid = productid AND lower(ro.name) = lower(r.rolename);
                IF rid IS NULL THEN
                    INSERT INTO common.roles AS ro (productid, name) VALUES (productid, r.rolename) RETURNING ro.id INTO rid;
                END IF;
                INSERT INTO common.permissions (userid, productid, roleid)
                    SELECT uid, productid, rid
                    WHERE NOT EXISTS (SELECT 1 FROM common.permissions p
                                      WHERE p.userid = uid AND p.productid = productid AND p.roleid = rid AND p.groupid IS NULL);
            END IF;
            users := users || jsonb_build_object('SourceID', r.sid, 'DestID', uid, 'Name', r.account);
        END LOOP;

        FOR r IN SELECT t.name, common.f_date(t.firstseen) AS firstseen, nullif(t.version, '') AS version,
                        nullif(t.edition, '') AS edition, nullif(t.owner, '') AS owner, nullif(t.location, '') AS location,
                        nullif(t.comments, '') AS comments, common.f_int(t.productid) AS pid, common.f_int(t.status) AS st,
                        common.f_int(t.sourceid) AS sid
                 FROM XMLTABLE('/Instances/Instance' PASSING common.f_xml(instancesxml) COLUMNS
                     name text PATH 'Name', firstseen text PATH 'FirstSeen', version text PATH 'Version',
                     edition text PATH 'Edition', owner text PATH 'Owner', location text PATH 'Location',
                     comments text PATH 'Comments', productid text PATH 'ProductID', status text PATH 'Status',
                     sourceid text PATH 'SourceID') t LOOP
            CONTINUE WHEN coalesce(btrim(r.name), '') = '';
            SELECT ci."ID" INTO iid FROM common.p_createinstance(r.name, r.firstseen, NULL, r.version, r.edition, r.owner,
                                                                 r.location, r.comments, r.pid, r.st) ci;
            instmap := instmap || jsonb_build_object('SourceID', r.sid, 'DestID', iid, 'Name', upper(r.name));
        END LOOP;

        FOR r IN SELECT t.keystring, t.repository, common.f_int(t.status) AS st, common.f_bool(t.istrial) AS istrial,
                        common.f_bool(t.ispermanent) AS ispermanent, common.f_bool(t.isenterprise) AS isenterprise,
                        common.f_bool(t.abouttoexpire) AS abouttoexpire, common.f_date(t.expiration) AS expiration,
                        common.f_int(t.daystoexpire) AS daystoexpire, common.f_int(t.licensedservers) AS licensedservers,
                        common.f_int(t.monitoredservers) AS monitoredservers, t.comments, t.resturl, t.weburl
                 FROM XMLTABLE('/License' PASSING common.f_xml(licensexml) COLUMNS
                     keystring text PATH 'KeyString', repository text PATH 'Repository', status text PATH 'Status',
                     istrial text PATH 'IsTrial', ispermanent text PATH 'IsPermanent', isenterprise text PATH 'IsEnterprise',
                     abouttoexpire text PATH 'LicenseAboutToExpire', expiration text PATH 'Expiration',
                     daystoexpire text PATH 'DaysToExpire', licensedservers text PATH 'LicensedServers',
                     monitoredservers text PATH 'MonitoredServers', comments text PATH 'Comments',
                     resturl text PATH 'RestURL', weburl text PATH 'WebURL') t
                 WHERE t.keystring IS NOT NULL LOOP
            PERFORM common.f_storelicense(productid, r.keystring, r.repository, r.st, r.istrial, r.ispermanent,
                r.isenterprise, r.abouttoexpire, r.expiration, r.daystoexpire, r.licensedservers, r.monitoredservers,
                r.comments, r.resturl, r.weburl);
        END LOOP;

        FOR r IN SELECT t.name, common.f_date(t.firstseen) AS firstseen, nullif(t.owner, '') AS owner,
                        common.f_int(t.productid) AS pid, common.f_int(t.status) AS st, common.f_int(t.sourceid) AS sid,
                        common.f_int(t.instanceid) AS sourceinstance
                 FROM XMLTABLE('/Databases/Database' PASSING common.f_xml(databasexml) COLUMNS
                     name text PATH 'Name', firstseen text PATH 'FirstSeen', owner text PATH 'Owner',
                     productid text PATH 'ProductID', status text PATH 'Status', sourceid text PATH 'SourceID',
                     instanceid text PATH 'InstanceID') t LOOP
            iid := (SELECT (e->>'DestID')::int FROM jsonb_array_elements(instmap) e
                    WHERE (e->>'SourceID')::int = r.sourceinstance LIMIT 1);
            CONTINUE WHEN iid IS NULL OR coalesce(btrim(r.name), '') = '';
            SELECT cd."ID" INTO did FROM common.p_createdatabase(r.name, r.firstseen, NULL, r.owner, r.pid, r.st, iid) cd;
            dbmap := dbmap || jsonb_build_object('SourceID', r.sid, 'DestID', did, 'Name', upper(r.name),
                                                 'ServerName', (SELECT i.name FROM common.instances i WHERE i.id = iid));
        END LOOP;

        FOR r IN SELECT t.name, t.description, common.f_int(t.productid) AS pid, common.f_int(t.sourceid) AS sid
                 FROM XMLTABLE('/Tags/Tag' PASSING common.f_xml(tagsxml) COLUMNS
                     name text PATH 'Name', description text PATH 'Description', productid text PATH 'ProductID',
                     sourceid text PATH 'SourceID') t LOOP
            CONTINUE WHEN coalesce(btrim(r.name), '') = '';
            SELECT t.id INTO tid FROM common.tags t WHERE t.productid = coalesce(r.pid, productid) AND t.name = lower(btrim(r.name));
            IF tid IS NULL THEN
                tid := common.f_addtag(r.name, r.description, coalesce(r.pid, productid));
            ELSE
                conflicts := conflicts || jsonb_build_object('Name', r.name);
            END IF;
            tagmap := tagmap || jsonb_build_object('SourceID', r.sid, 'DestID', tid, 'Name', lower(btrim(r.name)));
        END LOOP;

        FOR r IN SELECT t.name, common.f_int(t.productid) AS pid, common.f_int(t.resourcetype) AS rtype,
                        common.f_int(t.resourceid) AS sid
                 FROM XMLTABLE('/Resources/Resource' PASSING common.f_xml(resourcesxml) COLUMNS
                     name text PATH 'Name', productid text PATH 'ProductID', resourcetype text PATH 'ResourceType',
                     resourceid text PATH 'ResourceID') t LOOP
            rid := (SELECT (e->>'DestID')::int
                    FROM jsonb_array_elements(CASE r.rtype WHEN 1 THEN instmap WHEN 2 THEN dbmap ELSE '[]'::jsonb END) e
                    WHERE (e->>'SourceID')::int = r.sid LIMIT 1);
            CONTINUE WHEN rid IS NULL OR coalesce(btrim(r.name), '') = '';
            tid := common.f_addtag(r.name, NULL, coalesce(r.pid, productid));
            INSERT INTO common.tagresources (tagid, resourcetype, resourceid)
                SELECT tid, r.rtype, rid
                WHERE NOT EXISTS (SELECT 1 FROM common.tagresources tr
                                  WHERE tr.tagid = tid AND tr.resourcetype = r.rtype AND tr.resourceid = rid);
        END LOOP;

        IF coalesce(dryrun, false) THEN
            RAISE EXCEPTION 'dry run' USING ERRCODE = 'MS000';   -- undoes the block's work; the mappings are kept
        END IF;
    EXCEPTION WHEN SQLSTATE 'MS000' THEN
        NULL;
    END;

    OPEN c1 FOR SELECT * FROM jsonb_to_recordset(users) AS x("SourceID" int, "DestID" int, "Name" text);
    RETURN NEXT c1;
    OPEN c2 FOR SELECT * FROM jsonb_to_recordset(existing) AS x("SourceID" int, "DestID" int, "Name" text);
    RETURN NEXT c2;
    OPEN c3 FOR SELECT DISTINCT x."Name" FROM jsonb_to_recordset(conflicts) AS x("Name" text);
    RETURN NEXT c3;
    OPEN c4 FOR SELECT * FROM jsonb_to_recordset(tagmap) AS x("SourceID" int, "DestID" int, "Name" text);
    RETURN NEXT c4;
    OPEN c5 FOR SELECT * FROM jsonb_to_recordset(instmap) AS x("SourceID" int, "DestID" int, "Name" text);
    RETURN NEXT c5;
    OPEN c6 FOR SELECT * FROM jsonb_to_recordset(dbmap) AS x("SourceID" int, "DestID" int, "Name" text, "ServerName" text);
    RETURN NEXT c6;
END $$;
